/*
 * Drives the GUI test layout through the World helpers that click, type and advance frames, then
 * checks the drawn lines in Player.Lines and the fields of the state. GuiScreen binds its controls
 * from the layout and wires a swiper, a text scroller, a touch handler and the radio callbacks,
 * then updates the swiper and scroller every frame. A confirm dialog is opened from a recording
 * parent to check that it is modal while open and reports which button closed it. BrokenScreen
 * declares a control the layout lacks, so reading the layout for it throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A state on the test layout Gui/GuiTest.xml, with a swiper and a text scroller.</summary>
    public class GuiScreen : State
    {
        /// <summary>
        /// GuiReader.Read fills these public fields by matching id and type against the layout. A
        /// field with no match is an InvalidDataException unless it is marked OptionalField, like
        /// ImageMissing, which stays null.
        /// </summary>
        public Canvas CanvasSwipe;
        public Canvas CanvasText;
        public RadioButton RadioA;
        public RadioButton RadioB;
        public TextInput TextInputName;
        [OptionalField]
        public Image ImageMissing;

        public Swiper Swiper;
        public TextScroller Scroller;
        public readonly List<string> Pressed = new List<string>();

        public override void ReachState()
        {
            // Load must come first, because the swiper and scroller below take CanvasSwipe and
            // CanvasText, which are null until Read binds them.
            Load(GuiReader.Read(this, "GuiTest", null));
            Swiper = new Swiper(CanvasSwipe, Swiper.Type.HORIZONTAL, Swiper.SwiperType.FIXED_POSITION);
            Scroller = new TextScroller(CanvasText, TextScroller.Settings.DEFAULT);
            // A touch-up anywhere on the root stops the scroll, which the scroller test relies on
            // when it clicks "anywhere".
            RootControl.OnTouchUpCallback = () => Scroller.Disable();
            // Swiper.Init and the move to Page1 wait until loading finishes, so the swiper starts
            // on the middle page with both arrows shown.
            RootControl.OnLoadingFinishedCallback = () =>
            {
                Swiper.Init();
                Swiper.MoveIntoView(CanvasSwipe.GetControlById<Canvas>("Page1"));
            };
            // Both radios share one callback that records the pressed id, so the test can check
            // the order of presses and that each press calls back once.
            RadioA.OnTouchUpAsButtonCallback = RadioB.OnTouchUpAsButtonCallback = button => Pressed.Add(button.Id);
        }

        /// <summary>
        /// The swiper and the scroller only move when updated, so both must be called each frame.
        /// </summary>
        public override void UpdateOrdered()
        {
            Swiper.Update();
            Scroller.Update();
        }
    }

    public class BrokenScreen : State
    {
        /// <summary>
        /// No control in GuiTest matches this field and it isn't OptionalField, so reading the
        /// layout for this state throws with its name in the message.
        /// </summary>
        public Button ButtonMissing;
    }

    public class GuiTests : World
    {
        private GuiScreen Show()
        {
            StartRoot("Game.Tests.GuiScreen");
            // Two frames let the root reach GuiScreen and run the loading callback before the
            // tests read the screen.
            Frames(2);
            return State.Get<GuiScreen>();
        }

        [Fact]
        public void ConfirmClosesWithOkOrCancelAndIsModalInTheMenuBarWhileOpen()
        {
            StartRoot("Game.Tests.Recorder");
            Frames();
            Recorder parent = State.Get<Recorder>();
            // Each pair is a button and the Confirmed value expected after it is pressed; the
            // menu-bar cancel counts as a cancel.
            foreach ((string button, bool confirmed) in new[] { ("ButtonMenuCancel", false), ("ButtonOk", true), ("ButtonCancel", false) })
            {
                // Step is set again on each pass, so the parent opens a fresh confirm dialog for
                // every button.
                parent.Step = recorder => recorder.ShowChildState<StateConfirm>();
                Frames(2);
                StateConfirm confirm = State.Get<StateConfirm>();
                Assert.True(parent.IsDisabledByModalState);
                Assert.Equal(new[] { "Are you sure?", "[ButtonOk]", "[ButtonCancel]", "[ButtonMenuCancel]" }, Player.Lines);
                Click(button);
                Frames();
                Assert.False(confirm.enabled);
                Assert.Equal(confirmed, confirm.Confirmed);
                Assert.False(parent.IsDisabledByModalState);
                Assert.Contains("OnChildClose StateConfirm", parent.Heard);
                Assert.Empty(Player.Lines);
            }
        }

        [Fact]
        public void ReaderBindsFieldsByIdAndTypeAndAMissingRequiredFieldIsAnError()
        {
            GuiScreen screen = Show();
            Assert.Same(screen.RootControl.GetControlById<Canvas>("CanvasText"), screen.CanvasText);
            Assert.Null(screen.ImageMissing);
            BrokenScreen broken = new GameObject("Broken").AddComponent<BrokenScreen>();
            Exception error = Assert.Throws<InvalidDataException>(() => GuiReader.Read(broken, "GuiTest", null));
            Assert.Contains("ButtonMissing", error.Message);
        }

        [Fact]
        public void PressingARadioButtonChecksOnlyItAndCallsItsCallback()
        {
            GuiScreen screen = Show();
            Click("RadioA");
            Click("RadioB");
            Player.Type("TextInputName", "Anna");
            Frames();
            Assert.Equal(new[] { "RadioA", "RadioB" }, screen.Pressed);
            Assert.Contains("[ ] RadioA", Player.Lines);
            Assert.Contains("[x] RadioB", Player.Lines);
            Assert.Equal("Anna", screen.TextInputName.Text);
        }

        [Fact]
        public void SwiperShowsOnePageAndTurnsPages()
        {
            Show();
            Assert.Equal(new[] { "Page 1", "[<]", "[>]" }, Pages());
            Click(">");
            Frames();
            Assert.Equal(new[] { "Page 2", "[<]" }, Pages());
            // Two presses of < from page 2 reach page 0, where only the > arrow remains.
            Click("<");
            Click("<");
            Frames();
            Assert.Equal(new[] { "Page 0", "[>]" }, Pages());
        }

        [Fact]
        public void TextScrollerScrollsUntilTheEndOrAnyTouch()
        {
            GuiScreen screen = Show();
            // Thirty frames leave the text partway scrolled, between 10 and 150, which is where a
            // full scroll ends.
            Frames(30);
            float scrolled = screen.CanvasText.ViewPosition.y;
            Assert.InRange(scrolled, 10f, 150f);
            Click("anywhere");
            float stopped = screen.CanvasText.ViewPosition.y;
            Frames(30);
            Assert.Equal(stopped, screen.CanvasText.ViewPosition.y);
            // A new scroller and one 100-second frame run the scroll to its end, and it stops at
            // 150 instead of going past it.
            screen.Scroller = new TextScroller(screen.CanvasText, TextScroller.Settings.DEFAULT);
            Player.Frame(100f);
            Assert.Equal(150f, screen.CanvasText.ViewPosition.y);
        }

        private string[] Pages()
        {
            // Keeps only page titles and arrow buttons from the drawn lines, so the other controls
            // don't disturb the comparison.
            return Player.Lines.Where(line => line.StartsWith("Page") || line == "[<]" || line == "[>]").ToArray();
        }
    }
}
