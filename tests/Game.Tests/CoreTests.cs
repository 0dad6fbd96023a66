/*
 * Tests the tree of control nodes and states, driven frame by frame through the World helpers.
 * Recorder appends the name of each hook it receives to Heard, and in its update runs a single
 * queued Step, so a test queues an action, advances frames, and checks which hooks each node heard
 * and in what order. Child and Next are empty subclasses that give State.Get distinct node types.
 * MenuTests follow the boot chain of menu states, the fatal error screen and native message
 * forwarding. StateTests start a Recorder as the root state so that each test has it as the
 * parent.
 */
using System;
using System.Collections.Generic;
using Magic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A state that records its hooks and runs a step in its update.</summary>
    public class Recorder : State
    {
        public readonly List<string> Heard = new List<string>();

        public Action<Recorder> Step;

        /// <summary>
        /// Step is cleared before it is invoked, so each queued action runs on one update only, and
        /// a step that queues a new Step keeps it for the next update.
        /// </summary>
        public override void UpdateOrdered()
        {
            Action<Recorder> step = Step;
            Step = null;
            step?.Invoke(this);
        }

        public override void ReachState() { Heard.Add("ReachState"); }
        public override void LeaveState() { Heard.Add("LeaveState"); }
        public override void OnChildClose(ControlNode child) { Heard.Add("OnChildClose " + child.name); }
        public override void OnWaitForFinished(ControlNode node) { Heard.Add("OnWaitForFinished " + node.name); }
        public override void Event(ControlNode node) { Heard.Add("Event " + node.name); }
        public override void A(ControlNode node) { Heard.Add("A " + node.name); }
        public override void OnEvent(object message, ref bool handled) { Heard.Add("OnEvent " + message); base.OnEvent(message, ref handled); }
        public override void A(object message, ref bool handled) { Heard.Add("A " + message); }
        public override void HandleEvent(object message, ref bool handled) { Heard.Add("HandleEvent " + message); }
        public override void HandleInput(object message, ref bool handled) { Heard.Add("HandleInput " + message); }
    }

    public class Child : Recorder
    {
    }

    public class Next : Recorder
    {
    }

    public class MenuTests : World
    {
        [Fact]
        public void StartShowsTheCopyCheckAndAfterAppInitMenuInitWhichHandsOverToTheMainMenu()
        {
            new XmlPrefs().Put("c", "AT"); // the country check passes on the cached country
            // A RootNode on a fresh object becomes ControlNode.aFD and brings up the copy
            // protection state under itself.
            RootNode root = new GameObject("Root").AddComponent<RootNode>();
            Frames();
            Assert.Same(root, ControlNode.aFD);
            Assert.Same(root, State.Get<StatePreInitCopyProtection>().Parent);
            // The player is reset before the second start, so the boot from StateInitApplication
            // begins on a fresh world.
            Player.Reset(DataPath);
            root = StartRoot("StateInitApplication");
            Frames();
            Assert.Same(root, State.Get<StateInitApplication>().Parent);
            // Finishing the init state hands over to StateGameMenuInit under the same root, and
            // StateGameMenuInit shows the main menu as its child.
            State.Get<StateInitApplication>().Finish();
            Frames();
            StateGameMenuInit init = State.Get<StateGameMenuInit>();
            Assert.Same(root, init.Parent);
            Assert.True(init.enabled);
            Assert.Same(init, State.Get<StateGameMenuMain>().Parent);
        }

        [Fact]
        public void MenuInitShowsTheMainMenuBeforeItsFirstUpdate()
        {
            StartRoot("StateGameMenuInit");
            Frames();
            Assert.True(State.Get<StateGameMenuMain>().enabled);
            // The main menu is shown modally, so after one frame the menu init is disabled by it.
            Assert.True(State.Get<StateGameMenuInit>().IsDisabledByModalState);
        }

        [Fact]
        public void AnUnhandledExceptionShowsTheFatalErrorOnceWithItsMessageAndStackTrace()
        {
            StartRoot("StateGameMenuActivateSingleTrack");
            // This state throws from Loca.Get with a null key within three frames, and the fatal
            // error then shows the exception type, message and stack trace.
            Frames(3);
            Assert.Equal("<Texture2D>", Player.Lines[0]);
            Assert.StartsWith("ArgumentNullException: Value cannot be null. (Parameter 'key')\n\n   at ", Player.Lines[1]);
            Assert.Contains("at Loca.Get(String key)", Player.Lines[1]);
            // Later exceptions and errors must not replace the first fatal error on screen.
            Debug.LogException(new InvalidOperationException("later"));
            Debug.LogError("handled");
            Frames();
            Assert.DoesNotContain("later", Screen);
        }

        public class VisibilityListener : MonoBehaviour
        {
            public string Visibility;

            /// <summary>
            /// This method is private and nothing here calls it directly; the test expects the
            /// message sent below to reach it on each listener.
            /// </summary>
            private void SetAppVisibility(string visibility)
            {
                Visibility = visibility;
            }
        }

        [Fact]
        public void NativeVisibilityReachesEveryComponent()
        {
            GameObject gameObject = new GameObject("Native");
            gameObject.AddComponent<MessageForwarder>();
            VisibilityListener first = gameObject.AddComponent<VisibilityListener>();
            VisibilityListener second = gameObject.AddComponent<VisibilityListener>();
            gameObject.SendMessage("A", "hidden");
            Assert.Equal("hidden", first.Visibility);
            Assert.Equal("hidden", second.Visibility);
        }
    }

    public class StateTests : World
    {
        private Recorder parent;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh root Recorder.
        /// </summary>
        public StateTests()
        {
            StartRoot("Game.Tests.Recorder");
            parent = State.Get<Recorder>();
        }

        [Fact]
        public void ClosingAChildTellsTheParentThroughEachName()
        {
            parent.Step = p => p.ShowChildState<Child>();
            Frames();
            Child child = State.Get<Child>();
            Assert.True(child.enabled);
            Assert.Contains("ReachState", child.Heard);
            child.Step = c => c.Finish();
            Frames();
            Assert.False(child.enabled);
            Assert.Contains("LeaveState", child.Heard);
            // The parent hears every close hook in this order after its own ReachState.
            Assert.Equal(new[] { "ReachState", "OnChildClose Child", "OnWaitForFinished Child", "Event Child", "A Child" }, parent.Heard);
        }

        [Fact]
        public void OnlyAModalChildDisablesItsParent()
        {
            // A non-blocking child leaves its parent enabled, whereas the Push of Next below
            // disables it.
            parent.Step = p => p.PushNonBlocking<Child>();
            Frames();
            Assert.True(State.Get<Child>().enabled);
            Assert.False(parent.IsDisabledByModalState);
            State.Get<Child>().Step = c => c.Finish();
            parent.Step = p => p.Push<Next>();
            Frames(2);
            Assert.True(parent.IsDisabledByModalState);
        }

        [Fact]
        public void GetCreatesOneNodeOnFirstUse()
        {
            Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Child)));
            Child child = State.Get<Child>();
            // Get creates the node disabled under the root on first use and then returns the same
            // instance from every lookup.
            Assert.False(child.enabled);
            Assert.Same(child, State.GetManager<Child>());
            Assert.Same(child, parent.FindControlNode<Child>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Child)));
            Assert.Same(ControlNode.aFD.transform, child.transform.parent);
        }

        [Fact]
        public void BroadcastReachesEveryHandlerOfEveryEnabledNode()
        {
            parent.Step = p => p.PushNonBlocking<Child>();
            Frames();
            // The broadcast is sent from inside the child's update and reaches both enabled nodes.
            State.Get<Child>().Step = c => ControlNode.Broadcast("news", true);
            Frames();
            string[] handlers = { "OnEvent news", "A news", "HandleEvent news", "HandleInput news" };
            // GetRange(1, 4) skips ReachState at index 0. Next exists only through State.Get and
            // is never enabled, so it hears nothing.
            Assert.Equal(handlers, parent.Heard.GetRange(1, 4));
            Assert.Equal(handlers, State.Get<Child>().Heard.GetRange(1, 4));
            Assert.DoesNotContain("OnEvent news", State.Get<Next>().Heard);
        }

        [Fact]
        public void ReplaceMeWithHandsOverToTheNextState()
        {
            parent.Step = p => p.ShowChildState<Child>();
            Frames();
            State.Get<Child>().Step = c => c.ReplaceMeWith(State.Get<Next>());
            Frames();
            Assert.False(State.Get<Child>().enabled);
            Assert.True(State.Get<Next>().enabled);
            Assert.Same(parent, State.Get<Next>().Parent);
            // The child hands its place to Next, which takes the same parent, and the parent hears
            // none of the close hooks.
            Assert.Equal(new[] { "ReachState" }, parent.Heard);
        }
    }
}
