/*
 * Serializable root holding the offline profile list and the DefaultProfile that
 * OfflineProfileManager.CreateProfile starts from for a new nickname.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
    [XmlType("OfflineProfiles"), ProtoContract(Name="k")]
	public class XmlOfflineProfiles : XmlSection
	{
        public XmlOfflineProfiles()
		{
		}

        [ProtoMember(1)]
        public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();

        [ProtoMember(2)]
        public XmlOfflineProfile DefaultProfile;
	}
}
