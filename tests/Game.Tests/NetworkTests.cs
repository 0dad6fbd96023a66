/*
 * Covers the start-up steps that talk to a test server: the country check and its cached answer,
 * the ad override chosen from the country or the player's location, the calendar reply with the
 * server clock, and single-track activation. The server is created without starting, and tests
 * that need it call ServerUp, which sets the country reply before starting it; tests that don't
 * see the connection-error paths. Allow reloads the app config with a chosen list of allowed
 * countries. Dispose clears the ad overrides, so one test's country doesn't carry into the next.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests : World
    {
        private readonly GameServer server;

        public NetworkTests()
        {
            server = StartServer(false);
        }

        public override void Dispose()
        {
            // The ad overrides are reached through the AdManager type and outlive one test, so
            // they are cleared before the base cleanup.
            AdManager.SetupOverrides(null, null);
            base.Dispose();
        }

        // The config with the game server at the test's server and the allowed countries.
        private void Allow(string countries)
        {
            // Replaces the empty RestrictedCountries attribute in ServerConfig. If that exact text
            // isn't there, Replace returns the config unchanged and the country list is never
            // applied.
            AppConfig.Load(ServerConfig.Replace("RestrictedCountries=\"\"", "RestrictedCountries=\"" + countries + "\""));
        }

        private void ServerUp(string country)
        {
            // The country reply is set before Start, so even the first request gets it.
            server.Data["country"] = country;
            server.Start();
        }

        private static StateCheckCountry Check
        {
            get { return State.Get<StateCheckCountry>(); }
        }

        private static StateGameMenuActivateTracks Tracks
        {
            get { return State.Get<StateGameMenuActivateTracks>(); }
        }

        private static string Cached
        {
            // A new XmlPrefs on each read returns the value stored at that moment, or null when no
            // country has been cached.
            get { return new XmlPrefs().Get("c"); }
        }

        [Fact]
        public void AllowedCountryMovesOnAndIsCachedSoTheNextStartAsksNothing()
        {
            // Allowed countries match regardless of case, so the list "at,Ch" lets the server's CH
            // through.
            Allow("at,Ch");
            ServerUp("CH");
            StartRoot("StateCheckCountry");
            Frames();
            Assert.Contains("Checking your country...", Screen);
            Until(() => !Check.IsActive);
            Assert.Equal("CH", Cached);
            Assert.True(State.Get<StateGameMenuInit>().IsActive);

            // With the server gone and the player reset, the check still ends within two frames,
            // so the cached allowed country is used without a request.
            server.Dispose();
            Player.Reset(DataPath);
            StartRoot("StateCheckCountry");
            Frames(2);
            Assert.False(Check.IsActive);
            Assert.True(State.Get<StateGameMenuInit>().IsActive);
        }

        // "--" is the server's unknown country: a list of allowed countries refuses it too.
        [Theory]
        [InlineData("CH")]
        [InlineData("--")]
        public void RefusedCountryIsCachedAndCancelExits(string country)
        {
            Allow("AT");
            ServerUp(country);
            StartRoot("StateCheckCountry");
            Until(() => Screen.Contains("not available in your country"));
            // A refused answer is cached too; the next test shows the cache isn't reused for a
            // refused country.
            Assert.Equal(country, Cached);
            Assert.Contains("[Cancel]", Screen);
            Click("Cancel");
            Assert.True(Player.QuitRequested);
        }

        // The cache only spares the request for an allowed country; a refused one is asked again.
        [Fact]
        public void CachedRefusedCountryIsAskedAgain()
        {
            Allow("AT");
            // The cached CH is refused under AT, so the check asks the server and overwrites the
            // cache with AT.
            new XmlPrefs().Put("c", "CH");
            ServerUp("AT");
            StartRoot("StateCheckCountry");
            Frames();
            Until(() => !Check.IsActive);
            Assert.Equal("AT", Cached);
        }

        [Fact]
        public void ServerDownShowsTheConnectionErrorAndRetryAsksAgain()
        {
            // The server was never started, so the request fails. Skip stays hidden unless
            // GAME_SKIP_BUTTON is set, as the next test shows.
            StartRoot("StateCheckCountry");
            Until(() => Screen.Contains("No connection to the server"));
            Assert.Contains("[Retry]", Screen);
            Assert.DoesNotContain("[Skip]", Screen);
            Assert.True(Check.IsActive);

            // Starting the server before Retry lets the repeated request succeed and cache DE.
            ServerUp("DE");
            Click("Retry");
            Until(() => !Check.IsActive);
            Assert.Equal("DE", Cached);
        }

        [Fact]
        public void SkipButtonShowsWhenTheConfigEnablesItAndMovesOn()
        {
            Set("GAME_SKIP_BUTTON", "1");
            StartRoot("StateCheckCountry");
            Frames();
            Assert.Contains("[Skip]", Screen);
            // Skip moves on within the click itself, with no server and no extra frame.
            Click("Skip");
            Assert.False(Check.IsActive);
            Assert.True(State.Get<StateGameMenuInit>().IsActive);
        }

        // The calendar is stored as the server sent it; the local calendar gives its tracks.
        [Fact]
        public void CalendarReplyGivesTheServerTime()
        {
            ServerUp("AT");
            // A clock of -2 puts the server two seconds behind the local clock, so both
            // differences checked below fall between 1.5 and 2.5 s.
            server.Data["clock"] = "-2";
            Ear ear = new GameObject("Ear").AddComponent<Ear>();
            Tracks.TracksToTest = new List<string> { "Summit" };
            StartRoot("StateGameMenuActivateTracks");
            Frames();
            Until(() => !Tracks.IsActive);
            Assert.Equal("local-calendar-1", State.Get<UserConfigManager>().Config.TrackActivation.Encoded);

            StateServerTimeManager time = State.Get<StateServerTimeManager>();
            Assert.True(time.Received);
            Assert.InRange(time.ServerTimeDiffMs, 1500, 2500);
            Assert.Contains(ear.Heard, message => message is StateServerTimeManager.Command);
            DateTime first = time.CurrentServerTimeUtc;
            // After a short sleep the server time has moved on, so it follows the local clock
            // rather than staying fixed at the reply.
            System.Threading.Thread.Sleep(30);
            Assert.True(time.CurrentServerTimeUtc > first);
            Assert.InRange((DateTime.Now - time.CurrentServerTime).TotalMilliseconds, 1500, 2500);
        }

        private static Renderer Showing(Material material)
        {
            // Each renderer is given the material as its shared material, so the switcher's
            // changes can be compared by reference.
            Renderer renderer = new GameObject("Renderer").AddComponent<Renderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        [Fact]
        public void AdTexturesAreSwappedAndTheSecondPackWins()
        {
            Material banner = new Material("Banner") { mainTexture = new Texture2D(1, 1) { name = "Banner" } };
            Material poster = new Material("Poster") { mainTexture = new Texture2D(1, 1) { name = "Poster" } };
            Material snow = new Material("Snow") { mainTexture = new Texture2D(1, 1) { name = "Snow" } };
            Renderer left = Showing(banner), right = Showing(banner), wall = Showing(poster), ground = Showing(snow);
            AdMaterialSwitcher source = new GameObject("Ads").AddComponent<AdMaterialSwitcher>();

            // An unknown pack name still gives the banner its Valley texture but leaves the poster
            // alone.
            AdMaterialSwitcher.SwitchMaterialsForAds(source, "Missing", "Valley");
            Assert.Same(AssetBundleManager.GetDLCAsset(source, "DLC/Valley/Banner.png", false), left.sharedMaterial.mainTexture);
            Assert.Same(poster, wall.sharedMaterial);

            // With the Ads pack and Valley together, Banner keeps the Valley texture while Poster
            // comes from the Ads pack.
            AdMaterialSwitcher.SwitchMaterialsForAds(source, AdMaterialSwitcher.DLC_ADS, "Valley");

            // Left and right now share one new material in place of the original, and Snow, found
            // in neither pack, is untouched.
            Assert.NotSame(banner, left.sharedMaterial);
            Assert.Same(left.sharedMaterial, right.sharedMaterial);
            Assert.Same(AssetBundleManager.GetDLCAsset(source, "DLC/Valley/Banner.png", false), left.sharedMaterial.mainTexture);
            Assert.Same(AssetBundleManager.GetDLCAsset(source, "DLC/Ads/Poster.png", false), wall.sharedMaterial.mainTexture);
            Assert.Same(snow, ground.sharedMaterial);
        }

        [Fact]
        public void CheckedCountrySetsUpItsAdOverrideAndTheStartGoesOn()
        {
            // A lower-case "ch" from the server still leads to the upper-case _CH override path.
            ServerUp("ch");
            StartRoot("StateCheckCountry");
            Until(() => State.Get<StateGameMenuInit>().IsActive);
            Assert.True(State.Get<StateCheckAdOverride>().IsActive);
            Assert.Equal("Ads/Banner", AdManager.PathOriginal);
            Assert.Equal("Ads/Banner_CH", AdManager.PathOverride);
        }

        // "--" is no country, so the player's location decides, again on each profile save.
        [Fact]
        public void UnknownCountryLeavesTheOverrideToTheLocation()
        {
            ProfileManager profiles = State.Get<ProfileManager>();
            // With "--" from the server, the override follows RawLocation: this value yields no
            // override, and the value set below gives the CH path once the profile is saved.
            profiles.CurrentProfile.Player.RawLocation = 1;
            ServerUp("--");
            StartRoot("StateCheckAdOverride");
            Until(() => State.Get<StateGetCountry>().FinishedBatchRequest != null);
            Assert.Null(Cached);
            Assert.Null(AdManager.PathOverride);

            profiles.CurrentProfile.Player.RawLocation = 2;
            profiles.SaveConfig();
            Assert.Equal("Ads/Banner_CH", AdManager.PathOverride);
        }

        private StateGameMenuActivateSingleTrack Activate(RootNode root, string track)
        {
            // Sets the track on the shared state and adds it under root when one is given; with
            // null, the caller starts it as the root instead.
            StateGameMenuActivateSingleTrack single = State.Get<StateGameMenuActivateSingleTrack>();
            single.Track = track;
            root?.AddChild(single);
            return single;
        }

        [Fact]
        public void ActiveTrackIsEnabledAndLaterChecksUseTheCalendarWithoutRequest()
        {
            State.Get<ProfileManager>().Login("anna", "pw");
            ServerUp("AT");
            StateGameMenuActivateSingleTrack single = Activate(null, "Summit");
            RootNode root = StartRoot("StateGameMenuActivateSingleTrack");
            Frames();
            Assert.Contains("Activating Summit...", Screen);
            Until(() => Screen.Contains("Summit is enabled."));
            // A successful activation is recorded as one "activatetrack/" product for the track in
            // the IAB inventory.
            Assert.Equal(1, State.Get<IabManager>().Inventory.Products["activatetrack/Summit"]);
            Click("OK");
            Assert.False(single.IsActive);

            server.Dispose();
            // With the server gone, later tracks are judged from the calendar already received:
            // Glacier is in it but hasn't started, and Valley has no entry.
            Activate(root, "Glacier");
            Frames();
            Assert.Contains("Glacier is not enabled yet. It starts on ", Screen);
            Click("OK");
            Activate(root, "Valley");
            Frames();
            Assert.Contains("There is no competition on Valley.", Screen);
        }

        [Fact]
        public void ServerDownFailsTheUpdateUnlessTheActivatorIsOff()
        {
            // "0" turns the activator off, so the track counts as active at once without any
            // request. Clearing the setting again needs the server, which isn't running, so the
            // update fails and nothing is added to the inventory.
            Set("GAME_TRACK_ACTIVATOR", "0");
            StateGameMenuActivateSingleTrack single = Activate(null, "Summit");
            RootNode root = StartRoot("StateGameMenuActivateSingleTrack");
            Frames();
            Assert.False(single.IsActive);
            Assert.Equal(StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE, single.Result);

            Set("GAME_TRACK_ACTIVATOR", null);
            Activate(root, "Summit");
            Until(() => Screen.Contains("The competition calendar could not be updated."));
            Assert.Empty(State.Get<IabManager>().Inventory.Products);
        }

        // Glacier starts at 2090-01-01 00:00 UTC; the server's time is an hour before it.
        [Fact]
        public void TrackIsInPastOnceTheCalendarIsOlderThanTheWaitForItsStart()
        {
            State.Get<StateServerTimeManager>().ServerTimeLocal = new DateTime(2089, 12, 31, 23, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Tracks.TracksToTest = new List<string> { "Summit", "Valley", "Glacier" };
            // The server clock is 3600 s before Glacier starts. A calendar fetched 3500 s ago is
            // still short of that, and one fetched 3700 s ago is past it, so Glacier counts as in
            // the past only in the second case.
            Tracks.RealtimeSinceLastCalendar = LOG.GetRealTime() - 3500;
            Assert.False(Tracks.IsAnyTrackInPast());
            Tracks.RealtimeSinceLastCalendar = LOG.GetRealTime() - 3700;
            Assert.True(Tracks.IsAnyTrackInPast());
            // Without Glacier, no track's start falls within that window, so the result is false
            // again.
            Tracks.TracksToTest = new List<string> { "Summit", "Valley" };
            Assert.False(Tracks.IsAnyTrackInPast());
        }

        [Theory]
        [InlineData(-1, 1, false, true)]
        [InlineData(1, 2, false, false)]
        [InlineData(-2, -1, false, false)]
        [InlineData(-1, 1, true, false)]
        public void TrackIsActiveOnlyStrictlyBetweenStartAndEndOfATournamentNotOver(int startMinutes, int endMinutes, bool over, bool active)
        {
            // The offsets are in minutes around now: -1 to 1 is active, 1 to 2 hasn't started, and
            // -2 to -1 has ended. The same -1 to 1 window with tournament 7 over is inactive, and
            // a null entry gives false.
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (over)
            {
                State.Get<StateGameRaceNewGame>().TournamentsThatAreOver.Add(7);
            }
            XmlTrackActivatorEntry entry = new XmlTrackActivatorEntry { Id = 7, StartTime = now + startMinutes * 60000, EndTime = now + endMinutes * 60000 };
            Assert.Equal(active, Tracks.CheckTrackActivator(entry));
            Assert.False(Tracks.CheckTrackActivator(null));
        }

        // The results are keyed by track, so a track given twice stops the check before any request.
        [Fact]
        public void TrackGivenTwiceStopsTheCheck()
        {
            Tracks.TracksToTest = new List<string> { "Summit", "Summit" };
            StartRoot("StateGameMenuActivateTracks");
            Frames();
            Assert.Single(Tracks.Results);
            Assert.False(State.Get<StateNetworkTransfer>().IsActive);
            Assert.Contains(Logged, error => error.Contains("same key"));
        }
    }
}
