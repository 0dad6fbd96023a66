// Stand-in for the game server's player messages: login, achievement sync, challenge count, world
// leaders, the players' lists (groups and favourites) and the player search. It answers from Data
// (seed keys: players, group.<nick>.<TYPE>, maxmembers.<nick>.<TYPE>, capacity.<nick>,
// challenges.<nick>, progress.<nick>, leaders); new players and list changes stay in Data while
// it runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

public sealed partial class GameServer
{
    /// <summary>The forms of the messages received, oldest first.</summary>
    public readonly ConcurrentQueue<Dictionary<string, string>> Received = new ConcurrentQueue<Dictionary<string, string>>();

    private void AddPlayerMessages()
    {
        On("Login", form =>
        {
            string[] player = Players().FirstOrDefault(p => p[0] == form["nickname"]);
            if (player == null)
            {
                Data["players"] = Data.GetValueOrDefault("players", "") + "," + Uri.EscapeDataString(form["nickname"]) + ":" + Uri.EscapeDataString(form["password"]) + ":" + (Players().Select(p => int.Parse(p[2])).DefaultIfEmpty(0).Max() + 1);
            }
            return player == null || player[1] == form["password"] ? Answer() : Answer("error", "wrong password");
        });
        On("SyncAchievements", form => Answer("progress", Data["progress." + form["player"]] = MergeProgress(Data.GetValueOrDefault("progress." + form["player"], ""), form["progress"])));
        On("GetChallengesCount", form => Answer("count", Data.GetValueOrDefault("challenges." + form["player"], "0")));
        On("GetWorldLeaders", form => Answer("leaders", Data.GetValueOrDefault("leaders", "")));
        On("Group", form =>
        {
            Dictionary<string, string> reply = Answer("users", string.Join(",", List(form["player"], form["type"]).Select(entry => Id(entry.Key) + ":" + Uri.EscapeDataString(entry.Key) + ":" + entry.Value)));
            if (Data.TryGetValue("maxmembers." + form["player"] + "." + form["type"], out string max))
            {
                reply["maxmembers"] = max;
            }
            return reply;
        });
        On("GetListCapacity", form => Answer("capacity", Data.GetValueOrDefault("capacity." + form["nickname"], "10")));
        On("SetListEntryMemberships", form => Change(form, "GROUP", form["membership"] == "MEMBERSHIP_CAN_CHALLENGE", int.Parse(form["length"])));
        On("AddToList", form => Change(form, "PRIVATE", bool.Parse(form["authorized"]), int.Parse(Data.GetValueOrDefault("maxmembers." + form["player"] + ".PRIVATE", "0"))));
        On("SearchPlayers", form => Answer("players", string.Join(",", Players().Where(p => p[0].Contains(form["pattern"], StringComparison.OrdinalIgnoreCase)).Take(20).Select(p => p[2] + ":" + Uri.EscapeDataString(p[0])))));
    }

    private void On(string name, Func<Dictionary<string, string>, Dictionary<string, string>> handler)
    {
        Messages[name] = form =>
        {
            Received.Enqueue(form);
            return handler(form);
        };
    }

    private static Dictionary<string, string> Answer(string key = null, string value = null)
    {
        return key == null ? new Dictionary<string, string>() : new Dictionary<string, string> { [key] = value };
    }

    /// <summary>The players: nickname, password, id (seed "players": nickname:password:id, comma-separated).</summary>
    private List<string[]> Players()
    {
        return Data.GetValueOrDefault("players", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':').Select(Uri.UnescapeDataString).ToArray()).ToList();
    }

    private string Id(string nickname)
    {
        return Players().FirstOrDefault(p => p[0] == nickname)?[2] ?? "0";
    }

    /// <summary>A player's list of the type: nickname to membership (seed "group.nick.TYPE": nickname:MEMBERSHIP, comma-separated).</summary>
    private List<KeyValuePair<string, string>> List(string player, string type)
    {
        return Data.GetValueOrDefault("group." + player + "." + type, "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(e => new KeyValuePair<string, string>(Uri.UnescapeDataString(e.Split(':')[0]), e.Split(':')[1])).ToList();
    }

    /// <summary>Makes the player a member of the list (add), or takes them off it; a full list (length &gt; 0) refuses an add.</summary>
    private Dictionary<string, string> Change(Dictionary<string, string> form, string type, bool add, int length)
    {
        string nickname = form["nickname"];
        if (Players().All(p => p[0] != nickname))
        {
            return Answer("error", "no player " + nickname);
        }
        List<KeyValuePair<string, string>> list = List(form["player"], type);
        list.RemoveAll(entry => entry.Key == nickname);
        if (add && length > 0 && list.Count(entry => entry.Value == "ASSOCIATED" || entry.Value == "BLOCKED") >= length)
        {
            return Answer("error", "list full");
        }
        if (add)
        {
            list.Add(new KeyValuePair<string, string>(nickname, "ASSOCIATED"));
        }
        Data["group." + form["player"] + "." + type] = string.Join(",", list.Select(entry => Uri.EscapeDataString(entry.Key) + ":" + entry.Value));
        return Answer();
    }

    /// <summary>The held progress ("id=X&amp;value=key:value,..." joined by ';') with the sent values over it.</summary>
    private static string MergeProgress(string held, string sent)
    {
        Dictionary<string, Dictionary<string, string>> merged = new Dictionary<string, Dictionary<string, string>>();
        foreach (string entry in (held + ";" + sent).Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split('&');
            string id = parts[0].Substring("id=".Length);
            if (!merged.ContainsKey(id))
            {
                merged[id] = new Dictionary<string, string>();
            }
            foreach (string pair in parts[1].Substring("value=".Length).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                merged[id][pair.Split(':')[0]] = pair.Split(':')[1];
            }
        }
        return string.Join(";", merged.Select(d => "id=" + d.Key + "&value=" + string.Join(",", d.Value.Select(p => p.Key + ":" + p.Value))));
    }
}
