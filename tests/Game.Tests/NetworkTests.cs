using System;
using System.Collections.Generic;
using Magic.Game.Common.Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests : World
    {
        private static readonly string Shipped = new ResourceTextFile(AppConfig.FileName, false).Load();

        private readonly int port = GameServer.FreePort();

        private GameServer server;

        public NetworkTests()
        {
            Allow("");
        }

        public override void Dispose()
        {
            server?.Dispose();
            Environment.SetEnvironmentVariable("GAME_SKIP_BUTTON", null);
            AppConfig.Load(Shipped);
            base.Dispose();
        }

        // The shipped config with the game server at the test's port and the allowed countries.
        private void Allow(string countries)
        {
            AppConfig.Load(Shipped.Replace("127.0.0.1:8642/game", "127.0.0.1:" + port + "/game")
                .Replace("RestrictedCountries=\"\"", "RestrictedCountries=\"" + countries + "\""));
        }

        private void ServerUp(string country)
        {
            server = new GameServer(port, ResourceTextFile.Folder);
            server.Data["country"] = country;
            server.Start();
        }

        private static StateCheckCountry Check
        {
            get { return State.Get<StateCheckCountry>(); }
        }

        private static string Cached
        {
            get { return new XmlPrefs().Get("c"); }
        }

        [Fact]
        public void AllowedCountryMovesOnAndIsCachedSoTheNextStartAsksNothing()
        {
            Allow("at,Ch");
            ServerUp("CH");
            StartRoot("StateCheckCountry");
            Frames();
            Assert.Contains("Checking your country...", Screen);
            Until(() => !Check.IsActive);
            Assert.Equal("CH", Cached);
            Assert.True(State.Get<StateGameMenuInit>().IsActive);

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
            StartRoot("StateCheckCountry");
            Until(() => Screen.Contains("No connection to the server"));
            Assert.Contains("[Retry]", Screen);
            Assert.DoesNotContain("[Skip]", Screen);
            Assert.True(Check.IsActive);

            ServerUp("DE");
            Click("Retry");
            Until(() => !Check.IsActive);
            Assert.Equal("DE", Cached);
        }

        [Fact]
        public void SkipButtonShowsWhenTheConfigEnablesItAndMovesOn()
        {
            Environment.SetEnvironmentVariable("GAME_SKIP_BUTTON", "1");
            StartRoot("StateCheckCountry");
            Frames();
            Assert.Contains("[Skip]", Screen);
            Click("Skip");
            Assert.False(Check.IsActive);
            Assert.True(State.Get<StateGameMenuInit>().IsActive);
        }

        private class Ear : ControlNode
        {
            public readonly List<object> Heard = new List<object>();

            public override void OnEvent(object message, ref bool handled)
            {
                Heard.Add(message);
            }
        }

        // As track activation does: the calendar reply's server time goes to the time manager.
        [Fact]
        public void CalendarReplyGivesTheServerTime()
        {
            ServerUp("AT");
            server.Data["clock"] = "-2";
            Ear ear = new GameObject("Ear").AddComponent<Ear>();
            StateNetworkTransfer transfer = State.Get<StateNetworkTransfer>();
            transfer.SetRequest(new NetworkCalendar(null, "standard"));
            StartRoot("StateNetworkTransfer");
            Frames();
            Until(() => !transfer.IsActive);
            NetworkCalendar calendar = transfer.GetRequest<NetworkCalendar>();
            Assert.False(transfer.HadError);
            Assert.Equal("local-calendar-1", calendar.Calendar);

            StateServerTimeManager time = State.Get<StateServerTimeManager>();
            time.SetResult(calendar);
            Assert.True(time.Received);
            Assert.InRange(time.ServerTimeDiffMs, 1500, 2500);
            Assert.Contains(ear.Heard, message => message is StateServerTimeManager.Command);
            DateTime first = time.CurrentServerTimeUtc;
            System.Threading.Thread.Sleep(30);
            Assert.True(time.CurrentServerTimeUtc > first);
            Assert.InRange((DateTime.Now - time.CurrentServerTime).TotalMilliseconds, 1500, 2500);
        }

        private static Renderer Showing(Material material)
        {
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

            AdMaterialSwitcher.SwitchMaterialsForAds(source, AdMaterialSwitcher.DLC_ADS, "Valley");

            Assert.NotSame(banner, left.sharedMaterial);
            Assert.Same(left.sharedMaterial, right.sharedMaterial);
            Assert.Same(AssetBundleManager.GetDLCAsset(source, "DLC/Valley/Banner.png", false), left.sharedMaterial.mainTexture);
            Assert.Same(AssetBundleManager.GetDLCAsset(source, "DLC/Ads/Poster.png", false), wall.sharedMaterial.mainTexture);
            Assert.Same(snow, ground.sharedMaterial);
        }
    }
}
