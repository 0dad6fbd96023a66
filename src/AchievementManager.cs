using System.Collections.Generic;
using Magic.Game.Common.Profile;

/// <summary>Keeps the current profile's achievement progress in step with the server.</summary>
public class AchievementManager : ControlNode
{
    /// <summary>One message that sends the profile's progress; its reply holds the server's.</summary>
    public List<MessageWrapper> GetAchievementsAsNetworkMessages()
    {
        XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
        return new List<MessageWrapper> { new SyncAchievements(profile.Progress.ToServerString()) };
    }

    /// <summary>After a valid reply the sent values count as the server's, and the server's values are taken.</summary>
    public void ParseAchievements(State owner, StateNetworkTransfer transfer)
    {
        SyncAchievements sync = transfer.GetResult<SyncAchievements>();
        if (sync == null || sync.IsRequestInvalid)
        {
            return;
        }
        XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
        profile.Progress.OnSendSuccess();
        if (!string.IsNullOrEmpty(sync.Progress))
        {
            profile.Progress.FromServerString(sync.Progress, profile.Player.Nickname);
        }
        State.Get<ProfileManager>().SaveLocal();
    }
}

/// <summary>Sends the progress (XmlProgress.ToServerString) and gets the server's, merged, back.</summary>
public class SyncAchievements : PlayerMessage
{
    public string Progress;

    public SyncAchievements(string progress) : base(null)
    {
        Field("progress", progress);
    }

    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        Progress = Value(reply, "progress");
    }
}
