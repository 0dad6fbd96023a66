/*
 * Unlock setting for a single track. UnlockFlags wraps the one Unlock value in a cached list,
 * which the IsDefault, IsEarlyAccess and IsPremium checks read. GetTournament resolves Name to a
 * track id and looks up that track's non-qualifier entry in the decoded race calendar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[ProtoBuf.ProtoContract]
[XmlType("TrackSetting")]
public class XmlTrackSetting
{
	public enum TrackUnlock
	{
		FREE,
		EARLY_ACCESS,
		PREMIUM
	}

	[ProtoBuf.ProtoMember(1)]
	[XmlAttribute]
	public string Name = string.Empty;

	[XmlAttribute]
	[ProtoBuf.ProtoMember(2)]
	public XmlTrackSetting.TrackUnlock Unlock;

	[XmlIgnore]
	private List<XmlTrackSetting.TrackUnlock> mUnlockFlags;

	public XmlTrackSetting()
	{
	}

	[XmlIgnore]
	public List<XmlTrackSetting.TrackUnlock> UnlockFlags
	{
		get
		{
			// Built from Unlock on first access and then cached, so changing Unlock afterwards
			// does not update the list.
			if (this.mUnlockFlags == null)
			{
				this.mUnlockFlags = new List<XmlTrackSetting.TrackUnlock>();
				this.mUnlockFlags.Add(this.Unlock);
			}
			return this.mUnlockFlags;
		}
	}

	public bool IsExtraTrack()
	{
		// A track counts as extra when it is neither FREE nor EARLY_ACCESS and has no tournament
		// in the current calendar.
		return !this.IsUnlockedOverTime() && !this.HasTournament();
	}

	public bool HasTournament()
	{
		return this.GetTournament() != null;
	}

	public XmlTrackActivatorEntry GetTournament()
	{
		// Decodes the calendar from the user config, or reuses its cache, on each call.
		List<XmlTrackActivatorEntry> list = State.GetManager<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList<XmlTrackActivatorEntry>();
		int trackId = State.GetManager<GameArgumentsBase>().GetTrackIdByName(this.Name);
		// Ids below 0 skip the search and yield null.
		if (trackId > -1)
		{
			// Qualifier entries are skipped, and the first non-qualifier entry for the track wins.
			XmlTrackActivatorEntry xmlTrackActivatorEntry = list.Find((XmlTrackActivatorEntry k) => k.TrackId == trackId && !k.IsQualifier);
			return xmlTrackActivatorEntry;
		}
		return null;
	}

	public bool IsUnlockedOverTime()
	{
		return this.IsDefault() || this.IsEarlyAccess();
	}

	public bool IsDefault()
	{
		return this.UnlockFlags.Any((XmlTrackSetting.TrackUnlock k) => k == XmlTrackSetting.TrackUnlock.FREE);
	}

	public bool IsEarlyAccess()
	{
		return this.UnlockFlags.Any((XmlTrackSetting.TrackUnlock k) => k == XmlTrackSetting.TrackUnlock.EARLY_ACCESS);
	}

	public bool IsPremium()
	{
		return this.UnlockFlags.Any((XmlTrackSetting.TrackUnlock k) => k == XmlTrackSetting.TrackUnlock.PREMIUM);
	}
}
