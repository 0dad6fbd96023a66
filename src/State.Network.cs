/// <summary>The members of State that the network replies use.</summary>
public partial class State
{
    /// <summary>
    /// Takes the server time a reply carried. Only the server time manager keeps it; it hears of
    /// it as of a server-time reply.
    /// </summary>
    public void SetResult(MessageWrapper result)
    {
        StateServerTimeManager timeManager = this as StateServerTimeManager;
        if (timeManager != null && result.ServerTime.HasValue)
        {
            timeManager.OnReceivedServerTimeResponseObtained(new SD_GetServerTime.Response { UtcDateTimeNow = result.ServerTime.Value });
        }
    }

    /// <summary>True while a child state of this one is shown.</summary>
    public bool isShowChildStateInUpdate()
    {
        return ChildList.Exists(child => child is State state && state.enabled);
    }
}
