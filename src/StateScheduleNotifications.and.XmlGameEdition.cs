using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using Magic.Game.Common.User;

/// <summary>
/// XmlSection for free avatar items like shirts.
/// </summary>
[XmlType("FreeAvatarItems")]
[ProtoContract]
public class XmlGameFreeAvatarItems
{
	[XmlAttribute]
	[ProtoMember(1, IsRequired = true)]
	public int DefaultDressId = -1;
	[XmlAttribute]
	[ProtoMember(2)]
	public string DefaultShirtTextureId;
	[XmlArray]
	[ProtoMember(3)]
	public XmlGameShirt[] Shirts;
	
	/// <summary>
	/// How many dresses are used in the character customization and are available in the game. 
	/// This variable therefore limits the number of dresses that can be specified for shirts.
	/// Note: provide positive integer values greater than 0 if there is only one dress for a game.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(4)]
	public int DressCount = 1;
	
	/// <summary>
	/// How many helmets are used in the character customization. 
	/// Providing Value 1 will skip the selection of the helmet.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(5)]
	public int HelmetCount = 1;
	
	/// <summary>
	/// How many boots are used in the character customization. 
	/// Providing Value 1 will skip the selection of the boots.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(6)]
	public int BootsCount = 1;
	
	/// <summary>
	/// How many gloves are used in the character customization. 
	/// Providing Value 1 will skip the selection of the gloves.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(7)]
	public int GlovesCount = 1;
	
	/// <summary>
	/// Skis that the avatar has him standing or holding. Must be configured in XmlGameAvatarAssetBundles section.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(8)]
	public int SkisCount = 1;
	
	/// <summary>
	/// Bindings on the skis that the avatar has him standing or holding. Must be configured in XmlGameAvatarAssetBundles section.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(9)]
	public int BindingsCount = 1;
	
	/// <summary>
	/// How many genders are used in the character customization and can be selected in the game. Default is 1. 
	/// Providing the value 1 will skip the selection of the gender.
	/// If this value is bigger than the configured amount of genders no gender will be shown.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(10)]
	public int GenderCount = 1;
	
	[XmlAttribute]
	[ProtoMember(11)]
	public int SkinToneCount = 1;
	
	[XmlAttribute]
	[ProtoMember(12)]
	public int SkiSticksBindingsCount = 1;

	[XmlAttribute]
	[ProtoMember(13)]
	public int GogglesCount = 1;
}


/// <summary>
/// Shirt definition for free avatar items
/// </summary>
[XmlType("Shirt")]
[ProtoContract]
public class XmlGameShirt
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int DressId;
	[XmlAttribute]
	[ProtoMember(2)]
	public string TextureId;
}


/// <summary>
/// XmlSection for XmlTrackSetting, Tracks in game.
/// </summary>
[XmlDynamicType]
[XmlType("GameTrackSetting")]
[ProtoContract]
public class XmlGameTrackSetting : XmlTrackSetting
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string GameType;

	[XmlAttribute]
	[ProtoMember(2)]
	public TrackType Type;

	[XmlIgnore]
	private List<StateGameMenuModeSelection.GameType> m_GameTypes;

	[XmlIgnore]
	public List<StateGameMenuModeSelection.GameType> GameTypes
	{
		get
		{
			// The parsed list is built only once; later changes to GameType are not picked up.
			if (m_GameTypes == null)
			{
				m_GameTypes = new List<StateGameMenuModeSelection.GameType>();

				// GameType must be a non-null, comma-separated list of enum names; empty entries
				// are skipped, and an unknown name makes Enum.Parse throw.
				var types = GameType.Split(',');

				if (types != null && types.Length > 0)
				{
					foreach (var type in types)
					{
						if (!string.IsNullOrEmpty(type))
						{
							var actType = (StateGameMenuModeSelection.GameType)Enum.Parse(typeof(StateGameMenuModeSelection.GameType), type);

							m_GameTypes.Add(actType);
						}
					}
				}
			}

			return m_GameTypes;
		}
	}
}

/// <summary>
/// Defines the Game Modes in each game.
/// </summary>
[XmlType("GameModeSettings")]
[ProtoContract]
public class XmlGameModeSettings
{
	[XmlAttribute]
	[ProtoMember(1)]
	public bool ParallelMode = false;
	
	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("GameMode")]
	public List<GameMode> GameModes = new List<GameMode>();
}

/// <summary>
/// Settings that are specific for each game
/// </summary>
[XmlDynamicType]
[XmlType("GameEdition")]
[ProtoContract]
public class XmlGameEdition : XmlAppEdition
{
	[ProtoMember(1)]
	public XmlGameFreeAvatarItems FreeAvatarItems;
	
	[ProtoMember(2)]
	public bool DressCustomization;
	
	[ProtoMember(3)]
	public bool InAppBilling;

	[ProtoMember(4)]
	public bool NewsFeed;

	[ProtoMember(5)]
	public XmlGameModeSettings GameModeSettings;

