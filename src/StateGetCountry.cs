using System.Collections.Generic;

/// <summary>
/// Asks the game server for the player's country (silently), then closes, so its parent hears of
/// it. "--" is the server's answer for an unknown country.
/// </summary>
public class StateGetCountry : State
{
    public string Country;

    /// <summary>True when the server could not be reached.</summary>
    public bool HadConnectionError;

    public bool HadError;

    /// <summary>The transfer of the last request, with its error details.</summary>
    public StateNetworkTransfer FinishedBatchRequest;

    public override void ReachState()
    {
        base.ReachState();
        Country = null;
        HadConnectionError = HadError = false;
        Get<StateNetworkTransfer>().SetSilentRequest(new Request(this));
        ShowChildState<StateNetworkTransfer>();
    }

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);
        StateNetworkTransfer transfer = child as StateNetworkTransfer;
        Request request = transfer?.GetResult<Request>();
        if (request == null)
        {
            return;
        }
        FinishedBatchRequest = transfer;
        HadError = transfer.HadError;
        HadConnectionError = request.ConnectionFailed;
        Country = request.Country;
        Finish();
    }

    /// <summary>The country request; the reply's "country" is a country code.</summary>
    public class Request : MessageWrapper
    {
        public string Country;

        public Request(State owner) : base(owner)
        {
        }

        public override string Name
        {
            get { return "GetCountry"; }
        }

        protected override void Parse(List<KeyValuePair<string, string>> reply)
        {
            Country = Value(reply, "country");
        }
    }
}
