using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public partial class XmlAppTrackUnlock
{
    public XmlAppTournaments Tournaments = new XmlAppTournaments();

    /// <summary>The enabled entries of the player's track calendar (a new list each call).</summary>
    public List<XmlTrackActivatorEntry> GetActiveClientActivators()
    {
        XmlTrackActivator calendar = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded();
        return calendar?.Tracks?.Where(entry => entry.IsEnabled).ToList() ?? new List<XmlTrackActivatorEntry>();
    }
}

/// <summary>The edition's tournaments: when each starts on its track.</summary>
public class XmlAppTournaments
{
    [XmlArray]
    [XmlArrayItem("Activator")]
    public List<XmlTournamentActivator> Activators = new List<XmlTournamentActivator>();
}

/// <summary>A calendar entry of a tournament; several entries may belong to one tournament entity.</summary>
public class XmlTournamentActivator : XmlTrackActivatorEntry
{
    public int TournamentEntityId;
}
