/*
 * Set of track ids stored as one encoded string. The list is decoded from Encoded on first use and
 * then edited in memory. AddTrack and RemoveTrack clear OnlineSaved only on a real change. Encoded
 * changes only when Save re-encodes the current list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[ObfuscatorSkipXmlType]
	[XmlType("TrackList")]
	[ProtoContract]
    public class XmlTrackList
    {
        [XmlAttribute]
		[ProtoMember(1)]
		public string Encoded;

		[ProtoMember(2)]
		[XmlAttribute]
		public bool OnlineSaved;

		/// <summary>
		/// Null until first decoded, so every accessor calls doLazyLoading before touching it.
		/// </summary>
		[XmlIgnore]
		private List<int> trackIds;

		/// <summary>
		/// Returns false without touching OnlineSaved when the id is already present, so the list
		/// never holds duplicates.
		/// </summary>
		public bool AddTrack(int id)
		{
			this.doLazyLoading();

			if (!this.trackIds.Contains(id))
			{
				this.trackIds.Add(id);
				this.OnlineSaved = false;
				return true;
			}
			return false;
		}

		protected virtual void doLazyLoading()
		{
			if (this.trackIds != null)
			{
				return;
			}
			this.trackIds = this.loadTrackIds();
		}

		/// <summary>
		/// Decodes Encoded and turns each comma-separated part into an int with To; an empty
		/// Encoded gives an empty list.
		/// </summary>
		protected virtual List<int> loadTrackIds()
		{
			List<int> list = new List<int>();
			if (!string.IsNullOrEmpty(Encoded))
			{
				string value = EncryptionHelpers.Decode(Encoded);
				string[] array = value.Split(new char[]
				{
					','
				});
				string[] array2 = array;
				int i = 0;
				while (i < array2.Length)
				{
					string text = array2[i];
					list.Add(text.To(-1, 10));
					i++;
				}
			}
			return list;
		}

		public bool HasTrack(int id)
		{
			this.doLazyLoading();
			return this.trackIds.Contains(id);
		}

		public bool RemoveTrack(int id)
		{
			this.doLazyLoading();
			if (this.trackIds.Contains(id))
			{
				this.trackIds.Remove(id);
				this.OnlineSaved = false;
				return true;
			}
			return false;
		}

		public void Save()
		{
			this.Encoded = this.ToString();
		}

		/// <summary>
		/// Returns the encoded form of the comma-joined ids, not readable text; Save stores exactly
		/// this string.
		/// </summary>
		public override string ToString()
		{
			this.doLazyLoading();
			StringBuilder stringBuilder = new StringBuilder();
			foreach (int id in this.trackIds)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append(id);
			}
			return EncryptionHelpers.Encode(stringBuilder.ToString());
		}
    }
}
