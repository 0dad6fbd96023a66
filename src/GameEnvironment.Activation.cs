public static partial class GameEnvironment
{
    /// <summary>Whether tracks are activated by the competition calendar (GAME_TRACK_ACTIVATOR=0 turns it off).</summary>
    public static bool TrackActivator
    {
        get { return Switch("GAME_TRACK_ACTIVATOR", true); }
    }
}

public static class MagicSettings
{
    public static bool TRACK_ACTIVATOR_ENABLED
    {
        get { return GameEnvironment.TrackActivator; }
    }
}

public partial class GameArgumentsBase
{
    /// <summary>The id the server's calendar gives the track of that name, or -1.</summary>
    public int GetServerModeTrackId(string track) { return GetTrackIdByName(track); }

    public int GetTrackIdForFile(string trackFile) { return GetTrackIdByName(trackFile); }
}
