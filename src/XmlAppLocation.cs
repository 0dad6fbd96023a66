/*
 * Serializable location record pairing an integer Id with a Flag string.
 */
using System.Xml.Serialization;

[XmlType("Location")]
[ProtoBuf.ProtoContract]
public class XmlAppLocation
{
	[XmlAttribute]
	[ProtoBuf.ProtoMember(1)]
	public string Flag;

	[XmlAttribute]
	[ProtoBuf.ProtoMember(2)]
	public int Id;
}
