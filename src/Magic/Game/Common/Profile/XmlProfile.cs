/*
 * Serializable player profile, written both as XML and as protobuf, that bundles controls, player
 * data, settings, owned tracks, synced progress and an inventory string. The "PtStartsLeft"
 * setting also stores per-tournament start limits. LoadRestrictions decodes it again on every
 * call, and GetRestrictions, HasPtRestrictions and StartsLeft read from that fresh copy.
 * UpdatePtRestrictions decrements one entry and writes the whole set back through
 * SavePtRestrictions, which also saves the profile locally. Achievement progress is an "ach" entry
 * inside Progress, fetched or created on first use and given merge policies from app data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;
using Magic.Game.Common.Profile;


namespace Magic.Game.Common.Profile
{
	[ProtoContract]
	[XmlType("Profile")]
	public class XmlProfile
	{
		[ProtoMember(1)]
		public XmlDictionary<string> Controls = new XmlDictionary<string>();
		[ProtoMember(2)]
		public XmlPlayer Player;
		[ProtoMember(3)]
		public XmlDictionary<string> Settings
		{
			get
			{
				return this.settings;
			}
			// Replacing the dictionary keeps the old non-empty "PtStartsLeft" value. It is copied
			// into the incoming dictionary and overwrites any value that dictionary already had
			// for that key, so swapping settings does not drop the stored tournament limits.
			set
			{
				string progCodeString = null;
				if (this.settings != null)
				{
					this.settings.TryGetValue("PtStartsLeft", out progCodeString);
				}
				this.settings = value;
				if (!string.IsNullOrEmpty(progCodeString))
				{
					this.settings["PtStartsLeft"] = progCodeString;
				}
			}
		}
        [ProtoMember(4)]
        public XmlTrackList TrackList = new XmlTrackList();
		[ProtoMember(5)]
		public XmlProgress Progress = new XmlProgress();
        [ProtoMember(6)]
        public string Inventory;
		[XmlIgnore]
		public XmlDictServerSync AchProgress
		{
			// Built once and cached in achProgress. It looks up the "ach" progress entry and adds
			// one under the player's nickname if it is missing, so Player must be set by then.
			// Merge policies are applied only on this first access.
			get
			{
                if (achProgress == null)
                {
                    XmlDictServerSync tempProgress = Progress.Get("ach");
                    if (tempProgress == null)
                    {
                        tempProgress = Progress.Add("ach", Player.Nickname, null);
                    }
                    achProgress = tempProgress;
                    achProgress.SetPolicies(GetPolicies("ach"));
                }
                return achProgress;
			}
		}

        [XmlIgnore]
        private XmlDictServerSync achProgress = null;

        /// <summary>
        /// Only the "ach" id yields policies: one per triggered achievement whose MergePolicy is
        /// not Undefined, keyed by achievement id. Any other id gets an empty dictionary. Two
        /// triggered achievements with the same id make Add throw.
        /// </summary>
        public virtual  Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id)
        {
            Dictionary<string, XmlDictServerSync.MergePolicy> dictionary = new Dictionary<string, XmlDictServerSync.MergePolicy>();
            if (id == "ach")
            {
                XmlAppSectionAchievements appSection = State.AppDataFor<XmlAppSectionAchievements>(new string[0]);
                List<XmlAppTriggeredAchievement> allTriggered = appSection.GetAllTriggered();
                foreach (XmlAppTriggeredAchievement xml in allTriggered)
                {
                    if (xml.MergePolicy != XmlDictServerSync.MergePolicy.Undefined)
                    {
                        dictionary.Add(xml.Id, xml.MergePolicy);
                    }
                }
            }
            return dictionary;
        }

        [XmlIgnore]
        public bool IsDefaultProfile
        {
            get{ return IsDefaultNickname(Player.Nickname);}
        }
        
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "defaultuser" does not count as the
        /// default nickname.
        /// </summary>
        public static bool IsDefaultNickname(string nickname)
        {
            return nickname.Equals("DefaultUser");
        }

		private XmlDictionary<string> settings = new XmlDictionary<string>();

		/// <summary>
		/// Parses the "r-g-b" text made by ColorToString. Each of the first three parts that is
		/// missing or fails float.TryParse becomes 1, and alpha is always 1; for example, "0.5-x"
		/// gives (0.5, 1, 1, 1). Text that is empty or has no '-' is logged and yields white.
		/// </summary>
		public static Color ColorFromString(string colorString)
		{
			if (string.IsNullOrEmpty(colorString) || !colorString.Contains("-"))
			{
				LogHandler.Log("ColorFromString: Error - corrupt colorString: '" + colorString + "'");
				return Color.white;
			}
			string[] array = colorString.Split(new char[]
			{
				'-'
			});

			List<float> sRGB = new List<float>();
			for (int i = 0; i < 3; i++)
			{
				bool flag = false;
				if (array.Length > i)
				{
					float item;
					flag = float.TryParse(array[i], out item);
					if (flag)
					{
						sRGB.Add(item);
					}
				}
				if (!flag)
				{
					sRGB.Add(1f);
				}
			}
			Color result = new Color(sRGB[0], sRGB[1], sRGB[2], 1f);
			return result;
		}
		/// <summary>
		/// Alpha is not written, so a round trip through ColorFromString always ends with alpha 1.
		/// </summary>
		public static string ColorToString(Color c)
		{
			return c.r + "-" + c.g + "-" + c.b;
		}

        /// <summary>
        /// Returns null when the tournament has no entry; the setting is decoded anew on each call.
        /// </summary>
        public PtRestrictions GetRestrictions(int privateTournamentId)
        {
            PtRestrictions restriction = null;
            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            if (restrictions.ContainsKey(privateTournamentId))
            {
                restriction = restrictions[privateTournamentId];
            }
            return restriction;
        }

        public bool HasPtRestrictions(int ptId)
        {
            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            return restrictions.ContainsKey(ptId);
        }

        /// <summary>
        /// Decodes Settings["PtStartsLeft"] from Base64 into UTF-8 text of "id,count" pairs joined
        /// by ';'; for example, "5,3;7,0" gives {5: 3, 7: 0}. Items of two characters or fewer, or
        /// without exactly one comma, are skipped. Non-numeric parts make Convert.ToInt32 throw,
        /// and a repeated id makes Add throw. A missing or empty setting gives an empty dictionary.
        /// </summary>
        public Dictionary<int, PtRestrictions> LoadRestrictions()
        {
            Dictionary<int, PtRestrictions> restrictions = new Dictionary<int, PtRestrictions>();

            string base64 = null;
            Settings.TryGetValue("PtStartsLeft", out base64);
            if (!string.IsNullOrEmpty(base64))
            {

                byte[] xmlBytes = Convert.FromBase64String(base64);
                string xmlString = Encoding.UTF8.GetString(xmlBytes);

                string[] items = xmlString.Split(';');
                if (items != null)
                {
                    foreach (string strItem in items)
                    {
                        if (strItem.Length > 2)
                        {
                            string[] substrItems = strItem.Split(',');
                            if (substrItems.Length == 2)
                            {
                                PtRestrictions res = new PtRestrictions();
                                res.PtId = Convert.ToInt32(substrItems[0]);
                                res.NumStartsLeft = Convert.ToInt32(substrItems[1]);

                                restrictions.Add(res.PtId, res);
                            }
                        }
                    }
                }

            }

            return restrictions;
        }

        /// <summary>
        /// Reverse of LoadRestrictions: joins each entry's "id,count" text with ';' and
        /// Base64-encodes the UTF-8 bytes into the setting. It then marks the settings as not saved
        /// online and saves the profile locally. An empty sequence stores an empty string, which
        /// LoadRestrictions reads back as no entries.
        /// </summary>
        public void SavePtRestrictions(IEnumerable<PtRestrictions> restrictions)
        {
            StringBuilder builder = new StringBuilder();

            bool first = true;
            foreach (PtRestrictions restriction in restrictions)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(";");   
                }

                builder.Append(restriction.ToString());
            }

            byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
            string xmlBase64 = Convert.ToBase64String(bytes);

            Settings["PtStartsLeft"] = xmlBase64;
            Settings.OnlineSaved = false;
            State.AppManager<ProfileManager>().SaveLocal();
        }

        public class PtRestrictions
        {
            private int ptId;
            public int PtId
            {
                get { return ptId; }
                set { ptId = value; }
            }

            private int numStartsLeft;
            public int NumStartsLeft
            {
                get { return numStartsLeft; }
                set { numStartsLeft = value; }
            }

            /// <summary>
            /// This "id,count" format must match what LoadRestrictions splits on.
            /// </summary>
            public override string ToString()
            {
                return PtId + "," + NumStartsLeft;
            }

        } 

        /// <summary>
        /// A tournament with no stored entry reads as 1 start left.
        /// </summary>
        public int StartsLeft(int privateTournamentId)
        {
            int startsLeft = 1;

            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            if(restrictions.ContainsKey(privateTournamentId))
            {
                PtRestrictions restriction = restrictions[privateTournamentId];
                startsLeft = restriction == null ? 1 : restriction.NumStartsLeft;
            }

            return startsLeft;
        }

        /// <summary>
        /// Does nothing for an unknown id. Otherwise it lowers the count by one with no lower bound
        /// (0 becomes -1) and rewrites every entry, which also triggers a local profile save.
        /// </summary>
        public void UpdatePtRestrictions(int tournamentId)
        {
            Dictionary<int,PtRestrictions> restrictions = LoadRestrictions();
            if (restrictions.ContainsKey(tournamentId))
            {
                PtRestrictions restriction = restrictions[tournamentId];
                restriction.NumStartsLeft = restriction.NumStartsLeft - 1;
                SavePtRestrictions(restrictions.Values);
            }
        }
	}
}
