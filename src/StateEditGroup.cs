/*
 * Lets the player edit one of their profile lists, picked by GroupType: a group, the private
 * friends list, or Facebook friends. The member list is fetched through StateNetworkTransfer. On
 * mobile Facebook profiles, StateRaceFbRanking runs first and then the Facebook friend list is
 * fetched too. Users are split between two dictionaries: IdToUser holds candidates in the friends
 * canvas and PossibleUsers holds members in the members canvas. Every move between them is
 * recorded in UserToMembershipMap, and moving a user back cancels the recorded change. The Next
 * button sends one request per pending change and then re-queries the group. The state mutes once
 * a save request reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;


public class StateEditGroup : State
{
    /// <summary>
    /// Decides the header text and icon, which request is sent on save (AddToList for PRIVATE,
    /// SetListEntryMemberships otherwise) and whether list capacity may be queried.
    /// </summary>
    public Group.GroupType GroupType;
    public Button ButtonBack;
    public Button ButtonCancel;
    public Button ButtonNext;
    public Button ButtonSearch;
    public Canvas CanvasFriends;
    public Canvas CanvasMembers;
    public Image ImageGroupIcon;
    public Label LabelAdd;
    /// <summary>
    /// Forwarded with CurrentTrackId to StateRaceFbRanking before the Facebook path runs; Destruct
    /// resets it to DEFAULT.
    /// </summary>
    public Magic.Game.Common.User.GameMode CurrentGameMode;
    /// <summary>
    /// Destruct resets this to -1.
    /// </summary>
    public int CurrentTrackId;
    public Label LabelGroupTitle;
    public Label LabelMembers;
    public TextInput TextInputSearch;
    
    /// <summary>
    /// Holds the controls of one cloned row, looked up by id inside that row so every row gets its
    /// own buttons and labels.
    /// </summary>
    private class UserListItem
    {
        public Button ButtonAdd;
        public Button ButtonRemove;
        public Image ImageIcon;
        public Label LabelMember;

        public UserListItem(Control control)
        {
            ImageIcon = control.GetControlById<Image>("ImageIcon");
            ButtonRemove = control.GetControlById<Button>("ButtonRemove");
            ButtonAdd = control.GetControlById<Button>("ButtonAdd");
            LabelMember = control.GetControlById<Label>("LabelMember");
        }
    }

    /// <summary>
    /// List widgets built over the two canvases in Init, updated each frame while visible and
    /// destructed by the parameterless UpdateList.
    /// </summary>
    private UiListItem FriendsList;
    private UiListItem MembersList;

    /// <summary>
    /// Pending changes keyed by user. A present entry means the user has been moved once since
    /// loading; moving the same user back removes the entry instead of adding an opposite one.
    /// </summary>
    private Dictionary<Group.GroupUser, XmlProfileList.ListEntryMembership> UserToMembershipMap = new Dictionary<Group.GroupUser, XmlProfileList.ListEntryMembership>();
    /// <summary>
    /// Candidates shown in the friends canvas (with add buttons), keyed by profile id.
    /// </summary>
    private Dictionary<int, Group.GroupUser> IdToUser = new Dictionary<int, Group.GroupUser>();

    /// <summary>
    /// Rows of the friends canvas, rebuilt by UpdateComponent on every UpdateState.
    /// </summary>
    private List<UserListItem> FriendsEntities = new List<UserListItem>();
    /// <summary>
    /// Facebook friends from the last FB group response; UpdateAllMembers merges them into the
    /// candidates.
    /// </summary>
    private List<Group.GroupUser> ListOfPossibleUsers = new List<Group.GroupUser>();
    /// <summary>
    /// Raw member list from the last non-FB group response, the source for FillUserDb.
    /// </summary>
    private List<Group.GroupUser> Users = new List<Group.GroupUser>();
    /// <summary>
    /// Members shown in the members canvas (with remove buttons), keyed by profile id; its count
    /// appears in the header title.
    /// </summary>
    private Dictionary<int, Group.GroupUser> PossibleUsers = new Dictionary<int, Group.GroupUser>();
    /// <summary>
    /// Capacity passed to every SetListEntryMemberships request. It comes from MaxMembers when that
    /// is not negative, otherwise from a GetListCapacity reply.
    /// </summary>
    private int ProfileListLength;
    /// <summary>
    /// The player's own nickname, excluded from both canvases and from search results.
    /// </summary>
    private string Nickname;
    private List<UserListItem> UsersEntities = new List<UserListItem>();

    /// <summary>
    /// Returns a new list each call, so callers cannot change Users through it; the GroupUser
    /// objects in it are still the ones this state holds.
    /// </summary>
    public List<Group.GroupUser> Data
    {
        get {
            return Users.ToList();
        }
    }


    /// <summary>
    /// Handles the return of every child: search results add a player, the Facebook ranking
    /// triggers the list reload, and network results update data or end the state after a save.
    /// </summary>
    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);

        // if the search player list window was closed: add player to low area
        if (child is StateSearchPlayers)
        {
            StateSearchPlayers search = child as StateSearchPlayers;
            // Ignores an empty selection and the player's own nickname, compared
            // case-insensitively under the current culture.
            if (search.SelectedPlayer != null && !search.SelectedPlayer.Nickname.Equals(Nickname, StringComparison.CurrentCultureIgnoreCase))
            {
                // does the user, which has been selected, already exist or is in the process of being added, removed?
                Group.GroupUser user = new Group.GroupUser();
                user.Nickname = search.SelectedPlayer.Nickname;
                user.Id = search.SelectedPlayer.ProfileID;
                
                // Registers the picked player as a candidate so KeyClickedFriendAdd can look it up
                // by id; if the id is already a candidate, the existing object is kept.
                if (!this.IdToUser.ContainsKey(user.Id))
                {
                    this.IdToUser.Add(user.Id, user);
                }
                KeyClickedFriendAdd(user.Id);
                return;
            }
        }
        // after the fb group was loaded, the member group must be reloaded
        else if (child is StateRaceFbRanking)
        {
            // Queues the member group before the FB group in one transfer, so both results arrive
            // together in the network branch below.
            Group memberGroup = new Group(this, this.GroupType);
            FindControlNode<StateNetworkTransfer>().Enqueue(memberGroup);

            Group fbGroup = new Group(this, Group.GroupType.FB);
            FindControlNode<StateNetworkTransfer>().Enqueue(fbGroup);
            ShowChildState<StateNetworkTransfer>();
            return;
        }


        // network thread
        StateNetworkTransfer networkThread = child as StateNetworkTransfer;
        if (networkThread != null)
        {
            // Only fires when a capacity request was part of the transfer; an invalid or failed
            // reply leaves ProfileListLength unchanged.
            GetListCapacity request_capacity = networkThread.GetResult<GetListCapacity>();
            if (request_capacity != null && !request_capacity.IsRequestInvalid && !networkThread.HadError)
            {
                ProfileListLength = request_capacity.Capacity;
            }

            List<Group> group_result_list = networkThread.ParseResult<Group>();
            foreach (Group group_result in group_result_list)
            {
                if (group_result != null && !group_result.IsRequestInvalid && !networkThread.HadError)
                {
                    // The FB result only replaces the Facebook friend list; the canvases are
                    // rebuilt by a non-FB result in the same loop.
                    if (group_result.Type == Group.GroupType.FB)
                    {
                        this.ListOfPossibleUsers.Clear();
                        this.ListOfPossibleUsers = group_result.GroupUsers;
                    }
                    else
                    {
                        // A non-negative MaxMembers is used directly as capacity. For a GROUP with
                        // a negative value, a capacity request keyed by the own nickname is
                        // started, and its reply sets ProfileListLength when that transfer closes.
                        if (group_result.MaxMembers >= 0)
                        {
                            ProfileListLength = group_result.MaxMembers;
                        }
                        else if (GroupType == Group.GroupType.GROUP)
                        {
                            string key = FindControlNode<ProfileManager>().CurrentProfile.Player.Nickname;
                            GetListCapacity capacity = new GetListCapacity(this, key);
                            FindControlNode<StateNetworkTransfer>().Enqueue(capacity);
                            ShowChildState<StateNetworkTransfer>();
                        }

                        // The rebuild order matters: social ids are checked against Facebook
                        // friends, then both dictionaries are refilled, then the canvases, header
                        // and list widgets are redrawn.
                        this.Users.Clear();
                        this.Users = group_result.GroupUsers;
                        UpdateFriends();
                        ReduceUsersByIgnoreList();
                        UpdateState();
                    }
                }
            }

            // A save transfer ends the state only on success; on failure it returns without
            // muting, so the user can retry.
            SetListEntryMemberships set_list_entry_memberships = networkThread.GetResult<SetListEntryMemberships>();
            if (set_list_entry_memberships != null)
            {
                if (!set_list_entry_memberships.IsRequestInvalid && !networkThread.HadError)
                {
                    KeyActionEnd();
                }
                return;
            }

            AddToList add_to_list = networkThread.GetResult<AddToList>();
            if (add_to_list != null)
            {
                if (!add_to_list.IsRequestInvalid && !networkThread.HadError)
                {
                    KeyActionEnd();
                }
                return;
            }
        }
    }


    /// <summary>
    /// Clears the per-session collections and resets track, game mode and capacity before hiding
    /// the menu bar and running the base teardown.
    /// </summary>
    public override void Destruct()
    {
        this.UserToMembershipMap.Clear();
        this.ListOfPossibleUsers.Clear();
        this.FriendsEntities.Clear();
        this.IdToUser.Clear();
        this.PossibleUsers.Clear();
        this.UsersEntities.Clear();
        this.ProfileListLength = 0;
        this.CurrentTrackId = -1;
        this.CurrentGameMode = Magic.Game.Common.User.GameMode.DEFAULT;
        FindControlNode<MenuBarManager>().Hide(this);
        base.Destruct();
    }


    /// <summary>
    /// Builds the screen and starts loading. Default profiles leave at once, before any controls
    /// are wired or requests sent.
    /// </summary>
    public override void Init()
    {
        base.Init();
        this.PossibleUsers.Clear();
        FindControlNode<MenuBarManager>().Init(this);

        if (FindControlNode<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            KeyActionEnd();
            return;
        }
        
        Nickname = FindControlNode<ProfileManager>().CurrentProfile.Player.Nickname;

        Init(GuiReader.GetRootControl(this, "StateEditGroup"));
        // Defers the parameterless UpdateList until the GUI tree has finished initialising.
        RootControl.InitCompleteDelegate = OnInitComplete;

        ButtonBack.Clicked = KeyBackClicked;
        ButtonCancel.Clicked = KeyEscClicked;
        ButtonNext.Clicked = KeyActionClicked;
        ButtonSearch.Clicked = KeyActionSearch;

        // Cancel stays hidden until the first add or remove, which also hides Back.
        ButtonCancel.IsVisible = false;

        FriendsList = new UiListItem(CanvasFriends, UiListItemType.USER);
        MembersList = new UiListItem(CanvasMembers, UiListItemType.USER);

        UpdateHeader();
        XmlProfile profile = FindControlNode<ProfileManager>().CurrentProfile;

        // when user has fb do following steps:
        // 1) send the friend list request (world request)
        // 2) get fb player in facebook response method
        // 3) send members list request
        if (profile.Player.SocialNetworkType == SocialNetwork.TYPE.SOCIAL_NETWORK_TYPE_FACEBOOK && (
            !String.IsNullOrEmpty(profile.Player.SocialId)) &&
            Magic.ThirdParty.Facebook.FacebookManager.GetTargetPlatform() == MagicPlatform.MOBILE)
        {
            // The Facebook path copies the race context into the ranking state and shows it. The
            // member and FB group requests follow from OnChildClose once that child closes.
            StateRaceFbRanking raceFbRanking = FindControlNode<StateRaceFbRanking>();
            raceFbRanking.CurrentTrackId = this.CurrentTrackId;
            raceFbRanking.CurrentGameMode = this.CurrentGameMode;
            raceFbRanking.CurrentWeather = Magic.Game.Common.User.Weather.SUN;

            ShowChildState<StateRaceFbRanking>();
            return;
        }

        // Query new member list
        Group memberGroup = new Group(this, GroupType);
        // Without Facebook, only the member group of GroupType is requested; its result fills both
        // canvases.
        FindControlNode<StateNetworkTransfer>().Enqueue(memberGroup);
        ShowChildState<StateNetworkTransfer>();
    }


    /// <summary>
    /// Skips widget updates while a modal state covers this one or the canvas is hidden.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.MembersList != null && this.CanvasMembers != null && this.CanvasMembers.IsVisible && !this.IsDisabledByModalState)
        {
            this.MembersList.Update();
        }

        if (this.FriendsList != null && this.CanvasFriends != null && this.CanvasFriends.IsVisible && !this.IsDisabledByModalState)
        {
            this.FriendsList.Update();
        }
    }

    /// <summary>
    /// Rejects the own nickname and any current member by case-insensitive comparison. Otherwise it
    /// opens the player search with the search text as pattern and all member nicknames plus the
    /// own one as ExistingNicks. Example: members Ann and Bob, own nick Me → ExistingNicks = [Ann,
    /// Bob, Me].
    /// </summary>
    public void KeySearchClicked()
    {
        string newNickname = this.TextInputSearch.Text;

        if (newNickname.Equals(Nickname, StringComparison.CurrentCultureIgnoreCase))
        {
            this.ShowChildState<StateError>().Text.Text = Loca.Get("StateEditGroup.MemberAlreadyAdded");
        }
        else
        {
            // Only members are checked here; candidates in the friends canvas can still be
            // searched for.
            foreach (KeyValuePair<int, Group.GroupUser> user in PossibleUsers)
            {
                if (user.Value.Nickname.Equals(newNickname, StringComparison.CurrentCultureIgnoreCase))
                {
                    this.ShowChildState<StateError>().Text.Text = Loca.Get("StateEditGroup.MemberAlreadyAdded");
                    return;
                }
            }

            List<Group.GroupUser> GroupUsers = PossibleUsers.Values.ToList<Group.GroupUser>();
            List<string> Nicknames = GroupUsers.Select(u => u.Nickname).ToList();
            Nicknames.Add(Nickname);

            base.FindControlNode<StateSearchPlayers>().ExistingNicks = Nicknames;
            base.FindControlNode<StateSearchPlayers>().Pattern = this.TextInputSearch.Text;
            this.ShowChildState<StateSearchPlayers>();
        }
    }

    /// <summary>
    /// Moves a candidate into the members canvas. If the user was moved out earlier, the pending
    /// change is dropped; otherwise a new one is recorded. Example: a NOT_ASSOCIATED user gets
    /// MEMBERSHIP_CAN_CHALLENGE; an ASSOCIATED one that was removed and is added again leaves no
    /// entry.
    /// </summary>
    private void KeyClickedFriendAdd(int entityId)
    {
        ButtonCancel.IsVisible = true;
        ButtonBack.IsVisible = false;

        // a user which is already in the members canvas cannot be added again
        if (PossibleUsers.ContainsKey(entityId))
        {
            // The error is logged and the call returns before any dictionary changes.
            Logger.LogError(LogCat.STATE, "member is already added.");
            return;
        }

        // remove user from friends canvas
        Group.GroupUser groupUser = IdToUser[entityId];
        // The entry is looked up by the user object, so the same instance must pass through both
        // dictionaries for the undo to match.
        if (UserToMembershipMap.ContainsKey(groupUser))
        {
            UserToMembershipMap.Remove(groupUser);
        }
        else
        {
            // An unmappable status aborts the move, so the user stays in the friends canvas and
            // nothing is recorded.
            XmlProfileList.ListEntryMembership membership = GetMembershipStatusAddAction(groupUser.UserMembershipStatus, !String.IsNullOrEmpty(groupUser.SocialNetworkId));
            // if the result could not be mapped -> user cannot be added
            if (membership == XmlProfileList.ListEntryMembership.MEMBERSHIP_UNDEFINED)
            {
                return;
            }
            UserToMembershipMap.Add(groupUser, membership);
        }
        // Removing from one dictionary and adding to the other keeps each id in at most one
        // canvas.
        IdToUser.Remove(entityId);
        
        // move user into members canvas
        PossibleUsers.Add(entityId, groupUser);
        UpdateState();
    }

    /// <summary>
    /// Blanks the social id of members with no Facebook friend of the same nickname (exact,
    /// case-sensitive match). Their rows then show the plain user icon and a one-line label.
    /// </summary>
    private void UpdateFriends()
    {
        // clear the social network id of members which are not in the fb friend list
        foreach (Group.GroupUser user in this.Users) {
            bool missingInFbList = true;
            foreach (Group.GroupUser fbUser in this.ListOfPossibleUsers) {
                if (user.Nickname == fbUser.Nickname) {
                    missingInFbList = false;
                    break;
                }
            }
            if (missingInFbList) {
                user.SocialNetworkId = string.Empty;
            }
        }
    }

    /// <summary>
    /// INVITED, UNDEFINED and NOT_ASSOCIATED map to MEMBERSHIP_CAN_CHALLENGE; any other status is
    /// logged and yields MEMBERSHIP_UNDEFINED, which callers treat as "cannot add".
    /// </summary>
    private XmlProfileList.ListEntryMembership GetMembershipStatusAddAction(Group.UserMembership newMembershipStatus, bool isFacebookFriend)
    {
        if (newMembershipStatus == Group.UserMembership.INVITED || newMembershipStatus == Group.UserMembership.UNDEFINED || newMembershipStatus == Group.UserMembership.NOT_ASSOCIATED)
        {
            return XmlProfileList.ListEntryMembership.MEMBERSHIP_CAN_CHALLENGE;
        }
        Logger.LogError(LogCat.STATE, "current membership status is wrong: " + newMembershipStatus);

        return XmlProfileList.ListEntryMembership.MEMBERSHIP_UNDEFINED;
    }

    /// <summary>
    /// Title is the localized group type name, plus the own nickname for GROUP, then the member
    /// count. Example: GROUP, nickname Max, three members → localized name + " Max (3)". The icon
    /// file name is built from Group, Fav or Fb.
    /// </summary>
    private void UpdateHeader()
    {
        string title = Loca.Get("Group." + GroupType.ToString());
        string image;
        if (GroupType == Group.GroupType.GROUP)
        {
            image = "Group";
            string name = FindControlNode<ProfileManager>().CurrentProfile.Player.Nickname;
            title += " " + name;
            LabelAdd.Text = Loca.Get("StateEditGroup.AddToGroup");
            LabelMembers.Text = Loca.Get("StateEditGroup.GroupMembers");
        }
        else if (GroupType == Group.GroupType.PRIVATE)
        {
            image = "Fav";
            LabelAdd.Text = Loca.Get("StateEditGroup.AddToFriends");
            LabelMembers.Text = Loca.Get("StateEditGroup.FriendMembers");
        }
        else
        {
            image = "Fb";
            LabelAdd.Text = Loca.Get("StateEditGroup.AddToFriends");
            LabelMembers.Text = Loca.Get("StateEditGroup.FriendMembers");
        }
        this.ImageGroupIcon.Image = AssetBundleManager.LoadAsset(this, "Gui/Textures/Image" + image + ".png", true) as Texture2D;
        int count = this.PossibleUsers.Count;
        this.LabelGroupTitle.Text = title + " (" + count + ")";
    }

    /// <summary>
    /// Rebuilds one canvas from a dictionary. The first child canvas serves as a hidden template;
    /// each user gets a visible clone stacked by row height, with add or remove shown according to
    /// isFriendsCanvas.
    /// </summary>
    private void UpdateComponent(Canvas canvas, Dictionary<int, Group.GroupUser> users, List<UserListItem> entities, bool isFriendsCanvas)
    {
        entities.Clear();

        // A null template means nothing can be drawn, so the canvas keeps its old content apart
        // from removed clones.
        Canvas listItem = UpdateList(canvas);
        if (listItem == null)
        {
            return;
        }

        int index = 0;
        foreach (Group.GroupUser groupUser in users.Values)
        {
            Canvas clonedListItem = (Canvas)listItem.Clone(true);
            canvas.AddControl(clonedListItem);
            // Rows are stacked by index. Example: a template 60 high puts the third user (index 2)
            // at 120.
            clonedListItem.Y = index * listItem.Height;
            clonedListItem.Top = index * listItem.Rect.height;
            clonedListItem.IsVisible = true;
            UserListItem entity = new UserListItem(clonedListItem);
            entities.Add(entity);
            clonedListItem.InitDeep();
            UpdateUserItem(entity, groupUser);
            // The id is copied into a per-iteration local, so each click handler reports its own
            // row's user.
            int entityId = groupUser.Id;
            entity.ButtonAdd.IsVisible = isFriendsCanvas;
            entity.ButtonRemove.IsVisible = !isFriendsCanvas;

            entity.ButtonAdd.Clicked = delegate (Button button)
            {
                KeyClickedFriendAdd(entityId);
            };
            entity.ButtonRemove.Clicked = delegate (Button button)
            {
                KeyClickedMemberRemove(entityId);
            };

            index++;
        }

        // The scroll position is saved and restored around InitDeep, so the view does not jump
        // after an add or remove.
        Vector2 pos = canvas.ViewPosition;
        canvas.InitDeep();
        canvas.ViewPosition = pos;
    }

    /// <summary>
    /// Users with a social id get a second label line holding that id and the Facebook icon; others
    /// get the nickname and the plain user icon.
    /// </summary>
    private void UpdateUserItem(UserListItem entity, Group.GroupUser groupUser)
    {
        // update label
        if (entity.LabelMember != null)
        {
            string labelText = groupUser.Nickname;

            if (!String.IsNullOrEmpty(groupUser.SocialNetworkId))
            {
                labelText += "\n" + groupUser.SocialNetworkId;
            }
            entity.LabelMember.Text = labelText;
        }

        // update image
        if (entity.ImageIcon != null)
        {
            if (String.IsNullOrEmpty(groupUser.SocialNetworkId))
            {
                entity.ImageIcon.Image = AssetBundleManager.LoadAsset(this, "Gui/Textures/ImageUser.png", true) as Texture2D;
            }
            else
            {
                entity.ImageIcon.Image = AssetBundleManager.LoadAsset(this, "Gui/Textures/Facebook.png", true) as Texture2D;
            }
        }
    }

    /// <summary>
    /// Adds Facebook friends that are in neither canvas as NOT_ASSOCIATED candidates, skipping the
    /// own nickname. The status is set on the shared friend object itself.
    /// </summary>
    private void UpdateAllMembers()
    {
        foreach (Group.GroupUser groupUser in this.ListOfPossibleUsers)
        {
            if (groupUser.Nickname == this.Nickname)
            {
                continue;
            }

            int userId = groupUser.Id;

            // Existing members and candidates keep their own status; only new ids are added.
            if (!PossibleUsers.ContainsKey(userId) && !IdToUser.ContainsKey(userId))
            {
                groupUser.UserMembershipStatus = Group.UserMembership.NOT_ASSOCIATED;
                this.IdToUser.Add(userId, groupUser);
            }
        }
    }

    /// <summary>
    /// Refills both dictionaries from scratch, which also drops any earlier client-side moves.
    /// </summary>
    private void ReduceUsersByIgnoreList()
    {
        ClearUserDb();
        FillUserDb();
        UpdateAllMembers();
    }

    private void ClearUserDb()
    {
        this.PossibleUsers.Clear();
        this.IdToUser.Clear();
    }

    /// <summary>
    /// Splits Users by status, skipping the own nickname. Ids must be unique across Users, since
    /// Dictionary.Add throws on a repeated key.
    /// </summary>
    private void FillUserDb()
    {
        foreach (Group.GroupUser groupUser in this.Users)
        {
            if (groupUser.Nickname == this.Nickname)
            {
                continue;
            }

            // associated and blocked users are shown as members
            if (groupUser.UserMembershipStatus == Group.UserMembership.ASSOCIATED || groupUser.UserMembershipStatus == Group.UserMembership.BLOCKED)
            {
                // ASSOCIATED and BLOCKED users go to the members canvas; every other status
                // becomes a candidate.
                this.PossibleUsers.Add(groupUser.Id, groupUser);
            }
            else
            {
                this.IdToUser.Add(groupUser.Id, groupUser);
            }
        }
    }

    
    /// <summary>
    /// Maps a member being taken out: ASSOCIATED becomes MEMBERSHIP_REMOVED and BLOCKED becomes
    /// MEMBERSHIP_UNBLOCKED; anything else is logged and yields MEMBERSHIP_UNDEFINED, which stops
    /// the removal.
    /// </summary>
    private XmlProfileList.ListEntryMembership GetMembershipStatusAddMemberAction(Group.UserMembership newMembershipStatus)
    {
        if (newMembershipStatus == Group.UserMembership.ASSOCIATED)
        {
            return XmlProfileList.ListEntryMembership.MEMBERSHIP_REMOVED;
        }
        else if (newMembershipStatus == Group.UserMembership.BLOCKED)
        {
            return XmlProfileList.ListEntryMembership.MEMBERSHIP_UNBLOCKED;
        }

        Logger.LogError(LogCat.STATE, "current membership status is wrong: " + newMembershipStatus);

        return XmlProfileList.ListEntryMembership.MEMBERSHIP_UNDEFINED;
    }

    /// <summary>
    /// Mirror of KeyClickedFriendAdd for the members canvas. Removing a user added in this session
    /// only drops that pending entry; removing a loaded member records a removal or unblock.
    /// </summary>
    private void KeyClickedMemberRemove(int entityId)
    {
        ButtonCancel.IsVisible = true;
        ButtonBack.IsVisible = false;

        // remove user from members canvas
        Group.GroupUser groupUser = PossibleUsers[entityId];
        // If the user was added in this session, the pending add is cancelled instead of recording
        // a removal.
        if (UserToMembershipMap.ContainsKey(groupUser))
        {
            UserToMembershipMap.Remove(groupUser);
        }
        else
        {
            XmlProfileList.ListEntryMembership membership = GetMembershipStatusAddMemberAction(groupUser.UserMembershipStatus);
            // if the result could not be mapped -> user cannot be removed
            if (membership == XmlProfileList.ListEntryMembership.MEMBERSHIP_UNDEFINED)
            {
                return;
            }

            UserToMembershipMap.Add(groupUser, membership);
        }
        // The user is moved back to the candidates so it can be re-added within the same session.
        PossibleUsers.Remove(entityId);

        // move user back into friends canvas
        IdToUser.Add(entityId, groupUser);
        UpdateState();
    }

    /// <summary>
    /// The single exit used by Back, Cancel, default profiles and successful saves; it only calls
    /// Mute.
    /// </summary>
    private void KeyActionEnd()
    {
        Mute();
    }

    /// <summary>
    /// Saves all pending changes in one transfer. With none pending, it ends immediately without
    /// any request.
    /// </summary>
    private void KeyActionClicked()
    {
        if (UserToMembershipMap.Count <= 0)
        {
            KeyActionEnd();
            return;
        }

        foreach (KeyValuePair<Group.GroupUser, XmlProfileList.ListEntryMembership> pair in UserToMembershipMap)
        {
            // In PRIVATE lists, only a MEMBERSHIP_CAN_CHALLENGE entry is sent as authorized; any
            // other pending value sends authorized = false.
            if (GroupType == Group.GroupType.PRIVATE)
            {
                bool authorized = pair.Value == XmlProfileList.ListEntryMembership.MEMBERSHIP_CAN_CHALLENGE;
                AddToList addOperation = new AddToList(this, pair.Key.Nickname, authorized);
                FindControlNode<StateNetworkTransfer>().Enqueue(addOperation);
            }
            else {
                SetListEntryMemberships setOperation = new SetListEntryMemberships(this, pair.Value, ProfileListLength, pair.Key.Nickname);
                FindControlNode<StateNetworkTransfer>().Enqueue(setOperation);
            }
        }
        // The trailing group request refreshes both canvases from the server result in the same
        // transfer that carries the save results.
        FindControlNode<StateNetworkTransfer>().Enqueue(new Group(this, GroupType));

        ShowChildState<StateNetworkTransfer>();
    }

    /// <summary>
    /// Returns the first child canvas, hidden, as the row template and removes every other child
    /// canvas, which are the clones from the previous rebuild.
    /// </summary>
    private Canvas UpdateList(Canvas parent)
    {
        Canvas result = null;

        if (parent.Children.Count < 0)
        {
            Logger.LogError(LogCat.STATE, "UpdateList: no child nodes found.");
            return null;
        }

        // Removal is collected first and done after the loop, so the children collection is not
        // changed while it is being enumerated.
        List<Canvas> removableChildren = new List<Canvas>();
        // remove all items exept of the first, which is going to to used as a prefab/template
        foreach (Control child in parent.Children) {
            if (child is Canvas)
            {
                if (result == null)
                {
                    result = child as Canvas;
                    result.IsVisible = false;
                }
                else {
                    Canvas childCanvas = child as Canvas;
                    removableChildren.Add(childCanvas);
                }
            }
        }

        foreach (Canvas childCanvas in removableChildren)
        {
            childCanvas.RemoveThis();
        }

        if (result == null)
        {
            Logger.LogError(LogCat.STATE, "UpdateList: no list item found.");
        }

        return result;
    }

    /// <summary>
    /// This overload takes no canvas and only destructs the two UiListItem widgets; it runs after
    /// GUI init and after each UpdateState.
    /// </summary>
    private void UpdateList()
    {
        if (this.MembersList != null)
        {
            this.MembersList.Destruct();
        }
        if (this.FriendsList != null)
        {
            this.FriendsList.Destruct();
        }
    }

    private void OnInitComplete()
    {
        UpdateList();
    }

    /// <summary>
    /// Friends are drawn before members; the header count and widget reset follow once both
    /// dictionaries are rendered.
    /// </summary>
    private void UpdateState()
    {
        UpdateComponent(CanvasFriends, this.IdToUser, this.FriendsEntities, true);
        UpdateComponent(CanvasMembers, this.PossibleUsers, this.UsersEntities, false);
        UpdateHeader();
        UpdateList();
    }

    private void KeyBackClicked(Button button)
    {
        KeyActionEnd();
    }

    private void KeyEscClicked(Button button)
    {
        KeyActionEnd();
    }

    private void KeyActionClicked(Button button)
    {
        KeyActionClicked();
    }

    private void KeyActionSearch(Button button)
    {
        this.KeySearchClicked();
    }
}
