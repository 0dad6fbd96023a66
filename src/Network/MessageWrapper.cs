using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// One request to the game server and its reply. The request is a form: the message's name and its
/// fields. The reply is text lines of key=value (values URL-escaped); a key "error" marks the
/// request as refused, and a key "time" carries the server's clock (UTC).
/// </summary>
public class MessageWrapper
{
    /// <summary>True when no valid reply came: the connection failed or the server refused.</summary>
    public bool IsRequestInvalid;

    /// <summary>True when the server could not be reached at all.</summary>
    public bool ConnectionFailed;

    /// <summary>The server's or the connection's error text, if any.</summary>
    public string Error;

    /// <summary>The server's clock when it answered, as local time; null before a reply.</summary>
    public DateTime? ServerTime;

    protected readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

    public MessageWrapper(State owner)
    {
    }

    /// <summary>The message name the server dispatches on.</summary>
    public virtual string Name
    {
        get { return GetType().Name; }
    }

    protected void Field(string key, object value)
    {
        Fields.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture)));
    }

    /// <summary>The request body: the message name, then its fields.</summary>
    public byte[] ToForm()
    {
        IEnumerable<string> pairs = new[] { "message=" + Uri.EscapeDataString(Name) }
            .Concat(Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")));
        return Encoding.UTF8.GetBytes(string.Join("&", pairs));
    }

    /// <summary>Reads the reply text; an "error" line marks the request invalid.</summary>
    public void ReadReply(string text)
    {
        List<KeyValuePair<string, string>> reply = new List<KeyValuePair<string, string>>();
        foreach (string line in text.Split('\n'))
        {
            int equals = line.IndexOf('=');
            if (equals > 0)
            {
                reply.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), Uri.UnescapeDataString(line.Substring(equals + 1).Trim())));
            }
        }
        string time = Value(reply, "time");
        if (time != null)
        {
            ServerTime = DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
        }
        string error = Value(reply, "error");
        if (error != null)
        {
            Fail(error, false);
            return;
        }
        Parse(reply);
    }

    public void Fail(string error, bool connectionFailed)
    {
        IsRequestInvalid = true;
        ConnectionFailed = connectionFailed;
        Error = error;
    }

    /// <summary>Takes the values of a valid reply.</summary>
    protected virtual void Parse(List<KeyValuePair<string, string>> reply)
    {
    }

    protected static string Value(List<KeyValuePair<string, string>> reply, string key)
    {
        return reply.FirstOrDefault(p => p.Key == key).Value;
    }
}
