namespace Magic.Game.Common.Profile
{
    /// <summary>A player's list of other players (a group or the favourites).</summary>
    public class XmlProfileList
    {
        /// <summary>The change of a list entry that is sent to the server.</summary>
        public enum ListEntryMembership
        {
            MEMBERSHIP_UNDEFINED,
            /// <summary>The player is added and may be challenged.</summary>
            MEMBERSHIP_CAN_CHALLENGE,
            MEMBERSHIP_REMOVED,
            MEMBERSHIP_UNBLOCKED,
        }
    }
}
