using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests: each starts from a fresh world, a fresh persistentDataPath and the shipped
    /// config (tests change its edition and calendars), hears the log, and at the end clears the
    /// settings it set and stops the servers it started.
    /// </summary>
    public abstract class World : IDisposable
    {
        protected static readonly string ShippedConfig = new ResourceTextFile(AppConfig.FileName, false).Load();

        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>The messages logged during the test, and those of them that are errors.</summary>
        protected readonly List<string> Logged = new List<string>(), Errors = new List<string>();

        private readonly HashSet<string> settings = new HashSet<string>();

        private readonly List<GameServer> servers = new List<GameServer>();

        protected World()
        {
            Player.Reset(DataPath);
            Application.logMessageReceived += Heard;
            AppConfig.Load(ShippedConfig);
        }

        private void Heard(string message, string stack, LogType type)
        {
            Logged.Add(message);
            if (type == LogType.Error)
            {
                Errors.Add(message);
            }
        }

        /// <summary>Sets a setting (environment variable) for this test.</summary>
        protected void Set(string setting, string value)
        {
            settings.Add(setting);
            Environment.SetEnvironmentVariable(setting, value);
        }

        /// <summary>The shipped config with the game server at the last server started.</summary>
        protected string ServerConfig
        {
            get { return ShippedConfig.Replace("127.0.0.1:8642/game", "127.0.0.1:" + servers.Last().Port + "/game"); }
        }

        /// <summary>
        /// The stand-in server on a free port (or the one given), serving the update folder (or the one
        /// given), with the update URL and the config's game server pointed at it; started unless asked not to.
        /// </summary>
        protected GameServer StartServer(bool running = true, int port = 0, string folder = null)
        {
            GameServer server = new GameServer(port == 0 ? GameServer.FreePort() : port, folder ?? ResourceTextFile.Folder);
            servers.Add(server);
            Set("GAME_UPDATE_URL", server.Url + "/update");
            AppConfig.Load(ServerConfig);
            if (running)
            {
                server.Start();
            }
            return server;
        }

        /// <summary>Hears every event that reaches the enabled nodes.</summary>
        protected class Ear : ControlNode
        {
            public readonly List<object> Heard = new List<object>();

            public override void OnEvent(object message, ref bool handled)
            {
                Heard.Add(message);
            }
        }

        /// <summary>Adds the root as the host does, starting with the named state.</summary>
        protected RootNode StartRoot(string firstState)
        {
            RootNode root = new GameObject("Root").AddComponent<RootNode>();
            root.FirstState = firstState;
            return root;
        }

        protected void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Player.Frame(1f / 30f);
            }
        }

        /// <summary>Runs frames (waiting a little between them, for replies) until done; fails if it never is.</summary>
        protected void Until(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                Frames();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done());
        }

        protected void Click(string button)
        {
            Player.Click(button);
            Frames();
        }

        protected string Screen
        {
            get { return string.Join("\n", Player.Lines); }
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= Heard;
            servers.ForEach(server => server.Dispose());
            foreach (string setting in settings)
            {
                Environment.SetEnvironmentVariable(setting, null);
            }
            Player.Reset(DataPath);
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }
    }
}
