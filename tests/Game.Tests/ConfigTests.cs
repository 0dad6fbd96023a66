/*
 * Tests the game's app config and user config on the test world whose helpers (StartServer,
 * StartRoot, Until, Click, Set, Player, Errors, DataPath) are inherited from World. The first
 * three tests start StateInitApplication against a local game server that is up, down, or serving
 * a config that cannot be read, and check the screens and lines each case shows. The rest query
 * the config the world has already loaded: device quality, packages, bundles, editions,
 * achievements, the signed track calendar and the user config. The expected ids, names and levels
 * are those of that config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magic;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;
using Deploy = XmlAppBundleImport.DeployType;
using Target = MagicBuildTarget;
using GameType = StateGameMenuModeSelection.GameType;
using PtMode = StateGamePt.PtMode;

namespace Game.Tests
{
    public class ConfigTests : World
    {
        // The country check after the start passes on the cached country.
        private GameServer UpdateServer(bool running = true, string folder = null)
        {
            new XmlPrefs().Put("c", "AT");
            // A server started with running false stays down until the test calls Start on it;
            // folder is passed through to StartServer, and ConfigThatCannotBeRead uses it for a
            // folder holding its own AppConfig file.
            return StartServer(running, folder: folder);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the arguments hold an edition of another type,
        /// so this helper only suits tests that run with an XmlGameEdition.
        /// </summary>
        private static XmlGameEdition Edition
        {
            get { return (XmlGameEdition)State.Get<GameArgumentsBase>().Edition; }
        }

        [Fact]
        public void AppInitLoadsTheConfigFromTheServerAndMovesOn()
        {
            UpdateServer();
            StartRoot("StateInitApplication");
            // Until waits for the main menu to come up; only then do the init state, application
            // flag and loading phase reflect a finished init.
            Until(() => State.Get<StateGameMenuMain>().enabled);
            Assert.False(State.Get<StateInitApplication>().enabled);
            Assert.True(MagicApplication.ag().au());
            Assert.Equal(LoadingPhase.FINISHED, ControlNode.aFD.af());
        }

        [Fact]
        public void ServerDownShowsRetryScreenAndRetryLoadsOnceItIsUp()
        {
            // The server starts down, so the first config download fails with a refused
            // connection.
            GameServer server = UpdateServer(false);
            StartRoot("StateInitApplication");
            Until(() => Player.Lines.Contains("[OK]"));
            Assert.True(State.Get<ErrorPopup>().enabled);
            // Intersect keeps the order of Player.Lines, so this passes only if all three texts
            // are on screen in this order.
            Assert.Equal(new[] { "Download failed", "[Retry]", "[Cancel]" }, Player.Lines.Intersect(new[] { "Download failed", "[Retry]", "[Cancel]" }));
            Assert.Contains(Player.Lines, line => line.StartsWith("Fatal network error: Connection refused"));
            Assert.False(MagicApplication.ag().au());
            // The server has to be up before Retry, otherwise the retry fails again; OK dismisses
            // the fatal error popup and only then is Retry pressed.
            server.Start();
            Click("OK");
            Click("Retry");
            Until(() => State.Get<StateGameMenuMain>().enabled);
        }

        [Fact]
        public void ConfigThatCannotBeReadShowsItsMessageAndCancelQuits()
        {
            string folder = Path.Combine(DataPath, "update");
            Directory.CreateDirectory(folder);
            // An element with no matching section type makes the whole config unreadable, and the
            // message shown names that element.
            File.WriteAllText(Path.Combine(folder, AppConfig.FileName), "<AppConfig><NoSuchSection /></AppConfig>");
            UpdateServer(folder: folder);
            StartRoot("StateInitApplication");
            Until(() => Player.Lines.Contains("[OK]"));
            Assert.True(State.Get<MessagePopup>().enabled);
            Assert.Contains("The app config could not be read: no type for xml element NoSuchSection", Player.Lines);
            Click("Cancel");
            Assert.True(Player.QuitRequested);
            // After the failed read the edition still has the id "standard".
            Assert.Equal("standard", Edition.Id);
        }

        [Fact]
        public void AppConfigQueries()
        {
            XmlAppSectionDeviceQuality quality = AppConfig.Get<XmlAppSectionDeviceQuality>();
            Assert.Equal(2, quality.GetQualityByDevice("PHONE s3").Level);
            Assert.Equal(10.1f, AppConfig.Get<XmlAppSectionDeviceHardware>().GetDevice("TAB 10").Diagonal);
            XmlAppPackage package = State.AppDataFor<GameArgumentsBase>(new string[0]).Package;
            // Assert.Same checks that the app data's package is the very template the packages
            // section returns for StandaloneLinux and "ski", not merely an equal copy.
            Assert.Same(package, AppConfig.Get<XmlAppSectionPackages>().GetPackageTemplate(Target.StandaloneLinux, "ski"));
            Assert.Equal("standard", package.GameSettings.GetDefaultEdition());
            Assert.Equal("tracks", package.Bundles[0].GetBundle(Target.StandaloneLinux).Id);
            Assert.Equal(new[] { "Main", "Valley" }, package.Scenes.Select(s => s.GetResourceId()));
            Assert.Equal(new[] { "Menu", "Scenes/Race/Valley" }, package.Scenes.Select(s => s.GetSceneId()));
        }

        [Fact]
        public void QualityBySpecsTakesTheFirstMatchInOrder()
        {
            XmlAppSectionDeviceQuality quality = E.EO.B<XmlAppSectionDeviceQuality>();
            // The first spec in config order that matches wins, so at 1920x1080 a Tegra 3 matches
            // level 1 even with a frequency of 0.
            Assert.Equal(1, quality.GetQualityBySpecs("Tegra 3", 0, 1920, 1080).Level);
            // The Tegra spec's screen is larger, so the first frequency spec below the CPU's wins.
            Assert.Equal(3, quality.GetQualityBySpecs("Tegra 3", 1600, 800, 480).Level);
            Assert.Equal(2, quality.GetQualityBySpecs("Other", 1200, 800, 480).Level);
            // Nothing matches "Other" at 900, and the result is null rather than a default level.
            Assert.Null(quality.GetQualityBySpecs("Other", 900, 800, 480));
        }

        [Fact]
        public void DeployTypeTemplateIdAndMissingBundles()
        {
            XmlAppPackage package = State.Get<ApplicationArguments>().Package;
            XmlAppBundleImport tracks = package.Bundles[0];
            // Target 0 gives ONDEMAND for "tracks", while Windows and iPhone get their own deploy
            // types.
            Assert.Equal(Deploy.ONDEMAND, tracks.GetDeployType(0));
            Assert.Equal(Deploy.LOCALFILE, tracks.GetDeployType(Target.StandaloneWindows));
            Assert.Equal(Deploy.PRECACHED, tracks.GetDeployType(Target.iPhone));
            Assert.Equal(Deploy.ONDEMAND, package.Bundles[1].GetDeployType(Target.iPhone));
            XmlAppSectionPackages packages = AppConfig.Get<XmlAppSectionPackages>();
            // "ski.free" resolves to the same template as "ski", but "ski.demo.free", ".ski" and
            // target 0 all give null.
            Assert.Same(package, packages.GetPackageTemplate(Target.StandaloneWindows, "ski.free"));
            Assert.Null(packages.GetPackageTemplate(Target.StandaloneLinux, "ski.demo.free"));
            Assert.Null(packages.GetPackageTemplate(Target.StandaloneLinux, ".ski"));
            Assert.Null(packages.GetPackageTemplate(0, "ski"));
            // "sounds" is not in the bundle section: logged and left out; "avatars" is above level 0.
            Assert.Equal(new[] { "tracks" }, package.GetBundles(Target.StandaloneLinux, t => true, 0).Select(b => b.Id));
            Assert.Contains("[BUILD] bundle sounds not defined in SectionBundles", Errors);
            // At level 1 with PRECACHED bundles filtered out, two bundles remain.
            Assert.Equal(2, package.GetBundles(Target.StandaloneLinux, t => t != Deploy.PRECACHED, 1).Count());
        }

        [Fact]
        public void EditionModesTracksAndAchievements()
        {
            // An edition id the section does not list gives null rather than a default edition.
            Assert.Null(AppConfig.Get<XmlAppSectionEditions>().GetEdition("lite"));
            Assert.Equal(new[] { GameMode.DEFAULT, GameMode.TIME_ATTACK }, Edition.GetGameModes());
            Assert.Equal(new[] { PtMode.DEFAULT, PtMode.TIME_ATTACK, PtMode.PARALLEL }, Edition.GetPtModes());
            Assert.Equal(new[] { "Twin Slopes" }, Edition.GetTracksByGameType(GameType.DUEL).Select(t => t.Name));
            // Parallel track names are matched case-sensitively: "twin slopes" is not found.
            Assert.True(Edition.IsParallelTrack("Twin Slopes") && !Edition.IsParallelTrack("twin slopes"));
            Assert.Equal(new[] { GameType.RACE, GameType.DUEL }, ((XmlGameTrackSetting)Edition.GetTrack("Twin Slopes").Setting).GameTypes);
            Dictionary<string, XmlTrackSetting> settings = Edition.GetTrackSettings().ToDictionary(s => s.Name);
            Assert.True(settings["Glacier"].IsEarlyAccess() && !settings["Glacier"].IsExtraTrack());
            Assert.Equal(1, settings["Summit"].GetTournament().Id);
            Assert.False(settings["Summit"].IsExtraTrack());
            Assert.True(settings["Forest"].IsPremium() && settings["Forest"].IsExtraTrack());
            // The empty entry between the two commas does not stop " Forest" from being found in
            // the list.
            Assert.True(new XmlTrackSpecifics { ExcludeInGroupRace = "Valley,, Forest" }.IsExcludedInGroupRace(" Forest"));
            XmlAppSectionAchievements achievements = State.AppDataFor<XmlAppSectionAchievements>(new string[0]);
            Assert.Equal(new[] { "1", "2", "7" }, achievements.GetAllTriggered().Select(a => a.Id));
            // Switching the edition to "lite" drops achievement 7 from the triggered list, while
            // GetTriggered(7) still finds it by id.
            State.Get<GameArgumentsBase>().Edition = new XmlGameEdition { Id = "lite" };
            Assert.Equal(new[] { "1", "2" }, achievements.GetAllTriggered().Select(a => a.Id));
            Assert.Equal("First purchase", achievements.GetTriggered(7).Name);
        }

        [Fact]
        public void EditionIsExcludedBySubstring()
        {
            // With the edition "standard", "standard_hd" contains the id and so excludes;
            // "lite,stand" contains neither the whole id nor an entry equal to it.
            Assert.True(new XmlAppTriggeredAchievementGroup { ExcludedEdition = "standard_hd" }.IsExcluded());
            Assert.False(new XmlAppTriggeredAchievementGroup { ExcludedEdition = "lite,stand" }.IsExcluded());
        }

        [Fact]
        public void LocalCalendarDecodesUpdatesAndIsSaved()
        {
            XmlTrackActivatorContainer calendar = State.Get<UserConfigManager>().Config.TrackActivation;
            XmlTrackActivatorEntry[] entries = calendar.GetDecoded().Tracks;
            Assert.Equal(new[] { false, true, true }, entries.Select(e => e.IsQualifier));
            Assert.Equal("Summit", entries[0].TrackName);
            Assert.Equal(new DateTime(2024, 1, 1), entries[0].StartDateUtc);
            Assert.Equal(new DateTime(2090, 1, 1).ToLocalTime(), entries[2].LocalStartDate);
            // The third entry is running now but stays disabled until the GAME_FEATURES setting
            // below turns on local activation.
            Assert.True(entries[2].LocalEndDate > DateTime.Now && !entries[2].IsEnabled);
            Set("GAME_FEATURES", "LocalTrackActivation,EnableAllGroupTracks");
            Assert.True(entries[2].IsEnabled);
            // UpdateXml gives true only when the encoded data changes, so a second call with the
            // same "v2" gives false.
            Assert.True(calendar.UpdateXml("v2"));
            Assert.False(calendar.UpdateXml("v2"));
            // Player.Reset reloads from DataPath, so reading "v2" back shows the update was saved
            // to disk.
            Player.Reset(DataPath);
            Assert.Equal("v2", State.Get<UserConfigManager>().Config.TrackActivation.Encoded);
        }

        [Fact]
        public void SignedDataThatIsNotValidGivesTheDecodeErrors()
        {
            // The features are cleared, so the calendar must decode its own data and fails with a
            // logged error.
            Set("GAME_FEATURES", "");
            XmlTrackActivatorContainer calendar = State.Get<UserConfigManager>().Config.TrackActivation;
            Assert.Null(calendar.GetDecoded());
            Assert.False(calendar.UpdateXml("not base64!"));
            Assert.False(calendar.UpdateXml(Convert.ToBase64String(new byte[127])));
            // Substring(10) cuts a 10-character prefix from each logged error. GetDecoded, the
            // text that is not base64 and the 127-byte block log codes 2, 1 and 2 in that order.
            Assert.Equal(new[] { "decode error 2", "decode error 1", "decode error 2" }, Errors.Select(e => e.Substring(10)));
            XmlAchievementConfig achievements = State.Get<UserConfigManager>().Config.AchievementConfig;
            Assert.False(achievements.UpdateData("%"));
            Assert.False(achievements.HasData);
            // The rejected updates leave the stored encoded data empty.
            Assert.Equal("", calendar.Encoded);
        }

        [Fact]
        public void TrackedEventsAndNotificationTexts()
        {
            XmlUserConfig config = State.Get<UserConfigManager>().Config;
            Assert.Equal("en", config.Language);
            // TrackEventOnce gives true only the first time an event name is tracked.
            Assert.True(config.TrackEventOnce("install"));
            Assert.False(config.TrackEventOnce("install"));
            // The three texts are packed into one Translations string and unpacked again in the
            // same order.
            string stored = new ScheduledNotification("race", 3, "Ticker", "Title", "Race today").Translations;
            Assert.Equal(new[] { "Ticker", "Title", "Race today" }, new ScheduledNotification { Translations = stored }.GetTranslations());
        }

        [Fact]
        public void PersistIdsComeFromTheLoadedSceneAndThePath()
        {
            GameObject panel = new GameObject("Panel");
            panel.transform.SetParent(new GameObject("Root").transform);
            GameObject button = new GameObject("Button");
            button.transform.SetParent(panel.transform);
            PlaymodePersistScript unset = button.AddComponent<PlaymodePersistScript>();
            // With no scene loaded both ids stay null and the missing scene is logged.
            Assert.Null(unset.ScenePath ?? unset.ObjectIdentifier);
            Assert.Contains("[GENERAL] AssetBundleManager.CurrentlyLoadedScene is NULL", Errors);
            // Scene 1 is Valley, so ScenePath takes its scene id, and ObjectIdentifier is the
            // hierarchy path from the root joined with slashes.
            State.Get<AssetBundleManager>().CurrentlyLoadedScene = State.Get<ApplicationArguments>().Package.Scenes[1];
            PlaymodePersistScript script = button.AddComponent<PlaymodePersistScript>();
            Assert.Equal("Scenes/Race/Valley", script.ScenePath);
            Assert.Equal("Root/Panel/Button", script.ObjectIdentifier);
        }
    }
}
