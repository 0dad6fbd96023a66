/*
 * Drives menu screens through the World harness: StartRoot opens a named screen, Frames and
 * Player.Frame advance time, and Click presses a named control. Player.Lines is the rendered
 * screen as text, where [..] marks a button, <..> an image, and [x] or [ ] a radio button's state.
 * The tests cover the license screen, the loading screen with its hints and weather text, and the
 * location picker with its pages of flags. Values kept in the user config are checked again after
 * Player.Reset(DataPath) to show that they were saved.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.Profile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreenTests : World
    {
        /// <summary>
        /// Hint expected whenever the selected track has no qualification time.
        /// </summary>
        private const string BonusHint = "This track has no qualification time: every run earns bonus points.";

        private static XmlGameUserConfig Config
        {
            // The config is cast to the game-specific type to reach the license, hint and location
            // fields.
            get { return (XmlGameUserConfig)State.Get<UserConfigManager>().Config; }
        }

        private static XmlPlayer Profile
        {
            get { return State.Get<ProfileManager>().CurrentProfile.Player; }
        }

        [Fact]
        public void LicenseScrollsUntilATouchAndOkAcceptsItForGood()
        {
            StartRoot("StateGameMenuLicense");
            Frames(30);
            StateGameMenuLicense license = State.Get<StateGameMenuLicense>();
            Assert.StartsWith("LICENSE AGREEMENT", Player.Lines[0]);
            Assert.Equal(new[] { "[ButtonOk]", "[ButtonMenuCancel]" }, Player.Lines.Skip(1));
            // A touch anywhere stops the automatic scroll, so the position read here is above 0
            // and stays the same over the next 30 frames.
            Click("anywhere");
            float stopped = license.CanvasText.ViewPosition.y;
            Frames(30);
            Assert.True(stopped > 0f);
            Assert.Equal(stopped, license.CanvasText.ViewPosition.y);
            // Accepting closes the screen, which empties the rendered lines, and the acceptance is
            // still set after a reset.
            Click("ButtonOk");
            Frames();
            Assert.False(license.enabled);
            Assert.Empty(Player.Lines);
            Player.Reset(DataPath);
            Assert.True(Config.AcceptedLicense);
        }

        [Theory]
        [InlineData("UNITY_LANGUAGE=Dutch", false)]
        [InlineData("GAME_GOOGLE_MARKET=0", false)]
        [InlineData("GAME_GOOGLE_MARKET=0 GAME_BUILD_TARGET=iPhone", true)]
        public void LicenseClosesAtOnceWithoutTextOrOnAStandaloneBuildNotSoldInTheGoogleMarket(string settings, bool shown)
        {
            // Each test-case string holds space-separated NAME=VALUE pairs, and each pair is
            // applied with Set before the screen starts.
            foreach (string[] setting in settings.Split(' ').Select(setting => setting.Split('=')))
            {
                Set(setting[0], setting[1]);
            }
            StartRoot("StateGameMenuLicense");
            Frames(2);
            Assert.Equal(shown, State.Get<StateGameMenuLicense>().enabled);
            Assert.Equal(shown, Player.Lines.Contains("[ButtonOk]"));
            // The license is never accepted here, whether the screen stays open or closes at once.
            Assert.False(Config.AcceptedLicense);
        }

        [Fact]
        public void LoadingShowsTrackModeWeatherAndAnUnseenModeHintThenANewHintEveryTenSeconds()
        {
            StartRoot("StateGameMenuLoading");
            Frames();
            // Track image, mode icon, track name, then mode and weather text, then the hint; the
            // hint's key is stored as both the last and the seen hint.
            Assert.Equal(new[] { "<LoadingValley.unity.jpg>", "<AT.png>", "Valley", "Race, Sun", BonusHint }, Player.Lines);
            Assert.Equal("StateLoading.DEFAULT.0.Bonus", Config.LastLoadingHint);
            Assert.Equal(new[] { "StateLoading.DEFAULT.0.Bonus" }, Config.SeenLoadingHints);
            // After 9 seconds the first hint is still shown; one more second reaches the
            // ten-second mark and swaps it.
            Player.Frame(9f);
            Assert.Equal(BonusHint, Player.Lines.Last());
            Player.Frame(1f);
            Assert.NotEqual(BonusHint, Player.Lines.Last());
            Assert.NotEqual("StateLoading.DEFAULT.0.Bonus", Config.LastLoadingHint);
            string lastHint = Config.LastLoadingHint;
            Player.Stop();
            Player.Reset(DataPath);
            // Both the last hint and the seen list are expected back after the reset.
            Assert.Equal(lastHint, Config.LastLoadingHint);
            Assert.Contains("StateLoading.DEFAULT.0.Bonus", Config.SeenLoadingHints);
        }

        [Theory]
        [InlineData(83456, "Finish in 1:23.456 or better to qualify for the tournament.", "This track")]
        [InlineData(null, BonusHint, "Finish in")]
        public void WithAQualificationTimeBonusHintsAreLeftOutAndWithoutOneNonBonusHints(int? threshold, string first, string never)
        {
            if (threshold != null)
            {
                // The threshold is in milliseconds: 83456 is shown as 1:23.456.
                XmlTrackActivatorEntry times = new XmlTrackActivatorEntry { QualificationThreshold = threshold.Value };
                State.Get<StateGameMenuTrackSelection>().SelectedTrack = new StateGameMenuTrackSelection.TrackEntry { TrackTimes = times };
            }
            StartRoot("StateGameMenuLoading");
            Frames();
            List<string> shown = new List<string> { Player.Lines.Last() };
            // Five more ten-second steps give six hints shown in total.
            for (int i = 0; i < 5; i++)
            {
                Player.Frame(10f);
                shown.Add(Player.Lines.Last());
            }
            Assert.Equal(first, shown[0]);
            Assert.DoesNotContain(shown, hint => hint.StartsWith(never));
            // Two general hints (the tournament one needs a tournament ahead) and two mode hints, then the last stays.
            Assert.Equal(4, shown.Distinct().Count());
        }

        [Theory]
        [InlineData(0, "Race, Sun")]
        [InlineData(2, "Race, Ice")]
        [InlineData(3, "Race, Sun")]
        [InlineData(4, "Race, Snow")]
        public void WeatherTwoIsIceFourIsSnowAndAnyOtherSun(int weather, string description)
        {
            // Only 2 and 4 have their own text, so 0 and 3 both read as Sun.
            Config.Weather = weather;
            StartRoot("StateGameMenuLoading");
            Frames();
            Assert.Contains(description, Player.Lines);
        }

        [Fact]
        public void LocationShowsPagesOfFlagsWithTheCurrentOneCheckedAndOkSavesTheFlagPressed()
        {
            // Location 3 sits on the second page (DE), which opens with its flag checked and a [<]
            // button back to the first page.
            Profile.RawLocation = 3;
            StartRoot("StateGameMenuLocation");
            Frames(2);
            // Merely opening the screen marks the location as chosen.
            Assert.True(Config.LocationChosen);
            Assert.Equal(new[] { "<DE.png>", "[x] RadioButtonFlag0", "[ ] RadioButtonFlag1", "[<]", "[ButtonOk]", "[ButtonMenuCancel]" }, Player.Lines);
            Click("<");
            Frames();
            Assert.Equal(new[] { "<AT.png>", "[ ] RadioButtonFlag0", "<CH.png>", "[ ] RadioButtonFlag1", "[>]" }, Player.Lines.Take(5));
            // The second flag on the first page is CH, saved as location 2.
            Click("RadioButtonFlag1");
            Click("ButtonOk");
            Frames();
            Assert.Empty(Player.Lines);
            Player.Reset(DataPath);
            Assert.Equal(2, Profile.Location);
            Assert.True(Config.LocationChosen);
        }

        [Fact]
        public void LocationCancelKeepsTheLocationYetTheChoiceCountsAsMade()
        {
            Profile.RawLocation = 3;
            StartRoot("StateGameMenuLocation");
            Frames(2);
            Click("<");
            Click("RadioButtonFlag1");
            // Cancel leaves location 3 unchanged, though the choice still counts as made.
            Click("ButtonMenuCancel");
            Frames();
            Assert.Empty(Player.Lines);
            Assert.Equal(3, Profile.Location);
            Player.Reset(DataPath);
            Assert.True(Config.LocationChosen);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(2, 1)]
        [InlineData(3, 2)]
        [InlineData(5, 3)]
        public void LocationPagesHoldTheTemplatesTwoFlagsAndNoLocationsCloseAtOnce(int locations, int pages)
        {
            // Flags are named F1 to Fn for ids 1 to n.
            XmlAppLocation[] editionLocations = Enumerable.Range(1, locations).Select(id => new XmlAppLocation { Id = id, Flag = "F" + id }).ToArray();
            State.Get<GameArgumentsBase>().Edition = new XmlGameEdition { Locations = editionLocations };
            StartRoot("StateGameMenuLocation");
            Frames(2);
            StateGameMenuLocation screen = State.Get<StateGameMenuLocation>();
            // With no locations the screen closes at once and builds no pages, so the null check
            // makes the page count 0.
            Assert.Equal(locations > 0, screen.enabled);
            // Two flags fit on each page, so the counts are 2 → 1, 3 → 2 and 5 → 3 pages.
            Assert.Equal(pages, screen.CanvasSwipeContent?.Children.Count ?? 0);
            Assert.True(Config.LocationChosen);
        }
    }
}
