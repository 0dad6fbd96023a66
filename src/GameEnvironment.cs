using System;
using System.Linq;

/// <summary>
/// The settings of the game, read from environment variables in this one place (README lists
/// each). A variable that is not set gives the default.
/// </summary>
public static partial class GameEnvironment
{
    public static string Get(string name, string fallback)
    {
        return Environment.GetEnvironmentVariable(name) ?? fallback;
    }

    /// <summary>A switch: "1" turns it on, anything else off; unset gives the default.</summary>
    private static bool Switch(string name, bool fallback)
    {
        return Get(name, fallback ? "1" : "0") == "1";
    }

    /// <summary>Base URL of the update server, without a trailing slash.</summary>
    public static string UpdateBaseUrl
    {
        get { return Get("GAME_UPDATE_URL", "http://127.0.0.1:8642/update").TrimEnd('/'); }
    }

    public static MagicBuildTarget BuildTarget
    {
        get { return (MagicBuildTarget)Enum.Parse(typeof(MagicBuildTarget), Get("GAME_BUILD_TARGET", "StandaloneLinux")); }
    }

    /// <summary>The package id; its template is the part before the last dot.</summary>
    public static string PackageId
    {
        get { return Get("GAME_PACKAGE", "ski.standard"); }
    }

    public static string Revision
    {
        get { return Get("GAME_REVISION", "1200"); }
    }

    public static bool Development
    {
        get { return Switch("GAME_DEVELOPMENT", false); }
    }

    /// <summary>Comma-separated feature flag names, any case; by default only the local track calendar.</summary>
    public static bool IsFeatureEnabled(string flag)
    {
        return Get("GAME_FEATURES", "LocalTrackActivation").Split(',').Any(name => name.Trim().Equals(flag, StringComparison.OrdinalIgnoreCase));
    }
}

public enum FeatureFlag
{
    LocalTrackActivation,
    EnableAllGroupTracks,
}

public static partial class AppDiagnostics
{
    public static bool IsFeatureEnabled(FeatureFlag flag)
    {
        return GameEnvironment.IsFeatureEnabled(flag.ToString());
    }
}

public static class GlobalSettings
{
    public static bool DEVELOPMENT
    {
        get { return GameEnvironment.Development; }
    }
}
