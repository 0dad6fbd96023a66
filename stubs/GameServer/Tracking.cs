// Stand-in for the news feed, the tracking-pixel host and the stats datasink.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;

public sealed partial class GameServer
{
    /// <summary>The RSS file served at /news: the setting GAME_NEWS_FILE, else the sample feed.</summary>
    public string NewsFile = Environment.GetEnvironmentVariable("GAME_NEWS_FILE") ?? Path.Combine("stubs", "GameServer", "news.xml");

    /// <summary>Path and query of each pixel and stats request, in arrival order.</summary>
    public readonly ConcurrentQueue<string> Tracked = new ConcurrentQueue<string>();

    private void AddTrackingRoutes()
    {
        Routes["/news"] = request => File.Exists(NewsFile)
            ? new Reply { ContentType = "application/rss+xml; charset=utf-8", Body = File.ReadAllBytes(NewsFile) }
            : Reply.Text("no news feed", 404);
        Routes["/b"] = request => request.Url.AbsolutePath == "/b" ? Track(request) : Reply.Text("not found", 404);
        Routes["/datasink/"] = Track;
    }

    private Reply Track(HttpListenerRequest request)
    {
        Tracked.Enqueue(request.Url.PathAndQuery);
        Console.WriteLine("tracked " + request.Url.PathAndQuery);
        return Reply.Text("ok");
    }
}
