// Stand-in for the game server's messages. The game posts a form "message=<Name>&<fields>" to
// /game; the stand-in answers from its in-memory data with key=value lines (values URL-escaped),
// "error" for a refused request, and "time", its clock (UTC), on every reply. The data is seeded
// from a file of key=value lines (setting GAME_SERVER_SEED, default seed.txt beside the program)
// and from settings (GAME_SERVER_COUNTRY).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

public sealed partial class GameServer
{
    /// <summary>The game server's data by key, e.g. "country", "calendar", "clock".</summary>
    public readonly Dictionary<string, string> Data = new Dictionary<string, string>();

    /// <summary>Message name to handler: the request's form fields give the reply's values.</summary>
    public readonly Dictionary<string, Func<Dictionary<string, string>, Dictionary<string, string>>> Messages = new Dictionary<string, Func<Dictionary<string, string>, Dictionary<string, string>>>();

    private void AddGameMessages()
    {
        string seed = Environment.GetEnvironmentVariable("GAME_SERVER_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.txt");
        foreach (string line in File.ReadAllLines(seed).Where(l => l.Contains('=') && !l.StartsWith("#")))
        {
            Data[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
        }
        Data["country"] = Environment.GetEnvironmentVariable("GAME_SERVER_COUNTRY") ?? Data.GetValueOrDefault("country", "--");
        On("GetCountry", form => Answer("country", Data["country"]));
        On("NetworkCalendar", form => Answer("calendar", Data.GetValueOrDefault("calendar", "")));
        Routes["/game"] = AnswerMessage;
    }

    /// <summary>The server's clock: the machine's, moved by "clock" seconds.</summary>
    public DateTime Clock
    {
        get { return DateTime.UtcNow.AddSeconds(double.Parse(Data.GetValueOrDefault("clock", "0"), CultureInfo.InvariantCulture)); }
    }

    private Reply AnswerMessage(HttpListenerRequest request)
    {
        string body = new StreamReader(request.InputStream).ReadToEnd();
        Dictionary<string, string> form = body.Split('&').Where(p => p.Contains('='))
            .ToDictionary(p => Unescape(p.Substring(0, p.IndexOf('='))), p => Unescape(p.Substring(p.IndexOf('=') + 1)));
        Func<Dictionary<string, string>, Dictionary<string, string>> handler;
        Dictionary<string, string> reply = Messages.TryGetValue(form.GetValueOrDefault("message", ""), out handler)
            ? handler(form)
            : new Dictionary<string, string> { ["error"] = "unknown message " + form.GetValueOrDefault("message", "") };
        reply["time"] = Clock.ToString("o", CultureInfo.InvariantCulture);
        return Reply.Text(string.Join("\n", reply.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? ""))));
    }

    private static string Unescape(string value)
    {
        return Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
