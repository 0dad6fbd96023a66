/*
 * Runs the login procedure and the group editor against a local test server. The constructor
 * starts that server and logs the profile in with the right password. Tests prepare data through
 * server.Data and the profile, advance frames until a condition holds, then check the screen text,
 * the messages parsed from the transfer, and the forms the server received, read through Sent.
 * Edit opens the group editor for a group type and waits for its first transfer to end. Canvases
 * splits the drawn lines into candidates and members, and two private mapping methods of
 * StateEditGroup are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Magic;
using Magic.Game.Common.Profile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoginTests : World
    {
        private readonly GameServer server;

        public LoginTests()
        {
            // Each test gets its own server and starts logged in with the right password; tests
            // that need another password log in again.
            server = StartServer();
            Profiles.Login("anna", "pw");
        }

        private static ProfileManager Profiles
        {
            get { return State.Get<ProfileManager>(); }
        }

        private static StateNetworkTransfer Transfer
        {
            get { return State.Get<StateNetworkTransfer>(); }
        }

        // The forms of the server's messages of this name, as "field=value" joined by '&', player and name left out.
        private List<string> Sent(string message)
        {
            // Keeps the forms whose message field matches and drops the message and player fields.
            // What remains reads like "nickname=carla&length=5", in the order the form lists its
            // fields.
            return server.Received.Where(form => form["message"] == message)
                .Select(form => string.Join("&", form.Where(f => f.Key != "message" && f.Key != "player").Select(f => f.Key + "=" + f.Value))).ToList();
        }

        private void LogIn(Func<bool> done = null)
        {
            // A second login in the same test must not start another root, so the procedure is
            // added under the root that already exists. By default the wait ends once the main
            // menu is active.
            if (ControlNode.Root == null)
            {
                StartRoot("StateGameLoginProcedure");
            }
            else
            {
                ControlNode.Root.AddChild(State.Get<StateGameLoginProcedure>());
            }
            Until(done ?? (() => State.Get<StateGameMenuMain>().IsActive));
        }

        [Fact]
        public void LoginSendsItsRequestsInOneTransferThenRunsTheQueueAndShowsTheMainMenu()
        {
            // The Ear records broadcast messages, so the challenge result can be checked after
            // login.
            Ear ear = new GameObject("Ear").AddComponent<Ear>();
            // Local progress 3:2 goes in before login. The server then holds 7:5,3:2 and the
            // profile reads 7 as 5, with no local changes left, so the local and server progress
            // are merged both ways.
            Profiles.CurrentProfile.AchProgress.Set("3", 2);
            Profiles.CurrentProfile.Inventory = "bought";
            // A clock of 3600 puts the server an hour ahead, checked below to within a second
            // either way.
            server.Data["clock"] = "3600";
            State.Get<IabManager>().PushNonBlocking<StateMessage>();
            LogIn();

            Assert.False(State.Get<StateGameLoginProcedure>().IsActive);
            Assert.Equal(new[] { "Login", "SyncAchievements", "GetChallengesCount", "GetWorldLeaders" }, Transfer.ParseResult<MessageWrapper>().Select(m => m.Name));
            StateServerTimeManager time = State.Get<StateServerTimeManager>();
            Assert.True(time.Received);
            Assert.InRange((time.CurrentServerTimeUtc - DateTime.UtcNow).TotalSeconds, 3599, 3601);
            Assert.Equal(3, State.Get<StateGameMenuFriendDuel>().NewChallenges);
            Assert.Contains(ear.Heard, m => m is StateGameLoginProcedure.GetChallengeResult r && r.NewChallenges == 3);
            Assert.Equal(new[] { "dora", "bob", "anna" }, State.Get<StateWorldLeaders>().Leaders);
            Assert.Equal("id=ach&value=7:5,3:2", server.Data["progress.anna"]);
            Assert.Equal(5, Profiles.CurrentProfile.AchProgress.Get("7"));
            Assert.False(Profiles.CurrentProfile.Progress.HasLocalChanges());
            // The purchase in progress made the queue reset the inventory.
            Assert.Null(Profiles.CurrentProfile.Inventory);
        }

        [Fact]
        public void ARefusedLoginParsesAchievementsAndLeadersButNotTheChallengesShowsTheErrorAndGoesNoFurther()
        {
            // With the wrong password, achievements and leaders are still parsed from the same
            // reply, but the challenge count stays 0. The error waits for OK, and even five frames
            // after the procedure ends, neither the main menu nor the server time has been
            // reached.
            Profiles.Login("anna", "wrong");
            LogIn(() => Screen.Contains("Login: wrong password"));
            Assert.True(Transfer.HadError);
            Assert.Equal(0, State.Get<StateGameMenuFriendDuel>().NewChallenges);
            Assert.Equal(5, Profiles.CurrentProfile.AchProgress.Get("7"));
            Assert.Equal(3, State.Get<StateWorldLeaders>().Leaders.Count);
            Click("OK");
            Until(() => !State.Get<StateGameLoginProcedure>().IsActive);
            Frames(5);
            Assert.False(State.Get<StateGameMenuMain>().IsActive || State.Get<StateServerTimeManager>().Received);

            // The refused attempt already loaded the leaders, and the next successful login's
            // transfer no longer includes GetWorldLeaders.
            Profiles.Login("anna", "pw");
            LogIn();
            Assert.DoesNotContain(Transfer.ParseResult<MessageWrapper>(), m => m is GetWorldLeaders);
        }

        // The names drawn in the upper (candidates) and lower (members) canvas.
        private string[] Canvases()
        {
            List<string> lines = Player.Lines.ToList();
            // Labels are lines ending in ":". The first two open the candidate and member lists,
            // and the search input line closes the members. Lines starting with < or [ are buttons
            // and are skipped. For example, "A:", "carla", "[Add]", "B:", "bob",
            // "{TextInputSearch" gives "carla" and "bob".
            List<int> labels = Enumerable.Range(0, lines.Count).Where(i => lines[i].EndsWith(":")).ToList();
            int end = lines.FindIndex(l => l.StartsWith("{TextInputSearch"));
            IEnumerable<string> Names(int from, int to) => lines.Skip(from + 1).Take(to - from - 1).Where(l => !"<[".Contains(l[0]));
            return new[] { string.Join(",", Names(labels[0], labels[1])), string.Join(",", Names(labels[1], end)) };
        }

        // A click, then a frame that draws what it changed.
        private void Press(string button)
        {
            Click(button);
            Frames();
        }

        private StateEditGroup Edit(Group.GroupType type)
        {
            StateEditGroup edit = State.Get<StateEditGroup>();
            // GroupType is set before the root starts the editor, so its first frame already works
            // on that type. The wait then ends once no transfer runs and Next is drawn.
            edit.GroupType = type;
            StartRoot("StateEditGroup");
            Frames();
            Until(() => !Transfer.IsActive && Screen.Contains("[Next]"));
            return edit;
        }

        [Fact]
        public void GroupShowsMembersBelowAndCandidatesAboveAndAsksTheCapacity()
        {
            Edit(Group.GroupType.GROUP);
            Assert.Equal(new[] { "carla,emil", "bob,dora" }, Canvases());
            Assert.Contains("Group anna (2)", Screen);
            Assert.Equal(new[] { "nickname=anna" }, Sent("GetListCapacity"));
        }

        [Fact]
        public void AddAndRemoveMoveUsersAndNextSendsTheChangesWithTheCapacityThenCloses()
        {
            StateEditGroup edit = Edit(Group.GroupType.GROUP);
            // Add moves the first candidate to the end of the members. Remove then moves the first
            // member back among the candidates, shown ahead of emil.
            Press("Add");
            Assert.Equal(new[] { "emil", "bob,dora,carla" }, Canvases());
            Press("Remove");
            Assert.Equal(new[] { "bob,emil", "dora,carla" }, Canvases());
            Assert.Contains("[Cancel]", Screen);
            Assert.DoesNotContain("[Back]", Screen);
            Press("Next");
            Until(() => !edit.IsActive);
            // Only the two changes are sent, in the order they were made; dora, left alone, sends
            // nothing, and the capacity length comes with each change.
            Assert.Equal(new[] { "nickname=carla&membership=MEMBERSHIP_CAN_CHALLENGE&length=5", "nickname=bob&membership=MEMBERSHIP_REMOVED&length=5" }, Sent("SetListEntryMemberships"));
            // Group is sent once when the editor opens and once after Next, as the no-change test
            // shows with only one.
            Assert.Equal(2, Sent("Group").Count);
            Assert.Equal("anna:ASSOCIATED,dora:BLOCKED,emil:NOT_ASSOCIATED,carla:ASSOCIATED", server.Data["group.anna.GROUP"]);
        }

        [Fact]
        public void SearchAddsAFoundPlayerButNotOneselfOrAMember()
        {
            Edit(Group.GroupType.GROUP);
            // The search ignores case: the logged-in nickname in upper case and an existing member
            // in mixed case both count as already added.
            foreach (string nick in new[] { "ANNA", "Bob" })
            {
                Player.Type("TextInputSearch", nick);
                Frames();
                Press("Search");
                Assert.Contains("This player is already added.", Screen);
                Press("OK");
            }
            // Searching "b" lists the players who match except bob, who is already a member.
            Player.Type("TextInputSearch", "b");
            Frames();
            Press("Search");
            Until(() => Screen.Contains("Players found:") && !Transfer.IsActive);
            Assert.Contains("[bert]", Screen);
            Assert.DoesNotContain("[bob]", Screen);
            Press("bert");
            Assert.Equal(new[] { "carla,emil", "bob,dora,bert" }, Canvases());
        }

        [Fact]
        public void MovingBackCancelsTheChangeSoNextOnlyCloses()
        {
            // The group starts with a single member, so Remove then Add returns it to where it
            // began.
            server.Data["group.anna.GROUP"] = "bob:ASSOCIATED";
            StateEditGroup edit = Edit(Group.GroupType.GROUP);
            Press("Remove");
            Press("Add");
            Assert.Equal(new[] { "", "bob" }, Canvases());
            Press("Next");
            // No wait is needed here: with nothing to send, Next closes the editor within the
            // press's own frame.
            Assert.False(edit.IsActive);
            Assert.Single(Sent("Group"));
            Assert.Empty(Sent("SetListEntryMemberships"));
        }

        [Fact]
        public void FavouritesSendAddToListWithTheAuthorizedFlag()
        {
            // The PRIVATE list sends AddToList with authorized True for an added user and False
            // for a removed one, and never asks for a capacity.
            StateEditGroup edit = Edit(Group.GroupType.PRIVATE);
            Assert.Equal(new[] { "fritz", "bob" }, Canvases());
            Press("Add");
            Press("Remove");
            Press("Next");
            Until(() => !edit.IsActive);
            Assert.Equal(new[] { "nickname=fritz&authorized=True", "nickname=bob&authorized=False" }, Sent("AddToList"));
            Assert.Equal("fritz:ASSOCIATED", server.Data["group.anna.PRIVATE"]);
            Assert.Empty(Sent("GetListCapacity"));
        }

        [Fact]
        public void TheDefaultProfileClosesTheScreenAtOnce()
        {
            // With the profile list cleared, the editor closes on its first frame without sending
            // any request.
            Profiles.Config.ProfilList.Clear();
            StartRoot("StateEditGroup");
            Frames();
            Assert.False(State.Get<StateEditGroup>().IsActive);
            Assert.Empty(server.Received);
        }

        private static XmlProfileList.ListEntryMembership Mapping(string method, params object[] args)
        {
            // Invokes a private instance method by name and casts the object result back to the
            // enum. If the method is renamed, GetMethod returns null and the call throws
            // NullReferenceException.
            return (XmlProfileList.ListEntryMembership)typeof(StateEditGroup).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(State.Get<StateEditGroup>(), args);
        }

        // Adding maps the statuses that are not yet memberships; removing maps the memberships.
        [Theory]
        [InlineData(Group.UserMembership.INVITED, "CAN_CHALLENGE", "UNDEFINED")]
        [InlineData(Group.UserMembership.UNDEFINED, "CAN_CHALLENGE", "UNDEFINED")]
        [InlineData(Group.UserMembership.NOT_ASSOCIATED, "CAN_CHALLENGE", "UNDEFINED")]
        [InlineData(Group.UserMembership.ASSOCIATED, "UNDEFINED", "REMOVED")]
        [InlineData(Group.UserMembership.BLOCKED, "UNDEFINED", "UNBLOCKED")]
        public void MembershipMappings(Group.UserMembership status, string add, string remove)
        {
            Assert.Equal("MEMBERSHIP_" + add, Mapping("GetMembershipStatusAddAction", status, false).ToString());
            Assert.Equal("MEMBERSHIP_" + remove, Mapping("GetMembershipStatusAddMemberAction", status).ToString());
        }
    }
}
