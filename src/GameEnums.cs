using Magic.Game.Common.User;

/// <summary>Build targets, numbered as the engine numbers them; 0 is no particular target.</summary>
public enum MagicBuildTarget
{
    StandaloneOSXIntel = 4,
    StandaloneWindows = 5,
    WebPlayerStreamed = 7,
    iPhone = 9,
    StandaloneLinux = 17,
}

public static class BuildConfig
{
    /// <summary>The build stage a preprocessing step runs in.</summary>
    public enum Stage
    {
        ALL,
    }
}

/// <summary>What a server of the config serves.</summary>
public enum ServerType
{
    GAME,
    UPDATE,
}

public enum TrackType
{
    NORMAL,
    PARALLEL,
}

namespace Magic.Game.Common.User
{
    public enum GameMode
    {
        DEFAULT,
        TIME_ATTACK,
        ARCADE,
    }

    /// <summary>The weather of a race, as the calendar numbers it.</summary>
    public enum Weather
    {
        SUN = 1,
        ICE = 2,
        SNOW = 4,
    }
}

public partial class StateGameMenuModeSelection : State
{
    /// <summary>The kinds of game a track can be raced in.</summary>
    public enum GameType
    {
        RACE,
        TOURNAMENT,
        PT,
        DUEL,
    }
}

/// <summary>Private tournaments.</summary>
public partial class StateGamePt : State
{
    public enum PtMode
    {
        DEFAULT,
        TIME_ATTACK,
        ARCADE,
        PARALLEL,
    }

    /// <summary>The private-tournament mode of a game mode; a parallel race is always PARALLEL.</summary>
    public static PtMode ConvertGameModePtMode(GameMode mode, bool parallel)
    {
        if (parallel)
        {
            return PtMode.PARALLEL;
        }
        switch (mode)
        {
            case GameMode.TIME_ATTACK: return PtMode.TIME_ATTACK;
            case GameMode.ARCADE: return PtMode.ARCADE;
            default: return PtMode.DEFAULT;
        }
    }
}
