using System;
using System.Linq;

public static partial class AppDiagnostics
{
    /// <summary>Whether the flag is named in the GAME_FEATURES setting (a comma list of flag names).</summary>
    public static bool IsFeatureEnabled(string flag)
    {
        string features = Environment.GetEnvironmentVariable("GAME_FEATURES") ?? "";
        return features.Split(',').Any(name => name.Trim().Equals(flag, StringComparison.OrdinalIgnoreCase));
    }
}

namespace e
{
    public static partial class eO
    {
        public static bool A(F.FR flag)
        {
            return AppDiagnostics.IsFeatureEnabled(flag.ToString());
        }
    }
}
