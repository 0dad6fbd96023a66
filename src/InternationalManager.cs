using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The game's texts: the string table Resources/Strings/&lt;language&gt;.txt of the system language,
/// with English for keys it lacks. Each line is key=value; "\n" in a value is a line break.
/// </summary>
public static class InternationalManager
{
    private static Dictionary<string, string> table;

    private static SystemLanguage tableLanguage;

    private static Dictionary<string, string> Table
    {
        get
        {
            if (table == null || tableLanguage != Application.systemLanguage)
            {
                tableLanguage = Application.systemLanguage;
                table = Read("English");
                foreach (KeyValuePair<string, string> entry in Read(tableLanguage.ToString()))
                {
                    table[entry.Key] = entry.Value;
                }
            }
            return table;
        }
    }

    private static Dictionary<string, string> Read(string language)
    {
        string text = new ResourceTextFile("Strings/" + language + ".txt", true).Load() ?? "";
        return text.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Contains('=') && !line.StartsWith("#"))
            .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1).Replace("\\n", "\n"));
    }

    /// <summary>The text of the key, or the key itself when the table lacks it.</summary>
    public static string GetString(string key)
    {
        return GetString(key, key);
    }

    public static string GetString(string key, string defaultValue)
    {
        return Table.TryGetValue(key, out string value) ? value : defaultValue;
    }

    /// <summary>Every key matching the regular expression, with its text, in table order.</summary>
    public static List<KeyValuePair<string, string>> GetStrings(string pattern)
    {
        Regex regex = new Regex(pattern);
        return Table.Where(entry => regex.IsMatch(entry.Key)).ToList();
    }
}

public static class Loca
{
    public static string Get(string key) { return InternationalManager.GetString(key); }
}

public static class Localization
{
    public static string Get(string key) { return InternationalManager.GetString(key); }
}

public static class LanguageManager
{
    public static string Get(string key) { return InternationalManager.GetString(key); }
}

namespace e
{
    public static partial class eX
    {
        public static string C(string key) { return InternationalManager.GetString(key); }
    }
}
