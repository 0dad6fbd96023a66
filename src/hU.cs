/// <summary>A tracking service: installs, events (once or every time), purchases, first deposits.</summary>
public interface hU
{
    void TrackInstall();

    void TrackEvent(string eventKey);

    void TrackEventOnce(string eventKey);

    void TrackPurchase();

    void TrackFirstDeposit(int deposit);
}
