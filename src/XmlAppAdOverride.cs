/*
 * Serializable ad override record mapping an original path to an override path, with LocationId
 * defaulting to -1.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("AdOverride")]
[ProtoContract]
public class XmlAppAdOverride
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string CountryFromIp;

	[XmlAttribute]
	[ProtoMember(2)]
	public int LocationId = -1;

	[XmlAttribute]
	[ProtoMember(3)]
	public string PathOriginal;

	[XmlAttribute]
	[ProtoMember(4)]
	public string PathOverride;
}
