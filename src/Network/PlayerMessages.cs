using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Magic.Game.Common.Profile;

/// <summary>A message of the current player, who is named in the field "player".</summary>
public abstract class PlayerMessage : MessageWrapper
{
    protected PlayerMessage(State owner) : base(owner)
    {
        Field("player", State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
    }

    /// <summary>The entries of a list value: comma-separated, each of ':'-separated URL-escaped parts.</summary>
    protected static IEnumerable<string[]> Entries(string value)
    {
        return (value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(entry => entry.Split(':').Select(Uri.UnescapeDataString).ToArray());
    }

    protected static int Number(List<KeyValuePair<string, string>> reply, string key, int fallback)
    {
        string value = Value(reply, key);
        return value == null ? fallback : int.Parse(value, CultureInfo.InvariantCulture);
    }
}

/// <summary>Asks how many new duel challenges wait for the player.</summary>
public class GetChallengesCount : PlayerMessage
{
    public int Count;

    public GetChallengesCount(State owner) : base(owner)
    {
    }

    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        Count = Number(reply, "count", 0);
    }
}

/// <summary>Asks for one of the player's lists of players, with each one's membership.</summary>
public class Group : PlayerMessage
{
    public enum GroupType
    {
        GROUP,
        /// <summary>The favourites.</summary>
        PRIVATE,
        FB,
    }

    public enum UserMembership
    {
        UNDEFINED,
        NOT_ASSOCIATED,
        INVITED,
        ASSOCIATED,
        BLOCKED,
    }

    public class GroupUser
    {
        public int Id;

        public string Nickname;

        public string SocialNetworkId;

        public UserMembership UserMembershipStatus;
    }

    public readonly GroupType Type;

    public List<GroupUser> GroupUsers = new List<GroupUser>();

    /// <summary>The most members the list may hold; -1 when the server gave no limit.</summary>
    public int MaxMembers = -1;

    public Group(State owner, GroupType type) : base(owner)
    {
        Type = type;
        Field("type", type);
    }

    /// <summary>"users": id:nickname:membership entries; "maxmembers", if the list has a limit.</summary>
    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        MaxMembers = Number(reply, "maxmembers", -1);
        GroupUsers = Entries(Value(reply, "users")).Select(user => new GroupUser
        {
            Id = int.Parse(user[0], CultureInfo.InvariantCulture),
            Nickname = user[1],
            UserMembershipStatus = Enum.TryParse(user[2], out UserMembership membership) ? membership : UserMembership.UNDEFINED,
        }).ToList();
    }
}

/// <summary>Asks how many members the group of a player may hold.</summary>
public class GetListCapacity : PlayerMessage
{
    public int Capacity;

    public GetListCapacity(State owner, string nickname) : base(owner)
    {
        Field("nickname", nickname);
    }

    protected override void Parse(List<KeyValuePair<string, string>> reply)
    {
        Capacity = Number(reply, "capacity", 0);
    }
}

/// <summary>Changes the membership of a player in the player's group, whose capacity is listLength.</summary>
public class SetListEntryMemberships : PlayerMessage
{
    public SetListEntryMemberships(State owner, XmlProfileList.ListEntryMembership membership, int listLength, string nickname) : base(owner)
    {
        Field("nickname", nickname);
        Field("membership", membership);
        Field("length", listLength);
    }
}

/// <summary>Adds a player to the player's favourites (authorized), or takes them off.</summary>
public class AddToList : PlayerMessage
{
    public AddToList(State owner, string nickname, bool authorized) : base(owner)
    {
        Field("nickname", nickname);
        Field("authorized", authorized);
    }
}
