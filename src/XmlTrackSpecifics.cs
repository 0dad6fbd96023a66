/*
 * Track-specific settings: a list of XmlTrackSetting entries plus a comma-separated list of track
 * names excluded from group races, which is parsed once on the first query.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[ProtoBuf.ProtoContract]
[XmlType("TrackSpecifics")]
public class XmlTrackSpecifics
{
	[ProtoBuf.ProtoMember(2)]
	[XmlAttribute]
	public string ExcludeInGroupRace = string.Empty;

	[XmlIgnore]
	private List<string> mExcludeInGroupRace;

	[ProtoBuf.ProtoMember(1)]
	public List<XmlTrackSetting> TrackSettings;

	public XmlTrackSpecifics()
	{
	}

	public bool IsExcludedInGroupRace(string trackName)
	{
		// Parsed and cached on the first call, so later changes to ExcludeInGroupRace are not
		// seen.
		if (this.mExcludeInGroupRace == null)
		{
			this.mExcludeInGroupRace = new List<string>();
			if (!string.IsNullOrEmpty(this.ExcludeInGroupRace))
			{
				string[] array = this.ExcludeInGroupRace.Split(new char[]
				{
					','
				});
				foreach (string item in array)
				{
					// Empty items are dropped, so "A,,B" yields A and B. Names are not trimmed,
					// and matching is case-sensitive.
					if (!string.IsNullOrEmpty(item))
					{
						this.mExcludeInGroupRace.Add(item);
					}
				}
			}
		}
		return this.mExcludeInGroupRace.Contains(trackName);
	}
}
