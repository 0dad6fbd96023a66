/*
 * Exercises the profile manager through the State registry inherited from World. It covers logins,
 * cycling and removing profiles, the messages those changes send, persistence across Player.Reset,
 * offline profiles that follow the current one, and achievement progress with its server string
 * and merge rules. It also covers track lists, private tournament start counts, colour text and
 * player location. Every assertion reads the manager and current profile through the static
 * properties below, so it sees whichever profile is current at that moment. The first test expects
 * the default profile to be current at the start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Achievements;
using Magic.Game.Common.Profile;
using UnityEngine;
using Xunit;
using Pt = Magic.Game.Common.Profile.XmlProfile.PtRestrictions;

namespace Game.Tests
{
    public class ProfileTests : World
    {
        /// <summary>
        /// Records every message routed to it, in arrival order, so a test can check the exact
        /// sequence; it never sets handled, so routing is left unchanged.
        /// </summary>
        private class Listener : ControlNode
        {
            public readonly List<object> Messages = new List<object>();

            public override void HandleEvent(object message, ref bool handled) => Messages.Add(message);
        }

        /// <summary>
        /// Looked up in State on every access rather than kept in a field, so reads after
        /// Player.Reset go through State again.
        /// </summary>
        private static ProfileManager Profiles => State.Get<ProfileManager>();

        private static XmlProfile Current => Profiles.CurrentProfile;

        // Login does not refresh the achievement context, so these read the current profile afresh.
        private static AchievementProgress Progress => new AchievementProgress();

        /// <summary>
        /// Nicknames of all stored profiles in list order; tests compare this to see where Login
        /// appends an entry and which entries RemoveProfile or a login drops.
        /// </summary>
        private static List<string> Nicknames => Profiles.Config.ProfilList.Select(p => p.Player.Nickname).ToList();

        [Fact]
        public void LoginAddsOrSelectsAndDropsTheDefaultProfilesWhileTheIndexShifts()
        {
            Assert.True(Current.IsDefaultProfile);
            Assert.False(Profiles.HasNonDefaultProfile());
            // Logging in from the default profile leaves only the new entry: the default one is
            // not kept beside it.
            Profiles.Login("anna", "pw");
            Assert.Equal(new[] { "anna" }, Nicknames);
            // Two default profiles are added here, and the next login removes both, so the list
            // ends as anna, bob while the current index still points at bob after the entries
            // before it shift.
            Profiles.CreateDefaultProfile();
            Profiles.CreateDefaultProfile();
            Assert.Equal("bob", Profiles.Login("bob", "pw").Player.Nickname);
            Assert.Equal(new[] { "anna", "bob" }, Nicknames);
            Assert.Equal("bob", Current.Player.Nickname);
            // Logging in with a stored nickname selects that entry and overwrites its password
            // instead of adding a second one.
            Assert.Equal("new", Profiles.Login("anna", "new").Player.Password);
            Assert.Equal("anna", Current.Player.Nickname);
            Assert.True(Profiles.HasNonDefaultProfile());
        }

        [Fact]
        public void ProfilesAreSelectedInTurnFoundRemovedAndRenamed()
        {
            foreach (string nick in new[] { "anna", "bob", "cara" })
            {
                Profiles.Login(nick, "pw");
            }
            // FindByNickname ignores case, so "ANNA" finds anna at index 0; from there
            // PreviousProfile wraps to the last entry, and two NextProfile calls wrap to anna and
            // then move to bob.
            Assert.True(Profiles.SelectProfile(Profiles.FindByNickname("ANNA")));
            Assert.Equal("cara", Profiles.PreviousProfile().Player.Nickname);
            Assert.Equal("anna", Profiles.NextProfile().Player.Nickname);
            Assert.Equal("bob", Profiles.NextProfile().Player.Nickname);
            Profiles.FindByNickname("cara").Player.SocialId = "fb7";
            // An empty social id selects nothing and returns false, even though the other profiles
            // have no social id set.
            Assert.False(Profiles.SelectBySocialId(""));
            Assert.True(Profiles.SelectBySocialId("fb7"));
            Assert.Equal("cara", Current.Player.Nickname);
            // Renaming the current profile also renames the matching offline profile, as the next
            // assertion checks.
            Profiles.UpdateCurrentCredentials("dora", "pw2");
            Assert.Equal("dora", Current.Player.Nickname);
            Assert.Equal(new[] { "anna", "bob", "dora" }, State.Get<OfflineProfileManager>().Config.ProfilList.Select(p => p.Nickname));
            Profiles.RemoveProfile(Profiles.FindByNickname("bob"));
            // Login compares nicknames exactly, so "Dora" is added as a new entry beside "dora",
            // while FindByNickname("DORA") returns the first match, dora, with its password pw2.
            Profiles.Login("Dora", "pw3");
            Assert.Equal(new[] { "anna", "dora", "Dora" }, Nicknames);
            Assert.Equal("pw2", Profiles.FindByNickname("DORA").Player.Password);
        }

        [Fact]
        public void RemovingTheCurrentProfileKeepsTheIndexInRangeAndTheLastLeavesADefault()
        {
            Profiles.Login("anna", "pw");
            Profiles.Login("bob", "pw");
            Profiles.Login("cara", "pw");
            // Removing an entry before the current one shifts the index down (from 2 to 1), so
            // cara stays current.
            Profiles.RemoveProfile(Profiles.FindByNickname("bob"));
            Assert.Equal("cara", Current.Player.Nickname);
            // With cara last in the list, removing it moves the index back into range and selects
            // anna; removing anna then leaves a single default profile.
            Profiles.RemoveCurrentProfile();
            Assert.Equal("anna", Current.Player.Nickname);
            Profiles.RemoveCurrentProfile();
            Assert.True(Current.IsDefaultProfile);
            Assert.Single(Nicknames);
        }

        [Fact]
        public void EachChangeIsAnsweredAndRefreshesTheAchievementContext()
        {
            // Fetched before any login; the four profile events and their answers below show that
            // the two logins send no message.
            Listener listener = State.Get<Listener>();
            AchievementContext context = AchievementContext.GetInstance();
            Profiles.Login("anna", "pw");
            Profiles.Login("bob", "pw");
            Profiles.SelectProfile(Profiles.FindByNickname("anna"));
            // Progress is added while anna is current; after switching to bob the context reads 0,
            // and after bob (renamed cara) is removed anna becomes current again and her 3 comes
            // back.
            context.Progress.AddProgress(1, 3);
            Profiles.SelectProfile(Profiles.FindByNickname("bob"));
            Assert.Equal(0, context.Progress.GetProgressById(1));
            Profiles.UpdateCurrentCredentials("cara", "pw");
            Profiles.RemoveCurrentProfile();
            Assert.Equal(3, context.Progress.GetProgressById(1));
            // Each ProfileChangeArgs is classed by Switched first, then Renamed, and otherwise
            // counted as a removal; any other message counts as the answer that follows each
            // event.
            string[] heard = listener.Messages.Select(m => m is ProfileManager.ProfileChangeArgs a ? (a.Switched ? "switch" : a.Renamed ? "rename" : "remove") : "answer").ToArray();
            Assert.Equal(new[] { "switch", "answer", "switch", "answer", "rename", "answer", "remove", "answer" }, heard);
        }

        [Fact]
        public void SavedProfilesComeBackAfterARestart()
        {
            Profiles.Login("anna", "pw");
            Progress.AddProgress(1, 2);
            // The config is saved to disk before the reset, and the test expects anna and her
            // progress under key "1" to come back afterwards.
            Profiles.SaveConfig();
            Player.Reset(DataPath);
            Assert.Equal("anna", Current.Player.Nickname);
            Assert.Equal(2, Current.AchProgress.Get("1"));
        }

        [Fact]
        public void OfflineProfilesFollowTheProfileAndReuseADefaultOne()
        {
            OfflineProfileManager offline = State.Get<OfflineProfileManager>();
            Assert.True(offline.CurrentProfile.IsDefaultProfile);
            // The first login takes over the default offline profile instead of adding one, so
            // after two logins the offline list holds just two entries and its current entry
            // follows SelectProfile.
            Profiles.Login("anna", "pw");
            Assert.Equal(new[] { "anna" }, offline.Config.ProfilList.Select(p => p.Nickname));
            Profiles.Login("bob", "pw");
            Assert.Equal("bob", offline.CurrentProfile.Nickname);
            Profiles.SelectProfile(Profiles.FindByNickname("anna"));
            Assert.Equal("anna", offline.CurrentProfile.Nickname);
            Assert.Equal(2, offline.Config.ProfilList.Count);
        }

        [Fact]
        public void AchievementProgressIsAddedReadResetClearedAndLogged()
        {
            Profiles.Login("anna", "pw");
            Progress.AddProgress(1, 2);
            // AddProgress returns the running total: 2 + 3 = 5.
            Assert.Equal(5, Progress.AddProgress(1, 3));
            // An entry is stored under the key "1_valley" and counts separately from the plain id
            // 1.
            Assert.Equal(4, Progress.AddProgressEntry(1, new KeyValuePair<string, int>("valley", 4)));
            Progress.AddProgress(12, 1);
            Progress.AddProgress(7, 1);
            Assert.Equal(4, Progress.GetEntryProgress(1, "valley"));
            Assert.Equal(4, Progress.GetProgressByKey("1_valley"));
            // Keys are matched by id, so progress stored for id 12 is not listed for id 1.
            Assert.Equal(new[] { "1", "1_valley" }, Progress.GetKeysForId(1));
            Progress.LogProgress();
            Assert.Contains(Logged, l => l.EndsWith("First race: key=1_valley value=4"));
            Assert.Contains(Logged, l => l.EndsWith("First purchase: key=7 value=1"));
            // Resetting with a key clears only that entry, so id 1 keeps its 5; resetting by id
            // then clears both keys of id 1 and leaves id 12 at 1.
            Progress.ResetProgress(1, "1_valley");
            Assert.Equal(5, Progress.GetProgressById(1));
            Assert.Equal(0, Progress.GetEntryProgress(1, "valley"));
            Progress.ResetProgress(1);
            Assert.Equal(0, Progress.GetProgressById(1));
            Assert.Equal(1, Progress.GetProgressById(12));
            Progress.ClearProgress();
            Assert.Empty(Current.AchProgress.GetMerged().Dictionary);
            // Clearing progress is expected to leave the profile file written in the data folder.
            Assert.True(File.Exists(Path.Combine(DataPath, "Profiles.bin")));
        }

        [Fact]
        public void TriggeredAchievementsKeepTheLargerValueAndSurviveAReload()
        {
            XmlAchievements achievements = new XmlAchievements();
            // Id 1 is added with 3 and then with 2; the stored value stays 3, so a check with 3
            // succeeds while a check with 4, or an id that was never added, fails.
            achievements.AddTriggeredAchievement(new G.Go(1, 3));
            achievements.AddTriggeredAchievement(new G.Go(1, 2));
            achievements.AddTriggeredAchievement(new G.Go(4, 1));
            XmlAchievements reloaded = e.eO.a(achievements);
            Assert.Equal(3, reloaded.GetTempTriggeredAchievements()[1]);
            Assert.True(reloaded.HasTriggeredAchievement(new G.Go(1, 3)));
            Assert.False(reloaded.HasTriggeredAchievement(new G.Go(1, 4)));
            Assert.False(reloaded.HasTriggeredAchievement(new G.Go(2, 1)));
            reloaded.ClearTempTriggered();
            Assert.Empty(e.eO.a(reloaded).GetTempTriggeredAchievements());
        }

        [Fact]
        public void ProgressRoundTripsThroughTheServerString()
        {
            Profiles.Login("anna", "pw");
            Progress.AddProgress(1, 2);
            // The entry name holds ';' and '&', which also act as separators in the server string,
            // so the round trip shows they survive encoding and that the key reads back as
            // "1_a;b&c".
            Progress.AddProgressEntry(1, new KeyValuePair<string, int>("a;b&c", 4));
            string sent = Current.Progress.ToServerString();
            XmlProgress other = new XmlProgress();
            other.FromServerString(sent, "anna");
            Assert.Equal(sent, other.ToServerString());
            Assert.Equal(4, other.Get("ACH").Get("1_a;b&c"));
        }

        [Fact]
        public void ServerValuesMergeByThePoliciesOfTheCurrentProfile()
        {
            Profiles.Login("anna", "pw");
            // Server values: 1 = 5, 1_x = 1, 7 = 3, 9 = 4; each line below shows how a local
            // addition combines with them.
            Current.Progress.FromServerString("id=ach&value=1:5,1_x:1,7:3,9:4", "anna");
            // Id 1 adds on top of the server value: 5 + 2 = 7; the entry 1_x does the same: 1 + 2
            // = 3.
            Assert.Equal(7, Progress.AddProgress(1, 2));
            Assert.Equal(3, Progress.AddProgressEntry(1, new KeyValuePair<string, int>("x", 2)));
            // Id 7 keeps the larger value: 2 leaves 3 in place, while 6 replaces it.
            Assert.Equal(3, Progress.AddProgress(7, 2));
            Assert.Equal(6, Progress.AddProgress(7, 6));
            // Id 9 returns the local 1 rather than the server's 4.
            Assert.Equal(1, Progress.AddProgress(9, 1));
            // After a successful send no local changes remain, and id 1 continues from its 7: 7 +
            // 1 = 8.
            Current.Progress.OnSendSuccess();
            Assert.False(Current.Progress.HasLocalChanges());
            Assert.Equal(8, Progress.AddProgress(1, 1));
        }

        [Fact]
        public void FromServerStringReadsExactPrefixesSkipsEmptyValuesAndStopsAtABadEntry()
        {
            XmlProgress progress = new XmlProgress();
            // run parses; lap has an empty value and is skipped; "broken" has no id= prefix, so
            // parsing stops there and late is never read.
            progress.FromServerString("id=run&value=2:1;id=lap&value=;broken;id=late&value=1:1", "anna");
            Assert.Equal(new[] { "run" }, progress.Entries.Select(d => d.Id));
            Assert.Contains(Logged, l => l.Contains("FromServerString error"));
        }

        [Fact]
        public void TrackListAddsHasRemovesAndSaves()
        {
            XmlTrackList tracks = Current.TrackList;
            tracks.OnlineSaved = true;
            Assert.True(tracks.AddTrack(3));
            // Any change to the list clears OnlineSaved; adding a track that is already present
            // returns false.
            Assert.False(tracks.OnlineSaved);
            Assert.False(tracks.AddTrack(3));
            tracks.AddTrack(5);
            tracks.OnlineSaved = true;
            Assert.True(tracks.RemoveTrack(3));
            // Each of the three parts must be false: the save flag is cleared, a second removal
            // finds nothing, and the track is gone.
            Assert.False(tracks.OnlineSaved || tracks.RemoveTrack(3) || tracks.HasTrack(3));
            tracks.Save();
            Assert.Equal("5", EncryptionHelpers.Decode(tracks.Encoded));
            XmlTrackList odd = new XmlTrackList { Encoded = EncryptionHelpers.Encode("6,x") };
            // An entry that is not a number is held as -1, so both 6 and -1 count as present.
            Assert.True(odd.HasTrack(6) && odd.HasTrack(-1));
        }

        [Fact]
        public void PrivateTournamentStartsAreCountedSavedAndKeptAcrossSettings()
        {
            XmlProfile profile = Current;
            // An id with no saved restriction reports one start left.
            Assert.Equal(1, profile.StartsLeft(9));
            profile.SavePtRestrictions(new[] { new Pt { PtId = 3, NumStartsLeft = 2 }, new Pt { PtId = 4, NumStartsLeft = 0 } });
            Assert.True(File.Exists(Path.Combine(DataPath, "Profiles.bin")));
            // Updating id 3 uses up one of its two starts; updating 9, which was never saved, adds
            // no key, so only 3 and 4 load back.
            profile.UpdatePtRestrictions(3);
            profile.UpdatePtRestrictions(9);
            // Replacing Settings does not lose the saved restrictions.
            profile.Settings = new XmlDictionary<string>();
            Assert.Equal(1, profile.StartsLeft(3));
            Assert.Equal(0, profile.StartsLeft(4));
            Assert.Equal(new[] { 3, 4 }, profile.LoadRestrictions().Keys);
        }

        [Fact]
        public void ColoursReadAndWriteAsText()
        {
            // Parts are split on '-' and form the r, g and b values; alpha is always 1.
            Assert.Equal(new Color(0.5f, 1f, 0f, 1f), XmlProfile.ColorFromString("0.5-1-0"));
            // Missing or unparsable parts become 1, while text with no number at all gives white.
            Assert.Equal(new Color(0.25f, 1f, 1f, 1f), XmlProfile.ColorFromString("0.25-x"));
            Assert.Equal(Color.white, XmlProfile.ColorFromString("red"));
            // Only r, g and b are written, joined by '-'.
            Assert.Equal("0.5-0.25-0", XmlProfile.ColorToString(new Color(0.5f, 0.25f, 0f, 1f)));
        }

        [Fact]
        public void PlayerLocationIsOneTheEditionLists()
        {
            // Setting RawLocation assigns the value directly, so OnlineSaved stays true.
            XmlPlayer player = new XmlPlayer { RawLocation = 2, OnlineSaved = true };
            Assert.Equal(2, player.Location);
            Assert.True(player.OnlineSaved);
            // 9 is not a listed location, so the getter falls back to a listed one and clears
            // OnlineSaved.
            player.Location = 9;
            Assert.Contains(player.Location, new[] { 1, 2, 3 });
            Assert.False(player.OnlineSaved);
            // With no edition locations, reading Location gives 1 and clears OnlineSaved, even
            // though RawLocation was just set.
            State.Get<GameArgumentsBase>().Edition.Locations = new XmlAppLocation[0];
            player.RawLocation = 3;
            player.OnlineSaved = true;
            Assert.Equal(1, player.Location);
            Assert.False(player.OnlineSaved);
        }
    }
}
