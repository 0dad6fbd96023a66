/*
 * Named group of triggered achievements that is hidden for the editions listed in ExcludedEdition.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("TriggeredGroup")]
public class XmlAppTriggeredAchievementGroup
{
	[ProtoMember(2)]
	[XmlArray]
	public XmlAppTriggeredAchievement[] Triggereds;

	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;

	[ProtoMember(3)]
	[XmlAttribute]
	public string ExcludedEdition;

	public XmlAppTriggeredAchievementGroup()
	{
		this.Name = string.Empty;
		this.ExcludedEdition = string.Empty;
	}

	public bool IsExcluded()
	{
		// This is a substring test on the current edition Id; for example, ExcludedEdition
		// "alpha,beta" excludes edition "beta".
		string id = State.GetManager<GameArgumentsBase>().Edition.Id;
		return this.ExcludedEdition.Contains(id);
	}
}
