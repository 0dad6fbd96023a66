/*
 * Serializable definition of one triggered achievement, with its threshold, optional weather
 * filter and server merge policy.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("Triggered")]
public class XmlAppTriggeredAchievement
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Icon;

	[ProtoMember(2)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(3)]
	[XmlAttribute]
	public string Name;

	[ProtoMember(4)]
	[XmlAttribute]
	public int TriggerAtValue;

	[ProtoMember(5)]
	[XmlAttribute]
	public string Class;

	[ProtoMember(6)]
	[XmlAttribute]
	public bool DontSendToServer;

	/// <summary>
	/// Defaults to -1 when the value is absent.
	/// </summary>
	[ProtoMember(7)]
	[XmlAttribute]
	public int WeatherId = -1;

	[XmlAttribute]
	[ProtoMember(8, IsRequired = false)]
	public XmlDictServerSync.MergePolicy MergePolicy;

	public XmlAppTriggeredAchievement()
	{
	}
}
