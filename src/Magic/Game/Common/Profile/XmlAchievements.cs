/*
 * Tracks a per-achievement map of triggered levels, persisted in TempTriggered as Base64 of UTF-8
 * text like "5:2;7:3" and parsed into tpl on first use. Adding keeps the higher of the old and new
 * level and re-encodes the whole map. The check passes only when the stored level reaches the
 * required one.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Framework;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Achievements")]
	[ProtoContract]
	public class XmlAchievements
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string TempTriggered;

		[XmlAttribute]
		[ProtoMember(2)]
		public string Encoded;

		private const char ITEM_SEPERATOR = ';';

		private const char PROPERTY_SEPERATOR = ':';

		/// <summary>
		/// Parsed only while null, so a TempTriggered value assigned later is not re-read.
		/// </summary>
		private Dictionary<int, int> tpl;
        
		public void AddTriggeredAchievement(G.Go logic)
		{
			CheckTemp ();

			int key = logic.a ();
			int value = logic.c ();

			if (this.tpl.ContainsKey (key)) {
				// With key 5 stored at level 2, adding key 5 at level 1 keeps 2, while adding
				// level 3 replaces it.
				this.tpl [key] = (value > this.tpl[key]) ? value : this.tpl[key];
			} else {
				tpl.Add (key, value);
			}

			UpdateTempTriggered ();
		}

		private void UpdateTempTriggered()
		{     
			string output="";
            
			foreach (int k in tpl.Keys) {
				if (output != "") {
					output += ITEM_SEPERATOR;
				}
				output += k + PROPERTY_SEPERATOR.ToString() + this.tpl [k];
			}

			// Pairs follow dictionary enumeration order, and an empty map encodes to an empty
			// string.
			string encoded = System.Convert.ToBase64String (Encoding.UTF8.GetBytes (output));
			this.TempTriggered = encoded;
		}

		public void ClearTempTriggered ()
		{
			if (tpl != null) {
				tpl.Clear ();
			}
			this.TempTriggered = null;
		}

		public Dictionary<int, int> GetTempTriggeredAchievements ()
		{
			CheckTemp ();
			// Returns the live map; edits made through it are not written back to TempTriggered.
			return tpl;
		}

		public bool HasTriggeredAchievement(G.Go logic)
		{
			bool has = GetTempTriggeredAchievements ().ContainsKey (logic.a ());
			if (has) {
				int val = tpl [logic.a ()];
				return (val >= logic.c ());
			}
			return has;

		}

		private void CheckTemp()
		{
			if (tpl == null) {
				tpl = new Dictionary<int, int> ();
				ParseTemp ();
			}        
		}

		private void ParseTemp()
		{
			tpl.Clear ();
			if (!String.IsNullOrEmpty (this.TempTriggered)) {
				string raw = Encoding.UTF8.GetString (Convert.FromBase64String(this.TempTriggered));

				string[] split = raw.Split (new char[] { ITEM_SEPERATOR });

				for (int i = 0; i < split.Length; i++) {   
					if (split [i].Length > 0) {                        
						string[] triggeredArr = split [i].Split (new char[] {PROPERTY_SEPERATOR});

						// Empty segments and segments without exactly one colon are skipped. A
						// non-numeric part makes Convert.ToInt32 throw, and a repeated key makes
						// Add throw.
						if (triggeredArr != null && triggeredArr.Length == 2) {
							int key = Convert.ToInt32 (triggeredArr [0]);
							int val = Convert.ToInt32 (triggeredArr [1]);
							this.tpl.Add (key, val);
						}
					}
				}

			}
		}
	}
}
