using System;
using System.Linq;
using System.Runtime.CompilerServices;

public static partial class GameEnvironment
{
    /// <summary>The fixed tracking and stats hosts that the code names; they are never contacted.</summary>
    private static readonly string[] FixedHosts = { "track.pixels.example", "203.0.113.10" };

    public static bool KioskMode
    {
        get { return Switch("GAME_KIOSK", false); }
    }

    /// <summary>Host and port that stand for the fixed hosts; by default the update server's.</summary>
    public static string TrackingHost
    {
        get { return Get("GAME_TRACKING_HOST", new Uri(UpdateBaseUrl).Authority); }
    }

    /// <summary>Points every request to a fixed host at the tracking host, before any game code runs.</summary>
    [ModuleInitializer]
    internal static void RouteFixedHosts()
    {
        UnityEngine.Player.ResolveUrl = url =>
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !FixedHosts.Contains(uri.Host))
            {
                return url;
            }
            Uri target = new Uri("http://" + TrackingHost);
            return new UriBuilder(uri) { Host = target.Host, Port = target.Port }.Uri.AbsoluteUri;
        };
    }
}
