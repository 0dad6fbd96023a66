/*
 * Serializable offline record for one nickname with a received-achievements flag; the nickname
 * "DefaultUser" marks a placeholder, and that check is kept out of XML.
 */
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

namespace Magic.Game.Common.Profile {
	[XmlType("OfflineProfile")]
	[ProtoContract]
	public class XmlOfflineProfile
	{
		public XmlOfflineProfile ()
		{
		}

		public XmlOfflineProfile(string nickname)
		{
			Nickname = nickname;
		}

		[ProtoMember(1)]
		public string Nickname;

		[ProtoMember(2)]
		public bool ReceivedAchievements;

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get
			{
				return Nickname == "DefaultUser";
			}
		}
	}
}