	[ProtoMember(6)]
	[XmlArray]
	[XmlArrayItem("GameType")]
	public List<StateGameMenuModeSelection.GameType> GameTypes = new List<StateGameMenuModeSelection.GameType>();

	/// <summary>
	/// Gets the game modes this game edition contains.
	/// </summary>
	/// <returns>The game modes.</returns>
	public List<GameMode> GetGameModes()
	{
		// GameModeSettings must be set; this and the two methods below dereference it without a
		// null check.
		return GameModeSettings.GameModes;
	}

	/// <summary>
	/// Gets the pt modes this game edition contains.
	/// </summary>
	/// <returns>The pt modes.</returns>
	public List<StateGamePt.PtMode> GetPtModes()
	{
		var ptModes = new List<StateGamePt.PtMode>();

		foreach (var mode in GameModeSettings.GameModes)
		{
			ptModes.Add(StateGamePt.ConvertGameModePtMode(mode, false));
		}

		// PARALLEL is appended after the converted modes, so it is always the last entry.
		if (SupportsParallelMode())
		{
			ptModes.Add(StateGamePt.PtMode.PARALLEL);
		}

		return ptModes;
	}

	/// <summary>
	/// Returns if the game edition supports the parallel mode.
	/// </summary>
	/// <returns><c>true</c>, if UI supports parallel mode, <c>false</c> otherwise.</returns>
	public bool SupportsParallelMode()
	{
		return GameModeSettings.ParallelMode;
	}

	public List<XmlAppTrack> GetTracksByGameType(StateGameMenuModeSelection.GameType type)
	{
		var tracks = GetTracks();
		// Every track setting must be an XmlGameTrackSetting, or the cast throws.
		var result = tracks.Where(t => ((XmlGameTrackSetting)t.Setting).GameTypes.Any(k => k == type)).ToList();
				
		Utility.Log(LogCat.MENU, "get tracks by game type: " + type + " returning " + result.Count + " tracks");

		return result;
	}

	public bool IsParallelTrack(string trackName)
	{
		var tracks = GetTracks();
		// The name match is case-sensitive, unlike the notification code's track lookup.
		var currentTrack = tracks.Find(k => k.Name.Equals(trackName));

		if (currentTrack != null)
		{
			return ((XmlGameTrackSetting)currentTrack.Setting).Type == TrackType.PARALLEL;
		}
		else
		{
			return false;
		}
	}
}

/// <summary>
/// Class defining mini modes in game. Ensures consistence of setting retrieval
/// </summary>
[XmlType("GameMiniModes")]
[ProtoContract(Name = "j")]
public class XmlGameMiniModes : XmlSection
{
	[ProtoMember(1)]
	public List<ArcadeInfo> Arcade;
	
	[ProtoMember(2)]
	public List<TimeAttackInfo> TimeAttack;
	
	[ProtoMember(3)]
	public float TimeAttackPenaltyFactor;

	/// <summary>
	/// Container for ArcadeItems
	/// </summary>
	[ProtoContract]
	public class ArcadeInfo
	{
		[ProtoMember(1)]
		public List<ArcadeItem> ArcadeItems = new List<ArcadeItem>();

		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;
	}

	/// <summary>
	/// Container for TimeAttackItems
	/// </summary>
	[ProtoContract]
	public class TimeAttackInfo
	{
		[ProtoMember(1)]
		public List<TimeAttackItem> TimeAttackItems = new List<TimeAttackItem>();

		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;
	}

	/// <summary>
	/// Arcade item with specifing the obstacle
	/// </summary>
	[ProtoContract]
	public class ArcadeItem
	{
		/// <summary>
		/// Value affecting the distance to the next item.
		/// </summary>
		[XmlAttribute]
		[ProtoMember(1)]
		public float Dist;

		/// <summary>
		/// In which mystery incubator should the obstacle start.
		/// Only relevant for Type Mystery.
		/// </summary>
		[XmlAttribute]
		[ProtoMember(2)]
		public int MysteryType;

		/// <summary>
		/// Defines the offset position
		/// </summary>
		[XmlAttribute]
		[ProtoMember(3)]
		public float Offset;

		/// <summary>
		/// Obstacles oscillate number of times. If MysteryType greater then 0, it defines
		/// the number of mysteries in the incubator
		/// </summary>
		[XmlAttribute]
		[ProtoMember(4)]
		public float Oscillate;

		/// <summary>
		/// Obstacle Type
		/// </summary>
		/// <remarks>Defines should be in Magic.Game.BaseClasses</remarks>
		[XmlAttribute]
		[ProtoMember(5)]
		public int Type;
	}
		
	/// <summary>
	/// Additional time for the runners
	/// </summary>
	[ProtoContract]
	public class TimeAttackItem
	{
		/// <summary>
		/// Additional time
		/// </summary>
		[ProtoMember(1)]
		[XmlAttribute]
		public float BonusTime;
	}
}
