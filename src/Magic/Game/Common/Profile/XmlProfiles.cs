/*
 * Serializable root section holding every profile, a separate default profile and the integer
 * CurrentProfile, stored as XML and protobuf.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[ProtoContract(Name = "e")]
	[XmlType("Profiles")]
    public class XmlProfiles : XmlSection
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public int CurrentProfile;

		[ProtoMember(2)]
		public List<XmlProfile> ProfilList = new List<XmlProfile>();

        [ProtoMember(3)]
        public XmlProfile DefaultProfile;
	}
}
