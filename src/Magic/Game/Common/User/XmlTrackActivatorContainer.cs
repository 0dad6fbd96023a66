/*
 * Holds the race calendar and achievement configuration that arrive as comma-separated Base64
 * blocks, along with several small serializable user-config records. XmlTrackActivatorContainer
 * and XmlAchievementConfig serialize only the encoded string, run each block through RsaCipher
 * when asked, and cache the result. UpdateXml and UpdateData replace that string only when a
 * different one decodes successfully, and then save the user config. XmlUserConfig owns one of
 * each and falls back to the current edition's copies when none was stored. XmlTrackActivatorEntry
 * turns the calendar's millisecond timestamps into DateTime values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Root object produced by parsing the decoded calendar text in XmlTrackActivatorContainer.Decode.
/// </summary>
[ProtoContract]
public class XmlTrackActivator
{
	[XmlArray]
	[ProtoMember(1)]
	public XmlTrackActivatorEntry[] Tracks;
}

/// <summary>
/// One calendar slot: which track runs, in which weather and race class, and between which two
/// timestamps.
/// </summary>
[ProtoContract]
public class XmlTrackActivatorEntry
{
	[ProtoMember(1)]
	public bool Enabled;

	/// <summary>
	/// EndTime and StartTime are milliseconds after the Unix epoch; the four date properties below
	/// convert them.
	/// </summary>
	[ProtoMember(2)]
	public long EndTime;

	/// <summary>
	/// Not serialized; it is set in the constructor and is the base of every date property. Its
	/// Kind is Unspecified, which ToLocalTime treats as UTC.
	/// </summary>
	private DateTime mEpoch;

	[ProtoMember(3)]
	public int Id;

	[ProtoMember(4)]
	public bool IsQualifier;

	[ProtoMember(5)]
	public int QualificationThreshold;

	[ProtoMember(6)]
	public int RaceClass;

	[ProtoMember(7)]
	public long StartTime;

	[ProtoMember(8)]
	public int TrackId;

	[ProtoMember(9)]
	public int WeatherId;

	public XmlTrackActivatorEntry()
	{
		// Without this assignment mEpoch would be DateTime.MinValue, and every date would count
		// from year 1 instead of the epoch.
		this.mEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
	}

	public string TrackName
	{
		get
		{
			// Resolves the name through GameArgumentsBase on every read; nothing is cached here.
			return State.GetManager<GameArgumentsBase>().GetTrackNameById(this.TrackId);
		}
	}

	public bool IsEnabled
	{
		get
		{
			// The EnableAllGroupTracks flag overrides the served Enabled value, so every entry
			// reports enabled while the flag is on.
			if (AppDiagnostics.IsFeatureEnabled(FeatureFlag.EnableAllGroupTracks))
			{
				return true;
			}
			return this.Enabled;
		}
	}

	[XmlIgnore]
	public DateTime LocalEndDate
	{
		get
		{
			// Example: EndTime 3600000 gives one hour past the epoch in UTC, which is then shifted
			// to the device's time zone.
			return this.mEpoch.AddMilliseconds(this.EndTime).ToLocalTime();
		}
	}

	[XmlIgnore]
	public DateTime StartDateUtc
	{
		get
		{
			// There is no ToLocalTime here, so the result stays on the UTC clock; compare it only
			// with UTC times.
			return this.mEpoch.AddMilliseconds(this.StartTime);
		}
	}

	[XmlIgnore]
	public DateTime EndDateUtc
	{
		get
		{
			return this.mEpoch.AddMilliseconds(this.EndTime);
		}
	}

	[XmlIgnore]
	public DateTime LocalStartDate
	{
		get
		{
			return this.mEpoch.AddMilliseconds(this.StartTime).ToLocalTime();
		}
	}
}
namespace Magic.Game.Common.User
{
	/// <summary>
	/// Keeps the signed calendar as received in Encoded, its only serialized member, plus a decoded
	/// copy in mXml that is filled when first needed.
	/// </summary>
	[ProtoContract]
	public class XmlTrackActivatorContainer
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public string Encoded;

		/// <summary>
		/// Decoded cache. It is null until GetDecoded or a successful UpdateXml runs, and it
		/// becomes null again when an update fails to decode.
		/// </summary>
		private XmlTrackActivator mXml;

		private LargeNumber mExp;

		private LargeNumber mMod;

		/// <summary>
		/// Builds the two LargeNumber values handed to RsaCipher in Decode; both decoders in this
		/// file use the same pair.
		/// </summary>
		public XmlTrackActivatorContainer()
		{
			this.mExp = new LargeNumber("65537", 10);
			this.mMod = new LargeNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);
		}

		public bool HasXml
		{
			get
			{
				// Reports only whether a decode has already happened; it does not trigger one.
				return this.mXml != null;
			}
		}

		public XmlTrackActivator GetDecoded()
		{
			if (this.mXml != null)
			{
				return this.mXml;
			}
			// Passing null makes Decode fall back to the stored Encoded string.
			return this.mXml = this.Decode(null);
		}

		public bool UpdateXml(string encodedNew)
		{
			// An identical string is ignored, so the same calendar sent again is not decoded,
			// saved or announced again.
			if (this.Encoded != encodedNew)
			{
				AppDiagnostics.Log(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
				// Captured before decoding so the event can report the previous calendar; it is
				// null if nothing had been decoded yet.
				XmlTrackActivator xmlContainerOld = this.mXml;
				// mXml is overwritten before the success check. On failure it becomes null while
				// Encoded keeps the old string, so the next GetDecoded decodes the old calendar
				// again.
				this.mXml = this.Decode(encodedNew);
				if (this.mXml != null)
				{
					// Encoded changes only after a successful decode, and the save follows, so the
					// persisted config carries the new string.
					this.Encoded = encodedNew;
					State.GetManager<UserConfigManager>().SaveConfig();
					// Listeners receive both calendars so they can compare the old and new slots.
					ControlNode.DispatchEvent(new XmlTrackActivatorContainer.RaceCalendarChangedEvent
					{
						OldCalendar = xmlContainerOld,
						NewCalendar = this.mXml
					}, true);
					return true;
				}
			}
			return false;
		}

		private XmlTrackActivator Decode(string encoded = null)
		{
			// With LocalTrackActivation on, a non-empty bundled activetracks.xml is parsed
			// directly and the encoded input is ignored. If that file yields no text, decoding
			// continues with the encoded path below.
			if (AppDiagnostics.IsFeatureEnabled(FeatureFlag.LocalTrackActivation))
			{
				ResourceTextFile assetBytes = new ResourceTextFile("Assets/Resources/activetracks.xml", true);
				string text = assetBytes.Load();
				if (!string.IsNullOrEmpty(text))
				{
					AppDiagnostics.Log(LogCat.TRACK_ACTIVATION, "using local activetracks");
					return (XmlTrackActivator)XmlTools.LoadXmlFromString(text, null, true, null);
				}
				AppDiagnostics.Log(LogCat.TRACK_ACTIVATION, "could not read local activetracks");
			}
			else
			{
				AppDiagnostics.Log(LogCat.TRACK_ACTIVATION, "using encoded activetracks from server/profile");
			}
			// A null or empty argument means the stored Encoded value is decoded, which is how
			// GetDecoded calls this method.
			if (string.IsNullOrEmpty(encoded))
			{
				encoded = this.Encoded;
			}
			RsaCipher rsa = new RsaCipher(this.mExp, this.mMod, false);
			string xml = string.Empty;
			// The input is one or more Base64 blocks joined by commas. Each block is checked on
			// its own, and the payloads are concatenated in order before parsing, so block order
			// matters.
			string[] array = encoded.Split(new char[]
			{
				','
			});
			foreach (string item in array)
			{
				byte[] data = null;
				try
				{
					// Any Base64 error aborts the whole decode with null rather than skipping the
					// block.
					data = Convert.FromBase64String(item);
				}
				catch (Exception)
				{
					AppDiagnostics.LogError("decode error 1", null);
					return null;
				}
				// Each block must be exactly KeySize() bytes long; a shorter or longer block fails
				// the whole decode.
				if (data == null || data.Length != rsa.KeySize())
				{
					AppDiagnostics.LogError("decode error 2", null);
					return null;
				}
				// The output buffer is one byte longer than MaxDataLength(), and the loop below
				// never copies that last byte.
				byte[] array3 = new byte[rsa.MaxDataLength() + 1];
				rsa.Dump(data, 0, array3, 0);
				byte[] array4 = null;
				int num = 0;
				// The payload is whatever follows the first zero byte. Example: with an 11-byte
				// buffer and a zero at index 2, a 7-byte array is allocated at j = 3, and indices
				// 3 to 9 are copied into it.
				for (int j = 0; j < array3.Length - 1; j++)
				{
					if (j > 0 && array3[j - 1] == 0)
					{
						array4 = new byte[array3.Length - 1 - j];
					}
					if (array4 != null)
					{
						if (num >= array4.Length || j >= array3.Length)
						{
							AppDiagnostics.LogError("decode error 3", null);
							return null;
						}
						array4[num++] = array3[j];
					}
				}
				// Each block's payload is decoded as UTF-8 on its own, so a multi-byte character
				// must not be split across a block boundary.
				string @string = Encoding.UTF8.GetString(array4);
				xml += @string;
			}
			// The joined text is parsed as XML into an XmlTrackActivator only after every block
			// has passed.
			return (XmlTrackActivator)XmlTools.LoadXmlFromString(xml, null, true, null);
		}

		/// <summary>
		/// Event payload sent by UpdateXml; OldCalendar may be null on the first successful update.
		/// </summary>
		public class RaceCalendarChangedEvent
		{
			public XmlTrackActivator OldCalendar;

			public XmlTrackActivator NewCalendar;
		}
	}

	/// <summary>
	/// Entry of XmlUserConfig.SoundVolumes: a string Id paired with a float Value.
	/// </summary>
	[ProtoContract]
	[XmlType("SgPair")]
	public class SoundGroupPair
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public string Id;

		[ProtoMember(2)]
		[XmlAttribute]
		public float Value;
	}

	/// <summary>
	/// Record for one Level, holding a State string and the hints already seen. The protobuf tags
	/// are not in declaration order, so keep the existing numbers when editing.
	/// </summary>
	[XmlType("UiHints")]
	[ProtoContract]
	public class UiHintPair
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public int Level;

		[XmlAttribute]
		[ProtoMember(3)]
		public string State;

		[ProtoMember(2)]
		public List<string> SeenHints;

		/// <summary>
		/// SeenHints starts empty so callers can add to it without a null check.
		/// </summary>
		public UiHintPair()
		{
			this.SeenHints = new List<string>();
		}
	}

	[ProtoContract]
	[XmlType("TrackingEntry")]
	public class TrackingEntry
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string Id;

		[XmlAttribute]
		[ProtoMember(2)]
		public int Value;
	}

	/// <summary>
	/// Stores the ticker, title and message as one Base64 string of UTF-8 text joined by ';', in
	/// that order. Only Translations is serialized; the three private fields are a cache.
	/// </summary>
	[ProtoContract]
	[XmlType("ScheduledNotification")]
	public class ScheduledNotification
	{
		public ScheduledNotification()
		{
		}

		public ScheduledNotification(string id, int requestCode, string ticker, string title, string msg)
		{
			this.Id = id;
			this.RequestCode = requestCode;
			this.SetTranslations(ticker, title, msg);
		}

		[XmlAttribute]
		[ProtoMember(1)]
		public string Id;

		[ProtoMember(2)]
		[XmlAttribute]
		public int RequestCode;

		[ProtoMember(3)]
		[XmlAttribute]
		public string Translations;

		/// <summary>
		/// Returns the cached parts once they are set; otherwise decodes Translations and fills the
		/// cache. Example: the text "T;Hi;Go" yields [T, Hi, Go].
		/// </summary>
		public List<string> GetTranslations()
		{
			if (this.mInitialized)
			{
				return new List<string>
				{
					this.mTicker,
					this.mTitle,
					this.mMessage
				};
			}
			string @string = Encoding.UTF8.GetString(Convert.FromBase64String(this.Translations));
			string[] array = @string.Split(new char[]
			{
				';'
			});
			this.mTicker = array[0];
			this.mTitle = array[1];
			this.mMessage = array[2];
			this.mInitialized = true;
			return array.ToList<string>();
		}

		public void SetTranslations(string ticker, string title, string msg)
		{
			this.mTicker = ticker;
			this.mTitle = title;
			this.mMessage = msg;
			this.mInitialized = true;
			// Example: ticker "T", title "Hi" and msg "Go" give "T;Hi;Go", whose UTF-8 bytes are
			// Base64-encoded into Translations.
			string s = this.mTicker + ";" + this.mTitle + ";" + this.mMessage;
			this.Translations = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		}

		/// <summary>
		/// Set by SetTranslations or by the first GetTranslations. It is not serialized, so a
		/// freshly deserialized object starts false and decodes on first use.
		/// </summary>
		private bool mInitialized;

		private string mTicker;

		private string mTitle;

		private string mMessage;
	}

	/// <summary>
	/// Protobuf tags run from 1 to 19 but are assigned out of declaration order. They define the
	/// stored format, so existing numbers must not be changed or reused.
	/// </summary>
	[XmlType("UserConfig")]
	[ProtoContract]
	public class XmlUserConfig : XmlSection
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public bool Fullscreen;

		[XmlAttribute]
		[ProtoMember(3)]
		public string Language;

		[XmlAttribute]
		[ProtoMember(16)]
		public bool PushMessageTokenValid;

		[ProtoMember(5)]
		[XmlAttribute]
		public int RaceType;

		[XmlAttribute]
		[ProtoMember(6)]
		public int ResX;

		[ProtoMember(7)]
		[XmlAttribute]
		public int ResY;

		[ProtoMember(8)]
		public XmlTrackActivatorContainer ServerTrackActivation;

		[ProtoMember(19)]
		public XmlAchievementConfig ServerAchConfig;

		[XmlAttribute]
		[ProtoMember(14)]
		public bool InstallationDeviceRegistered;

		[ProtoMember(9)]
		[XmlAttribute]
		public bool ShowSocialLogin;

		[XmlAttribute]
		[ProtoMember(10)]
		public int TournamentId;

		[XmlAttribute]
		[ProtoMember(11)]
		public string TrackName;

		[ProtoMember(13)]
		[XmlAttribute]
		public int Weather;

		[XmlAttribute]
		[ProtoMember(2)]
		public GameMode GameMode;

		[ProtoMember(4)]
		public List<string> ProfileStats;

		[XmlAttribute]
		[ProtoMember(17)]
		public string PushMessageToken;

		[ProtoMember(15)]
		[XmlAttribute]
		public bool PushMessagesEnabled;

		/// <summary>
		/// Has no ProtoMember, so the volumes are left out of the protobuf form.
		/// </summary>
		public List<SoundGroupPair> SoundVolumes;

		[ProtoMember(18)]
		public List<TrackingEntry> Tracking;

		[ProtoMember(12)]
		public List<UiHintPair> UiHints;

		/// <summary>
		/// Also has no ProtoMember. It is exposed read-only through ScheduledNotifications, so
		/// callers change the list's contents rather than replace it.
		/// </summary>
		private List<ScheduledNotification> mScheduledNotifications;

		/// <summary>
		/// The lists start empty and PushMessagesEnabled starts true, so a new config has no null
		/// collections.
		/// </summary>
		public XmlUserConfig()
		{
			this.GameMode = GameMode.DEFAULT;
			this.ProfileStats = new List<string>();
			this.PushMessageToken = string.Empty;
			this.PushMessagesEnabled = true;
			this.mScheduledNotifications = new List<ScheduledNotification>();
			this.SoundVolumes = new List<SoundGroupPair>();
			this.Tracking = new List<TrackingEntry>();
			this.UiHints = new List<UiHintPair>();
		}

		public List<ScheduledNotification> ScheduledNotifications
		{
			get
			{
				return this.mScheduledNotifications;
			}
		}

		public XmlTrackActivatorContainer TrackActivation
		{
			get
			{
				// Falls back to the current edition's container when none is stored and keeps it
				// in ServerTrackActivation, a serialized member, from then on.
				if (this.ServerTrackActivation == null)
				{
					this.ServerTrackActivation = State.GetManager<GameArgumentsBase>().Edition.TrackActivation;
				}
				return this.ServerTrackActivation;
			}
		}

		public XmlAchievementConfig AchievementConfig
		{
			get
			{
				if (this.ServerAchConfig == null)
				{
					// Same fallback as TrackActivation, using the edition's achievement config.
					this.ServerAchConfig = State.GetManager<GameArgumentsBase>().Edition.AchievementConfig;
				}
				return this.ServerAchConfig;
			}
		}

		/// <summary>
		/// Returns true only the first time a key is seen, adding an entry with Value 1. Later
		/// calls with that key return false and change nothing.
		/// </summary>
		public bool TrackEventOnce(string eventKey)
		{
			TrackingEntry trackingEntry = this.Tracking.Find((TrackingEntry p) => p.Id.Equals(eventKey));
			if (trackingEntry != null)
			{
				return false;
			}
			trackingEntry = new TrackingEntry();
			trackingEntry.Id = eventKey;
			trackingEntry.Value = 1;
			this.Tracking.Add(trackingEntry);
			return true;
		}

		public bool HasTrackedEvent(string eventKey)
		{
			// The comparison is exact and case-sensitive, using string.Equals.
			return this.Tracking.Find((TrackingEntry p) => p.Id.Equals(eventKey)) != null;
		}
	}

	/// <summary>
	/// Uses the same signed block format and caching as XmlTrackActivatorContainer, but keeps the
	/// decoded result as raw text instead of parsing it.
	/// </summary>
	[ProtoContract]
	public class XmlAchievementConfig
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public string Encoded;

		private string mConfig;

		private LargeNumber mExp;

		private LargeNumber mMod;

		public XmlAchievementConfig()
		{
			this.mExp = new LargeNumber("65537", 10);
			this.mMod = new LargeNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);
		}

		public bool HasData
		{
			get
			{
				// Reflects only the cache, so it stays false until GetDecoded or UpdateData has
				// produced non-empty text.
				return !string.IsNullOrEmpty(this.mConfig);
			}
		}

		public string GetDecoded()
		{
			if (this.mConfig != null)
			{
				return this.mConfig;
			}
			return this.mConfig = this.Decode(null);
		}

		public bool UpdateData(string encodedNew)
		{
			if (this.Encoded != encodedNew)
			{
				AppDiagnostics.Log(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
				// As in UpdateXml, a failed decode leaves mConfig null and Encoded unchanged. No
				// change event is raised here.
				this.mConfig = this.Decode(encodedNew);
				if (this.mConfig != null)
				{
					this.Encoded = encodedNew;
					State.GetManager<UserConfigManager>().SaveConfig();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike the calendar decoder there is no local-file path; the concatenated payload text
		/// is returned as-is.
		/// </summary>
		private string Decode(string encoded = null)
		{
			if (string.IsNullOrEmpty(encoded))
			{
				encoded = this.Encoded;
			}
			RsaCipher rsa = new RsaCipher(this.mExp, this.mMod, false);
			string text = string.Empty;
			string[] array = encoded.Split(new char[]
			{
				','
			});
			foreach (string item in array)
			{
				byte[] data = null;
				try
				{
					data = Convert.FromBase64String(item);
				}
				catch (Exception)
				{
					AppDiagnostics.LogError("decode error 1", null);
					return null;
				}
				if (data == null || data.Length != rsa.KeySize())
				{
					AppDiagnostics.LogError("decode error 2", null);
					return null;
				}
				byte[] array3 = new byte[rsa.MaxDataLength() + 1];
				rsa.Dump(data, 0, array3, 0);
				byte[] array4 = null;
				int num = 0;
				for (int j = 0; j < array3.Length - 1; j++)
				{
					if (j > 0 && array3[j - 1] == 0)
					{
						array4 = new byte[array3.Length - 1 - j];
					}
					if (array4 != null)
					{
						if (num >= array4.Length || j >= array3.Length)
						{
							AppDiagnostics.LogError("decode error 3", null);
							return null;
						}
						array4[num++] = array3[j];
					}
				}
				string @string = Encoding.UTF8.GetString(array4);
				text += @string;
			}
			return text;
		}
	}
}
