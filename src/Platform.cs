/// <summary>The kind of platform the game runs on.</summary>
public enum MagicPlatform
{
    DESKTOP,
    MOBILE,
}

/// <summary>The application's platform.</summary>
public enum ApplicationPlatform
{
    STANDALONE,
    WEBPLAYER,
    IPHONE,
}

/// <summary>
/// The platform queries. All of them follow the one build-target setting (GAME_BUILD_TARGET).
/// </summary>
public static partial class ApplicationUtils
{
    /// <summary>
    /// Every platform query below reads this one value.
    /// </summary>
    public static MagicBuildTarget BuildTarget
    {
        get { return GameEnvironment.BuildTarget; }
    }

    public static ApplicationPlatform CurrentPlatform
    {
        get
        {
            // Only WebPlayerStreamed and iPhone map to their own platform; every other build
            // target, including unlisted ones, counts as STANDALONE.
            switch (BuildTarget)
            {
                case MagicBuildTarget.WebPlayerStreamed:
                    return ApplicationPlatform.WEBPLAYER;
                case MagicBuildTarget.iPhone:
                    return ApplicationPlatform.IPHONE;
                default:
                    return ApplicationPlatform.STANDALONE;
            }
        }
    }

    public static MagicPlatform Platform
    {
        // Derived from CurrentPlatform, so only an iPhone build target gives MOBILE; a web player
        // build is DESKTOP.
        get { return CurrentPlatform == ApplicationPlatform.IPHONE ? MagicPlatform.MOBILE : MagicPlatform.DESKTOP; }
    }
}

public static partial class Utility
{
    /// <summary>
    /// Same answer as ApplicationUtils.Platform; PluginManager checks it for MOBILE before calling
    /// native plug-ins.
    /// </summary>
    public static MagicPlatform GetPlatform()
    {
        return ApplicationUtils.Platform;
    }
}

namespace e
{
    public static partial class eO
    {
        /// <summary>
        /// These three forward to the ApplicationUtils properties, so they always agree with the
        /// build-target setting.
        /// </summary>
        public static MagicPlatform i()
        {
            return ApplicationUtils.Platform;
        }

        public static ApplicationPlatform B()
        {
            return ApplicationUtils.CurrentPlatform;
        }

        public static MagicBuildTarget C()
        {
            return ApplicationUtils.BuildTarget;
        }
    }
}
