/*
 * Collection of server-synced progress dictionaries, each an XmlDictServerSync with its own id.
 * ToServerString writes each entry as "id=<id>&value=<merged>" and joins them with ';'.
 * FromServerString reads that format back, creating missing entries and applying server values
 * with merge policies from the current profile. Rename and send-success notifications are passed
 * on to every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Progress")]
	[ProtoContract]
    public class XmlProgress
    {
		[XmlArray]
		[ProtoMember(1)]
		public List<XmlDictServerSync> Entries = new List<XmlDictServerSync>();
		/// <summary>
		/// Does not check for an existing id; call Get first to avoid two entries with one id.
		/// </summary>
		public XmlDictServerSync Add(string id, string nickname, Dictionary<string, XmlDictServerSync.MergePolicy> policies)
		{
			XmlDictServerSync xmlDictServerSync = new XmlDictServerSync(id, nickname, policies);
			this.Entries.Add(xmlDictServerSync);
			return xmlDictServerSync;
		}

		public void OnRenamed(string nick)
		{
            foreach (XmlDictServerSync dict in Entries)
            {
                dict.OnRenamed(nick);
            }
		}

		public XmlDictServerSync Add(XmlDictServerSync other)
		{
			this.Entries.Add(other);
			return other;
		}

		public bool HasLocalChanges()
		{
			return this.Entries.Any((XmlDictServerSync k) => k.HasLocalChanges);
		}

		/// <summary>
		/// Relies on the exact "id=" and "value=" prefixes: for "id=ach" the id starts after '='
		/// and has length 6 - 3 = 3, giving "ach". The first segment without exactly one '&amp;'
		/// logs and stops parsing, but entries already applied stay. An empty input string stops
		/// this way too. Segments with an empty value are skipped.
		/// </summary>
		public void FromServerString(string serverValue, string nickname)
		{
			string[] array = serverValue.Split(new char[]
			{
				';'
			});
			for (int i = 0; i < array.Length; i++)
			{
				string[] array2 = array[i].Split(new char[]
				{
					'&'
				});
				if (array2.Length != 2)
				{
					LogHandler.Log("XmlProgress:FromServerString error reading server value");
					return;
				}
				string text = array2[0].Substring(array2[0].IndexOf('=') + 1, array2[0].Length - 3);
				string text2 = array2[1].Substring(array2[1].IndexOf('=') + 1, array2[1].Length - 6);
				if (!string.IsNullOrEmpty(text2))
				{
					XmlDictionary<int> xmlDictionary = XmlDictionary<int>.Deserialize(text2, nickname);
					XmlDictServerSync xmlDictServerSync = Get(text);
					if (xmlDictServerSync == null)
					{
						xmlDictServerSync = Add(text, nickname, null);
					}
					// Policies come from the profile that ProfileManager currently holds, not from
					// whichever profile owns this instance.
					xmlDictServerSync.SetPolicies(State.AppManager<ProfileManager>().CurrentProfile.GetPolicies(text));
					xmlDictServerSync.SetFromServer(xmlDictionary);
				}
			}
		}

		public XmlDictServerSync Get(string id)
		{
			// The id match ignores case, so "ACH" finds an entry stored as "ach".
			XmlDictServerSync xmlDictServerSync = this.Entries.Find((XmlDictServerSync k) => k.Id.Equals(id, StringComparison.CurrentCultureIgnoreCase));
			if (xmlDictServerSync == null)
			{
				return null;
			}
			return xmlDictServerSync;
		}
		
		public void OnSendSuccess()
		{
            foreach (XmlDictServerSync dict in Entries)
            {
                dict.OnSendSuccess();
            }
		}
		
		public string ToServerString()
		{
			StringBuilder stringBuilder = new StringBuilder();
            foreach (XmlDictServerSync dict in Entries)
            {
                if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(";");
				}
				stringBuilder.Append("id=" + dict.Id + "&");
				stringBuilder.Append("value=" + dict.GetMerged());
			}
			return stringBuilder.ToString();
		}
	}
}
