/// <summary>The one instance of T, made on first use.</summary>
public static class Singleton<T> where T : new()
{
    private static T instance;

    public static T Instance
    {
        get { return instance == null ? (instance = new T()) : instance; }
    }
}

/// <summary>The game's build config: the debug switches and the platform, from the settings.</summary>
public class ConfigManagerGame
{
    public readonly GameConfig Config = new GameConfig();

    public void ExitGame()
    {
        MagicApplication.aH();
    }

    public class GameConfig
    {
        public readonly PlatformConfig Platform = new PlatformConfig();

        /// <summary>Shows the debug Skip button of the start's checks.</summary>
        public bool IsSkipButtonEnabled
        {
            get { return GameEnvironment.SkipButton; }
        }
    }

    public class PlatformConfig
    {
        public MagicBuildTarget TargetFlag
        {
            get { return ApplicationUtils.BuildTarget; }
        }
    }
}
