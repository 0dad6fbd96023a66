/*
 * Achievements section of the app data, holding triggered achievements in named groups.
 * GetAllTriggered flattens the groups that apply to the current edition. GetTriggered looks up a
 * single achievement by number across every group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("AppSectionAchievements")]
[ProtoContract(Name = "g")]
public class XmlAppSectionAchievements : XmlSection
{
	public XmlAppSectionAchievements()
	{
	}

	public List<XmlAppTriggeredAchievement> GetAllTriggered()
	{
		List<XmlAppTriggeredAchievement> list = new List<XmlAppTriggeredAchievement>();
		if (this.TriggeredGroups != null)
		{
			foreach (XmlAppTriggeredAchievementGroup item in this.TriggeredGroups)
			{
				if (!item.IsExcluded() && item.Triggereds != null)
				{
					list.AddRange(item.Triggereds);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Searches all groups, excluded ones included, and returns the first match in group order. Id
	/// is compared with id.ToString(), so 42 matches "42" but not "042".
	/// </summary>
	public XmlAppTriggeredAchievement GetTriggered(int id)
	{
		if (this.TriggeredGroups != null)
		{
			foreach (XmlAppTriggeredAchievementGroup xmlAppTriggeredAchievementGroup in this.TriggeredGroups)
			{
				if (xmlAppTriggeredAchievementGroup.Triggereds != null)
				{
					XmlAppTriggeredAchievement xmlAppTriggeredAchievement = xmlAppTriggeredAchievementGroup.Triggereds.FirstOrDefault(k => k.Id.Equals(id.ToString()));
					if (xmlAppTriggeredAchievement != null)
					{
						return xmlAppTriggeredAchievement;
					}
				}
			}
		}
		return null;
	}

	[XmlArray]
	[ProtoMember(1)]
	public XmlAppTriggeredAchievementGroup[] TriggeredGroups;
}
