/*
 * Drives the game's unlock check, web view, install pixels, distance sampler, news feed and
 * notification scheduling frame by frame on the World base, one behaviour per test. Each test puts
 * environment settings, a local GameServer or files under DataPath in place, adds a RootNode
 * naming its first state, then pumps Frames or Until. It checks the lines on screen, the requests
 * the server tracked, or how many log messages Mentions matches. Some tests change a setting
 * partway through, so the calls made before and after it take different branches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TrackingTests : World
    {
        /// <summary>
        /// Counts matching messages rather than occurrences, so a message that contains the text
        /// twice still counts once.
        /// </summary>
        private int Mentions(string part)
        {
            return Logged.Count(line => line.Contains(part));
        }

        [Fact]
        public void StartAsksForTheUnlockListAndOffersRetryAndExitAfterTheRefusal()
        {
            StartServer();
            // No FirstState is set here, unlike StartRoot.
            new GameObject("Root").AddComponent<RootNode>();
            Until(() => Screen.Contains("[Exit]"));
            Assert.Equal(new[] { "403 Forbidden", "[Retry Unlocking]", "[Exit]" }, Player.Lines);
            Click("Retry Unlocking");
            Frames();
            Until(() => Screen.Contains("[Exit]"));
            // Two lookups: one from the first start and one from the retry.
            Assert.Equal(2, Mentions("looking for 1200_cp.bin"));
            Click("Exit");
            Assert.True(Player.QuitRequested);
            Assert.False(State.Get<StateInitApplication>().enabled);
        }

        [Fact]
        public void AnInvalidSignatureShowsItsErrorWithoutButtons()
        {
            Directory.CreateDirectory(DataPath);
            // The update URL is a file URI for DataPath, so the unlock list and the binary are
            // read from disk and no server runs.
            string folder = new Uri(DataPath).AbsoluteUri;
            Set("GAME_UPDATE_URL", folder);
            MemoryStream list = new MemoryStream();
            // Disposing the GZipStream before ToArray writes the end of the compressed data; read
            // earlier, the bytes would be cut short.
            using (GZipStream zip = new GZipStream(list, CompressionMode.Compress))
            {
                zip.Write(Encoding.UTF8.GetBytes("skirace_ski_1200\n" + folder + "/1200_cp.bin\n"));
            }
            File.WriteAllBytes(Path.Combine(DataPath, "1200_cp.bin"), list.ToArray());
            // A 128-byte signature of one repeated byte, which the unlock must reject.
            File.WriteAllBytes(Path.Combine(DataPath, "1200_cp.signature.bin"), Enumerable.Repeat((byte)7, 128).ToArray());
            StartRoot("StatePreInitCopyProtection");
            Until(() => Screen.Contains("Unlock failed"));
            // The extra frames make sure no buttons show up after the error line.
            Frames(3);
            Assert.Equal(new[] { "Unlock failed, invalid signature" }, Player.Lines);
        }

        [Fact]
        public void WebViewOpensUrlsAddsQueryParametersAndHandlesTheBackKeyWhereAllowed()
        {
            StartRoot("WebViewPluginManager");
            Frames();
            WebViewPluginManager web = State.Get<WebViewPluginManager>();
            web.OpenUrl("http://127.0.0.1/a");
            string url = "http://127.0.0.1/news";
            // Without a query the parameters follow '?', and the next URL, which already has
            // 'a=1', gets them after '&'.
            web.AppendQueryParameters(ref url);
            string query = "http://127.0.0.1/n?a=1";
            web.AppendQueryParameters(ref query);
            // Sent while the build target is unset; the zero count below shows no onBackPressed
            // came from this event.
            ControlNode.Broadcast(new AndroidBackEvent(), true);
            // From here OpenUrl goes through ExternalEval window.open with the apostrophe escaped,
            // and platform= takes the build target.
            Set("GAME_BUILD_TARGET", "WebPlayerStreamed");
            string page = "http://127.0.0.1/it's";
            web.AppendQueryParameters(ref page);
            web.OpenUrl(page);
            Assert.Equal(0, Mentions("onBackPressed"));
            Set("GAME_BUILD_TARGET", "iPhone");
            ControlNode.Broadcast(new AndroidBackEvent(), true);
            Assert.Equal(1, Mentions("native WebViewPlugin.onBackPressed"));
            Assert.Equal(1, Mentions("OpenURL http://127.0.0.1/a"));
            string added = "target=desktop&lang=" + State.Get<UserConfigManager>().Config.Language + "&app=com.example.skirace&platform=";
            Assert.Equal(1, Mentions("ExternalEval window.open('http://127.0.0.1/it\\'s?" + added + "WebPlayerStreamed', 'Ski Race')"));
            // The first two URLs were built before GAME_BUILD_TARGET was set, so their platform is
            // StandaloneLinux.
            added += "StandaloneLinux";
            Assert.Equal(new[] { "http://127.0.0.1/news?" + added, "http://127.0.0.1/n?a=1&" + added }, new[] { url, query });
        }

        [Fact]
        public void PixelsSendTheInstallPixelOnceAndTheirEvents()
        {
            GameServer server = StartServer();
            StartRoot("Pixels");
            Frames();
            Pixels first = State.Get<Pixels>();
            Assert.Equal(1, Mentions("SendMessage('Pixels', 'SetParameters', document.location.search)"));
            // A parameter string of '?flag' leaves this first Pixels instance disabled.
            first.gameObject.SendMessage("SetParameters", "?flag");
            Assert.False(first.enabled);
            StartRoot("Pixels");
            Frames();
            Pixels pixels = State.Get<Pixels>();
            // Only sb_src is kept in the expected queries; x=1 is dropped.
            pixels.gameObject.SendMessage("SetParameters", "?sb_src=abc&x=1");
            pixels.TrackInstall();
            pixels.TrackEvent("FirstDeposit");
            pixels.TrackFirstDeposit(5);
            // A second first deposit sends nothing, so three requests arrive; the five frames
            // after Until give a fourth the chance to show up.
            pixels.TrackFirstDeposit(6);
            Until(() => server.Tracked.Count >= 3);
            Frames(5);
            // Sorted because the requests can reach the server in any order; l=1 comes from the
            // install and l=2 from both events.
            Assert.Equal(new[] { "/b?p=PIXEL_PROGRAM_ID&l=1&sb_src=abc", "/b?p=PIXEL_PROGRAM_ID&l=2&sb_src=abc", "/b?p=PIXEL_PROGRAM_ID&l=2&sb_src=abc&sb_v=5" }, server.Tracked.OrderBy(p => p));
            // Reloads the player from DataPath, which shows that the install mark was saved to
            // disk.
            Player.Reset(DataPath);
            Assert.True(State.Get<UserConfigManager>().Config.HasTrackedEvent("Pixels-Install"));
            Pixels.TrackingPixel pixel = new Pixels.TrackingPixel(1, "Install", "a b");
            pixel.SetParameter("sb_v", null);
            // The third constructor argument becomes sb_src with its space encoded as %20, and a
            // null value leaves 'sb_v=' empty.
            Assert.Equal("&l=1&sb_src=a%20b&sb_v=", pixel.BuildQuery());
        }

        [Fact]
        public void SamplerSendsStatsOneAtATimeInKioskRetriesFailuresAndIsGoneElsewhere()
        {
            GameServer server = StartServer();
            GameObject plain = new GameObject("Sampler");
            plain.AddComponent<DistributionCurveSampler>();
            DistributionCurveSampler.RequestDistribuationCurveSample(() => "&d=0");
            Frames(5);
            // Without GAME_KIOSK the sampler's GameObject is destroyed, so the Unity object tests
            // false and nothing is sent.
            Assert.False(plain);
            Assert.Empty(server.Tracked);
            Set("GAME_KIOSK", "1");
            new GameObject("Sampler").AddComponent<DistributionCurveSampler>();
            DistributionCurveSampler.RequestDistribuationCurveSample(() => "&d=1");
            DistributionCurveSampler.RequestDistribuationCurveSample(() => "&d=2");
            DistributionCurveSampler.RequestDistribuationCurveSample(() => "&d=2");
            Until(() => server.Tracked.Count == 2);
            // The last four characters hold each request's d value, and they arrive in the order
            // they were asked for.
            Assert.Equal(new[] { "&d=1", "&d=2" }, server.Tracked.Select(p => p.Substring(p.Length - 4)));
            server.Dispose();
            DistributionCurveSampler.RequestDistribuationCurveSample(() => "&d=3");
            // With the server gone, the d=3 send fails and is logged at least twice, which shows
            // it is retried.
            Until(() => Mentions("Error sending stats") >= 2);
            // A new server on the same port starts with an empty Tracked list, so the single entry
            // is the retried d=3 request.
            server = StartServer(port: server.Port);
            Until(() => server.Tracked.Count == 1);
            Assert.Equal("/datasink/DistributionCurve?cmd=sendDistanceData&d=3", server.Tracked.Single());
        }

        [Fact]
        public void NewsReadsTheFeedOrGivesTheErrorItemOrDisablesOnFailure()
        {
            string feed = Path.Combine(DataPath, "feed.xml");
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(feed, "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel>"
                + string.Concat(Enumerable.Range(0, 12).Select(i => "<item>" + (i == 1 ? "" : "<title>T" + i + "</title>") + (i == 2 ? "" : "<link>L" + i + "</link>") + "</item>")) + "</channel></rss>");
            GameServer server = StartServer();
            server.NewsFile = feed;
            string url = server.Url + "/news";
            int loaded = 0;
            StateGameMenuLoadingNews news = null;
            // Each load resets the player and takes a fresh news state. Load is called before the
            // root starts, and the helper waits until the state disables itself.
            Action<string> load = address =>
            {
                Player.Reset(DataPath);
                news = State.Get<StateGameMenuLoadingNews>();
                news.OnNewsLoaded = () => loaded++;
                news.Load(address);
                StartRoot("StateGameMenuLoadingNews");
                Frames();
                Until(() => !news.enabled);
            };
            load(url);
            Assert.Equal(1, loaded);
            Assert.Equal(new[] { "T0", "T3", "T4", "T5", "T6", "T7", "T8", "T9" }, news.NewsItems.Select(n => n.Title));
            Assert.Equal("L9", news.NewsItems.Last().Link);
            File.WriteAllText(feed, "<html/>");
            load(url);
            // A page that is not RSS yields one item linking to the website, and the load still
            // counts.
            Assert.Equal(InternationalManager.GetString("WebsiteUrl"), news.NewsItems.Single().Link);
            // A free port with no listener: loaded stays at 2 after the HTML case, so a refused
            // connection does not call OnNewsLoaded.
            load("http://127.0.0.1:" + GameServer.FreePort() + "/news");
            Assert.Equal(2, loaded);
            // This listener accepts connections but never replies, so only the timeout ends the
            // load.
            TcpListener silent = new TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            float timeout = StateGameMenuLoadingNews.TIMEOUT_S;
            StateGameMenuLoadingNews.TIMEOUT_S = 0.3f;
            load("http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/news");
            // TIMEOUT_S is static, so it is restored at once to keep the short value out of later
            // tests.
            StateGameMenuLoadingNews.TIMEOUT_S = timeout;
            silent.Stop();
            Assert.Equal(2, loaded);
            Assert.Equal(1, Mentions("timed out"));
        }

        private static long InDays(double days)
        {
            // Milliseconds since the Unix epoch, shifted by days from now; InDays(1) is now plus
            // 86,400,000 ms.
            return (long)(DateTime.UtcNow.AddDays(days) - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        private static XmlTrackActivatorEntry Entry(int track, double days, bool qualifier = false)
        {
            // Returned as the track entry type so it fits Tracks; the tournament list casts these
            // back.
            return new XmlTournamentActivator { TrackId = track, StartTime = InDays(days), Enabled = true, IsQualifier = qualifier };
        }

        // Shows the scheduler as the menu would, with the server time received, and gives the alarm ids.
        private List<string> Schedule()
        {
            // Hands the server time response to the time manager directly, so no request is made.
            State.Get<StateServerTimeManager>().OnReceivedServerTimeResponseObtained(new SD_GetServerTime.Response { UtcDateTimeNow = DateTime.Now });
            StartRoot("StateScheduleNotifications");
            Frames(2);
            return State.Get<UserConfigManager>().Config.ScheduledNotifications.Select(n => n.Id).ToList();
        }

        [Fact]
        public void NotificationsOnMobileScheduleTracksInRangeTournamentsOncePerEntityAndSales()
        {
            Set("GAME_BUILD_TARGET", "iPhone");
            XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
            // Track times at +1, +2 (a qualifier), +91 and -1 days; only two track alarms result,
            // so two of these four are left out.
            State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks = new[] { Entry(3, 1), Entry(2, 2, true), Entry(1, 91), Entry(4, -1) };
            List<XmlTournamentActivator> tournaments = edition.TrackUnlock.Tournaments.Activators;
            tournaments.Clear();
            tournaments.AddRange(new[] { Entry(3, 1), Entry(2, 1), Entry(1, 100), Entry(4, 1) }.Cast<XmlTournamentActivator>());
            // The +100-day and +1-day tournaments share entity 2, and only one tournament alarm
            // appears beyond the other tournament's.
            tournaments[2].TournamentEntityId = tournaments[3].TournamentEntityId = 2;
            // A sale starting tomorrow gives both a start alarm and an end alarm.
            edition.GetAppUpdate<XmlInAppBilling>().Articles[0].SaleDefinition.Sales[0].Start = DateTime.UtcNow.AddDays(1);
            List<string> ids = Schedule();
            Assert.Equal(new[] { "newtracksummit", "newtrackglacier", "tournamentstartsummit0", "tournamentstartforest0", "salestartskis0", "saleendskis0" }, ids);
            Assert.False(State.Get<StateScheduleNotifications>().enabled);
            // Index 4 is salestartskis0; on this mobile target the percent sign is written as %25.
            List<string> texts = State.Get<UserConfigManager>().Config.ScheduledNotifications[4].GetTranslations();
            Assert.Equal(new[] { "Sale: Racing skis 30%25 off", "Sale", "Racing skis: 30%25 off for 48 hours." }, texts);
            // One native ScheduleAlarm call for each of the six ids.
            Assert.Equal(6, Mentions("native PushMessagePlugin.ScheduleAlarm("));
            StateScheduleNotifications state = State.Get<StateScheduleNotifications>();
            state.enabled = false;
            // Re-enabling makes the state disable itself at once without scheduling again, so the
            // count stays at six.
            state.enabled = true;
            Assert.False(state.enabled);
            Assert.Equal(6, Mentions("native PushMessagePlugin.ScheduleAlarm("));
        }

        [Fact]
        public void NotificationsExitAtOnceOnDesktopAndUseAPlainPercentSignInTheEditor()
        {
            Set("UNITY_EDITOR", "1");
            XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
            edition.GetAppUpdate<XmlInAppBilling>().Articles[0].SaleDefinition.Sales[0].Start = DateTime.UtcNow.AddDays(1);
            // With UNITY_EDITOR set and no build target, the scheduler exits and schedules
            // nothing.
            Assert.Empty(Schedule());
            Assert.False(State.Get<StateScheduleNotifications>().enabled);
            Set("GAME_BUILD_TARGET", "iPhone");
            Schedule();
            // Editor plus an iPhone target keeps a plain % instead of %25.
            Assert.StartsWith("Sale: Racing skis 30% off", State.Get<UserConfigManager>().Config.ScheduledNotifications[0].GetTranslations()[0]);
        }
    }
}
