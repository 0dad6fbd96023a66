using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// OfflineProfile for the specific game 
/// </summary>
[ProtoContract]
public class XmlGameOfflineProfile
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int Id;

	[ProtoMember(2)]
	public DuelReplay Replay;

	[ProtoMember(3)]
	[XmlAttribute]
	public string Nickname;

	[ProtoMember(4)]
	[XmlAttribute]
	public int Level;

	[ProtoMember(5)]
	[XmlAttribute]
	public int worldRanking;

	[ProtoMember(6)]
	[XmlAttribute]
	public int GameMode;

	/// <summary>
	/// Decides the duel winner from the distance stats, using the mode's comparison to choose
	/// whether lower or higher wins.
	/// </summary>
	public bool Player1Won()
	{
		if (Replay != null
		    && Replay.Player1 != null
		    && Replay.Player2 != null)
		{
			int distanceStat1 = Replay.Player1.Distance.Value;
			int distanceStat2 = Replay.Player2.Distance.Value;

            Magic.Game.Common.User.GameMode currentGameMode = (Magic.Game.Common.User.GameMode)GameMode;

			var cmpResult = CmpMethod.FromGameMode(currentGameMode, string.Empty, null);
			var cpmResultVal = cmpResult.GetResult();

			// A player with a positive value against an opponent at 0 wins in both branches,
			// before the values themselves are compared.
			if (cpmResultVal == CmpMethod.Result.no)
			{
				//invert logic for time attack, so people with a timeout or a lower distance win (as the values are negative)
				return (distanceStat1 > 0 && distanceStat2 == 0) || distanceStat1 < distanceStat2;
			}
			else
			{
				return (distanceStat1 > 0 && distanceStat2 == 0) || distanceStat1 > distanceStat2;
			}
		}
		
		// Reached only when the replay or one of its players is missing; the result is then false.
		Utility.LogError(LogCat.GAMEPLAY, "XmlGameOfflineProfile: DuelReplay.HasPlayer1Won data is null", null);

		return false;
	}
}
