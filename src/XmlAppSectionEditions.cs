/*
 * Editions section of the app data. GetEdition returns the first edition whose Id exactly equals
 * the argument, or null when none does.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("AppSectionEditions")]
[ProtoContract(Name = "4")]
public class XmlAppSectionEditions : XmlSection
{
	public XmlAppSectionEditions()
	{
	}

	public XmlAppEdition GetEdition(string editionId)
	{
		return (from k in this.Editions
		where k.Id.Equals(editionId)
		select k).FirstOrDefault<XmlAppEdition>();
	}

	/// <summary>
	/// Starts empty, so GetEdition returns null instead of failing before any data arrives.
	/// </summary>
	[XmlArray]
	[ProtoMember(1, IsRequired = true)]
	public XmlAppEdition[] Editions = new XmlAppEdition[0];
}
