using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A string-keyed dictionary that protobuf-net saves. Its text form is "key:value,key:value" with
/// keys and values escaped, so it holds none of ';', '&amp;', ',' or ':' of its own.
/// </summary>
[ProtoContract]
public class XmlDictionary<T>
{
    [XmlIgnore]
    [ProtoMember(1)]
    public Dictionary<string, T> Dictionary = new Dictionary<string, T>();

    [XmlAttribute]
    [ProtoMember(2)]
    public bool OnlineSaved;

    public T this[string key]
    {
        get { return Dictionary[key]; }
        set { Dictionary[key] = value; }
    }

    public bool TryGetValue(string key, out T value)
    {
        return Dictionary.TryGetValue(key, out value);
    }

    public override string ToString()
    {
        return string.Join(",", Dictionary.Select(k => Uri.EscapeDataString(k.Key) + ":" + Uri.EscapeDataString(Convert.ToString(k.Value, CultureInfo.InvariantCulture))));
    }

    /// <summary>Reads the text form; an entry that does not read is logged and left out.</summary>
    public static XmlDictionary<T> Deserialize(string data, string nickname)
    {
        XmlDictionary<T> result = new XmlDictionary<T>();
        foreach (string entry in data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = entry.Split(':');
            try
            {
                result.Dictionary[Uri.UnescapeDataString(pair[0])] = (T)Convert.ChangeType(Uri.UnescapeDataString(pair[1]), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is IndexOutOfRangeException)
            {
                Log.Error(LogCat.GENERAL, "bad entry '" + entry + "' in the saved values of " + nickname);
            }
        }
        return result;
    }
}

// The profile and achievement files import this namespace; nothing they use lives in it.
namespace Magic.Framework
{
}
