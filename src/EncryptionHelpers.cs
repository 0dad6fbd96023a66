using System;
using System.Text;

/// <summary>The stored form of saved lists (XmlTrackList.Encoded): Base64 of the UTF-8 text.</summary>
public static class EncryptionHelpers
{
    public static string Encode(string s)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    }

    public static string Decode(string s)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(s));
    }
}
