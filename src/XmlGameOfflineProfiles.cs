using System.Xml.Serialization;
using Magic.Game.Common.Profile;
using ProtoBuf;

/// <summary>The offline profiles of this game, with the duels waiting to be played.</summary>
[XmlDynamicType]
[XmlType("GameOfflineProfiles")]
[ProtoContract]
public class XmlGameOfflineProfiles : XmlOfflineProfiles
{
    [ProtoMember(1)]
    public PendingDuels PendingDuels = new PendingDuels();
}
