using System.Collections.Generic;
using System.Linq;

/// <summary>The world leaders, the best players, in rank order; asked for once and then kept.</summary>
public class StateWorldLeaders : State
{
    /// <summary>Their nicknames, best first; null until the server sent them.</summary>
    public List<string> Leaders;

    /// <summary>The request for the leaders, or null when they are already kept.</summary>
    public MessageWrapper CreateNetworkOperation()
    {
        return Leaders == null ? new GetWorldLeaders(this) : null;
    }

    public void ParseNetworkOperations(State owner, StateNetworkTransfer transfer)
    {
        GetWorldLeaders result = transfer.GetResult<GetWorldLeaders>();
        if (result != null && !result.IsRequestInvalid)
        {
            Leaders = result.Leaders;
        }
    }
}

public class GetWorldLeaders : MessageWrapper
{
    public List<string> Leaders;

    public GetWorldLeaders(State owner) : base(owner)
    {
    }

    /// <summary>"leaders": nicknames, comma-separated.</summary>
    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        Leaders = (Value(reply, "leaders") ?? "").Split(',').Where(name => name.Length > 0).ToList();
    }
}
