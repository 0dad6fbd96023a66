using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;

/// <summary>An edition of the game: its locations, ad overrides, tracks and calendars.</summary>
[XmlType("AppEdition")]
[ProtoContract]
[ProtoInclude(100, typeof(XmlGameEdition))]
public class XmlAppEdition
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Id;

    [XmlAttribute]
    [ProtoMember(2)]
    public string Culture;

    [XmlArray]
    [ProtoMember(3)]
    public XmlAppLocation[] Locations;

    [XmlArray]
    [ProtoMember(4)]
    public XmlAppAdOverride[] AdOverrides;

    [XmlArray]
    [ProtoMember(5)]
    public List<XmlAppTrack> Tracks = new List<XmlAppTrack>();

    [ProtoMember(6)]
    public XmlTrackActivatorContainer TrackActivation;

    [ProtoMember(7)]
    public XmlAchievementConfig AchievementConfig;

    [ProtoMember(8)]
    public XmlAppTrackUnlock TrackUnlock;

    /// <summary>Sections this edition overrides; XML names each with xsi:type.</summary>
    [XmlArray]
    [XmlArrayItem("Update")]
    public XmlSection[] AppUpdates;

    public List<XmlAppTrack> GetTracks()
    {
        return Tracks;
    }

    /// <summary>The track of that name (exact case), or null.</summary>
    public XmlAppTrack GetTrack(string name)
    {
        return Tracks.Find(t => t.Name == name);
    }

    public List<XmlTrackSetting> GetTrackSettings()
    {
        return Tracks.Select(t => t.Setting).ToList();
    }

    public T GetAppUpdate<T>() where T : XmlSection
    {
        return AppUpdates?.OfType<T>().FirstOrDefault();
    }
}

[XmlType("Track")]
[ProtoContract]
public class XmlAppTrack
{
    [XmlAttribute]
    [ProtoMember(1)]
    public int Id;

    [XmlAttribute]
    [ProtoMember(2)]
    public string Name;

    [XmlAttribute]
    [ProtoMember(3)]
    public string Country;

    /// <summary>The track's scene file.</summary>
    [XmlAttribute]
    [ProtoMember(4)]
    public string UnityTrack;

    [ProtoMember(5)]
    public XmlTrackSetting Setting;
}

/// <summary>How the edition unlocks tracks over time.</summary>
[XmlType("AppTrackUnlock")]
[ProtoContract]
public partial class XmlAppTrackUnlock
{
}
