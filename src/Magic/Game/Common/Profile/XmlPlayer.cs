/*
 * Serializable player record with login, social and location data. Every read of Location checks
 * the stored id against the current edition's locations and repairs it, clearing OnlineSaved when
 * the value changes.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
    [XmlType("Player")]
    [ProtoContract]
    public class XmlPlayer
    {
        [XmlAttribute]
        [ProtoMember(2)]
        public string Nickname;

        [XmlElement("Location")]
        [ProtoMember(1, IsRequired=true)]
        public int RawLocation = -1;

        [ProtoMember(3)]
        [XmlAttribute]
        public bool OnlineSaved;

        [XmlAttribute]
        [ProtoMember(4)]
        public string Password;

        [XmlAttribute, ProtoMember(5)]
        public string SocialId;

        [XmlAttribute, ProtoMember(6)]
        public string SocialName;

        [ProtoMember(7)]
        [XmlAttribute]
        public int SocialNetworkType = -1;

        [ProtoMember(8)]
        [XmlAttribute]
        public bool ShowAgb;

        public const int DEFAULT_LOCATION = 1;

        [XmlIgnore]
        public int Location
        {
            get
            {
                XmlAppLocation[] locations = State.Get<GameArgumentsBase>().Edition.Locations;
                if (locations.Length > 0)
                {
                    if (Array.Exists<XmlAppLocation>(locations, new Predicate<XmlAppLocation>(this.CheckIfIdFits)))
                    {
                        return this.RawLocation;
                    }
                    System.Random random = new System.Random();
                    // Rounding NextDouble times (n - 1) makes the end indexes half as likely as
                    // inner ones. With 3 locations, draws below 0.5 give 0, draws from 0.5 to 1.5
                    // give 1 and higher draws give 2, which is 25, 50 and 25 percent.
                    int index = (int)Mathf.Round((float)random.NextDouble() * (float)(locations.Length - 1));
                    XmlAppLocation xmlAppLocation = locations[index];
                    this.RawLocation = xmlAppLocation.Id;
                    this.OnlineSaved = false;
                }
                else
                {
                    // With no edition locations, the id is forced to 1, and OnlineSaved is cleared
                    // only if the id was something else.
                    if (this.RawLocation != 1)
                    {
                        this.OnlineSaved = false;
                    }
                    this.RawLocation = 1;
                }
                return this.RawLocation;
            }
            set
            {
                this.RawLocation = value;
            }
        }

        private bool CheckIfIdFits(XmlAppLocation l)
        {
            return l.Id == this.RawLocation;
        }
    }
}
