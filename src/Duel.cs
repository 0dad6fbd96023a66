using System;
using System.IO;
using ProtoBuf;

/// <summary>
/// A duel to be played against a player. Its text form is base64, so it never holds the '&amp;' and
/// ';' that separate the duels of a nickname in PendingDuels.
/// </summary>
[ProtoContract]
public class Duel
{
    [ProtoMember(1)]
    public int Id;

    [ProtoMember(2)]
    public string Track;

    public string Serialize()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            Serializer.Serialize(stream, this);
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    /// <summary>Reads the text form into this duel; false if it is corrupt.</summary>
    public bool Deserialize(string data)
    {
        try
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
            {
                Serializer.Merge(stream, this);
            }
            return true;
        }
        catch (Exception exception) when (exception is FormatException || exception is ProtoException || exception is EndOfStreamException)
        {
            return false;
        }
    }
}

/// <summary>The replay of a duel: what each of its two racers reached.</summary>
[ProtoContract]
public class DuelReplay
{
    [ProtoMember(1)]
    public Racer Player1;

    [ProtoMember(2)]
    public Racer Player2;

    [ProtoContract]
    public class Racer
    {
        /// <summary>The distance reached; 0 if the racer did not finish.</summary>
        [ProtoMember(1)]
        public Stat Distance = new Stat();
    }

    [ProtoContract]
    public class Stat
    {
        [ProtoMember(1)]
        public int Value;
    }
}
