using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Base of the tests: each starts from a fresh world and a fresh persistentDataPath.</summary>
    public abstract class World : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            Player.Reset(DataPath);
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

        /// <summary>Runs frames (a little apart, for downloads) until done holds, for about five seconds.</summary>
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
            Player.Reset(DataPath);
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }
    }
}
