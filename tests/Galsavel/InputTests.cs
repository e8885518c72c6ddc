/*
 * Exercises the Galsavel keyboard, mouse and cheat-code handling. It feeds key and mouse states
 * through the static InputFeed and records which bound callbacks fire. Callbacks made by Note
 * append a name to the shared fired list. Each Frame resets the feed, presses the listed keys and
 * calls HandleEvents once, so every frame sees exactly those keys and no others. The constructor
 * and Dispose both reset InputFeed, and the collection attribute keeps tests sharing that static
 * feed from running in parallel. Tests that check warnings swap Dev.Listener for a CaptureLogger
 * and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galsavel.Framework;
using Galsavel.Framework.IO;
using Galsavel.Framework.Xna.Input;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Tests.Galsavel
{
    /// <summary>A logger that keeps what it is given.</summary>
    public class CaptureLogger : Logger
    {
        /// <summary>
        /// Every string the base Logger hands to WriteString, in order; the list doubles as the
        /// lock, so Has never reads it while WriteString is adding.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        /// <summary>
        /// The base writer targets a throwaway MemoryStream; output still reaches Lines because
        /// WriteString is overridden.
        /// </summary>
        public CaptureLogger(bool filterDuplicateWarnings = false)
            : base(new StreamWriter(new MemoryStream()), true, filterDuplicateWarnings) { }

        protected override void WriteString(string str)
        {
            lock (Lines) Lines.Add(str);
        }

        /// <summary>
        /// Substring match over all captured lines, so a check need not know the prefix or
        /// indentation the logger adds.
        /// </summary>
        public bool Has(string text)
        {
            lock (Lines) return Lines.Any(l => l.Contains(text));
        }
    }

    [Collection("Galsavel input")]
    public class InputTests : IDisposable
    {
        /// <summary>
        /// Names appended by Note callbacks in firing order; tests compare the whole list or count
        /// entries.
        /// </summary>
        private readonly List<string> fired = new List<string>();

        public InputTests()
        {
            InputFeed.Reset();
        }

        public void Dispose()
        {
            InputFeed.Reset();
        }

        /// <summary>One frame with exactly these keys down.</summary>
        private static void Frame(KeyboardHandler handler, int cursor, params Keys[] down)
        {
            // Resetting first drops the previous frame's keys, so an unlisted key reads as up;
            // that is what yields TAP_UP and HOLD_UP in the next frame.
            InputFeed.Reset();
            foreach (Keys key in down) InputFeed.KeyDown(key);
            handler.HandleEvents(TimeSpan.Zero, cursor, true);
        }

        private KeyboardCallback Note(string name)
        {
            // The callback ignores its time and combination arguments and only records the name.
            return (t, combi) => fired.Add(name);
        }

        private int Count(string name)
        {
            return fired.Count(f => f == name);
        }

        [Fact]
        public void TapFiresOnTheEdgeAndHoldOnEveryFrame()
        {
            var h = new KeyboardHandler();
            h.Bind(Keys.A, 0, KeyboardEvent.TAP_DOWN, Note("tap down"));
            h.Bind(Keys.A, 0, KeyboardEvent.HOLD_DOWN, Note("hold down"));
            h.Bind(Keys.A, 0, KeyboardEvent.TAP_UP, Note("tap up"));
            // B is never pressed, so its HOLD_UP binding fires on every active frame.
            h.Bind(Keys.B, 0, KeyboardEvent.HOLD_UP, Note("hold up"));

            Frame(h, 1, Keys.A);
            Frame(h, 1, Keys.A);
            h.HandleEvents(TimeSpan.Zero, 1, false); // inactive: nothing is read or fired
            Frame(h, 1, Keys.A);
            Frame(h, 1);

            // Trace: A down, A down, inactive call, A down, nothing down. TAP_DOWN fires only on
            // the first frame, because the inactive call reads no state and the third frame still
            // sees A as held. HOLD_DOWN fires on the three active frames with A down. TAP_UP fires
            // once, on release. HOLD_UP fires on all four active frames.
            Assert.Equal(1, Count("tap down"));
            Assert.Equal(3, Count("hold down"));
            Assert.Equal(1, Count("tap up"));
            Assert.Equal(4, Count("hold up"));
        }

        [Fact]
        public void ShiftAndControlAreRequiredOnlyWhereBound()
        {
            var h = new KeyboardHandler();
            // Each binding states whether shift and control must be down, but a binding without a
            // modifier still fires when modifiers are held. Left and right variants both count.
            h.Bind(Keys.S, 0, KeyboardEvent.TAP_DOWN, false, false, Note("plain"));
            h.Bind(Keys.S, 0, KeyboardEvent.TAP_DOWN, true, false, Note("shift"));
            h.Bind(Keys.S, 0, KeyboardEvent.TAP_DOWN, false, true, Note("control"));
            h.Bind(Keys.S, 0, KeyboardEvent.TAP_DOWN, true, true, Note("both"));

            Frame(h, 1, Keys.S);
            Assert.Equal(new[] { "plain" }, fired);
            // The empty frame releases S, so the next press is a fresh TAP_DOWN edge.
            Frame(h, 1);
            Frame(h, 1, Keys.S, Keys.LeftShift);
            Assert.Equal(new[] { "plain", "plain", "shift" }, fired);
            Frame(h, 1);
            fired.Clear();
            Frame(h, 1, Keys.S, Keys.RightShift, Keys.RightControl);
            // Sorted, because the order in which several matching bindings fire is not fixed here.
            Assert.Equal(new[] { "both", "control", "plain", "shift" }, fired.OrderBy(f => f));
        }

        [Fact]
        public void CursorTypeZeroFiresForAnyCursorOtherTypesOnlyForTheirOwn()
        {
            var h = new KeyboardHandler();
            // Cursor type 0 matches any cursor. Cursor 1 fires only the type-0 binding, and cursor
            // 3 fires both.
            h.Bind(Keys.A, 0, KeyboardEvent.HOLD_DOWN, Note("any"));
            h.Bind(Keys.A, 3, KeyboardEvent.HOLD_DOWN, Note("three"));

            Frame(h, 1, Keys.A);
            Assert.Equal(new[] { "any" }, fired);
            Frame(h, 3, Keys.A);
            Assert.Equal(new[] { "any", "any", "three" }, fired.OrderBy(f => f));
        }

        [Fact]
        public void RebindReplacesWithWarningAndUnbindOfUnknownWarns()
        {
            var log = new CaptureLogger();
            Logger old = Dev.Listener;
            Dev.Listener = log;
            try
            {
                var input = new InputHandler(TimeSpan.FromMilliseconds(500));
                InputCallback first = (t, c, i) => fired.Add("first"), second = (t, c, i) => fired.Add("second");
                input.Bind(Keys.Q, 0, KeyboardEvent.TAP_DOWN, first);
                // Rebinding replaces the callback and warns twice, once at the input level and
                // once at the keyboard level.
                input.Bind(Keys.Q, 0, KeyboardEvent.TAP_DOWN, second);
                Assert.True(log.Has("[WARNING] Input combination '0 Q (TAP_DOWN)' rebound without being unbound first!"));
                Assert.True(log.Has("[WARNING] Key combination '0 Q (TAP_DOWN)' rebound without being unbound first!"));

                Frame(input.Keyboard, 1, Keys.Q);
                // Only the second callback fires, so the first was replaced, not added to.
                Assert.Equal(new[] { "second" }, fired);

                input.Unbind(Keys.Q, 0, KeyboardEvent.TAP_DOWN);
                // The empty frame releases Q so the following press is a real edge; it fires
                // nothing after the unbind, leaving one entry.
                Frame(input.Keyboard, 1);
                Frame(input.Keyboard, 1, Keys.Q);
                Assert.Single(fired);

                input.Unbind(Keys.Q, 0, KeyboardEvent.TAP_DOWN);
                Assert.True(log.Has("Input combination '0 Q (TAP_DOWN)' unbound without being bound first!"));
                input.Keyboard.Unbind(Keys.W, 2, KeyboardEvent.HOLD_UP, true);
                // The keyboard warning text gives the cursor type first and shows the shift flag
                // as SHIFT.
                Assert.True(log.Has("Key combination '2 SHIFT W (HOLD_UP)' unbound without being bound first!"));

                // a callback that changes the bindings: the frame goes on, the change holds
                var h = new KeyboardHandler();
                // Across the two frames only a (first frame) and b (second frame) fire. C, unbound
                // by a's callback, never fires, and B fires only from the frame after it was
                // bound.
                h.Bind(Keys.A, 0, KeyboardEvent.HOLD_DOWN, (t, c) => { fired.Add("a"); h.Unbind(Keys.A, 0, KeyboardEvent.HOLD_DOWN); h.Unbind(Keys.C, 0, KeyboardEvent.HOLD_DOWN); h.Bind(Keys.B, 0, KeyboardEvent.HOLD_DOWN, Note("b")); });
                h.Bind(Keys.C, 0, KeyboardEvent.HOLD_DOWN, Note("c"));
                Frame(h, 0, Keys.A, Keys.B, Keys.C);
                Frame(h, 0, Keys.A, Keys.B, Keys.C);
                Assert.Equal(new[] { "a", "b" }, fired.Skip(1));
            }
            finally
            {
                Dev.Listener = old;
            }
        }

        [Fact]
        public void MouseClickHoldDoubleClickAndScroll()
        {
            var info = new List<MouseInfo>();
            var input = new InputHandler(TimeSpan.FromMilliseconds(500));
            // One callback for five left-button events; it records the event name and the
            // MouseInfo passed as the third argument.
            foreach (MouseEvent e in new[] { MouseEvent.CLICK_DOWN, MouseEvent.CLICK_UP, MouseEvent.HOLD_DOWN, MouseEvent.DOUBLE_CLICK, MouseEvent.SCROLL })
                input.Bind(MouseButton.LEFT, 0, e, (t, c, i) => { fired.Add(c.Event.ToString()); info.Add((MouseInfo)i); });
            // Each frame sets the left button and passes an absolute time in milliseconds.
            Action<int, bool> frame = (ms, left) =>
            {
                InputFeed.MouseButton(MouseButtons.Left, left);
                input.Mouse.HandleEvents(TimeSpan.FromMilliseconds(ms), 1, true);
            };

            InputFeed.MouseMove(7, 9);
            frame(10000, true);
            frame(10020, true);
            frame(10040, true);
            frame(10060, false);
            // The first down frame gives only CLICK_DOWN, not HOLD_DOWN as well.
            Assert.Equal(new[] { "CLICK_DOWN", "HOLD_DOWN", "HOLD_DOWN", "CLICK_UP" }, fired);
            frame(10300, true);
            // This press comes 300 ms after the first one and yields DOUBLE_CLICK.
            Assert.Equal("DOUBLE_CLICK", fired.Last());
            frame(10320, false);
            frame(12000, true);
            frame(12020, false);
            // Skip(5) passes the first four events and the DOUBLE_CLICK. The press at 12000, 1700
            // ms after the previous one, gives no second double click.
            Assert.DoesNotContain("DOUBLE_CLICK", fired.Skip(5));

            fired.Clear();
            info.Clear();
            InputFeed.MouseWheel(120);
            frame(13000, false);
            Assert.Equal(new[] { "SCROLL" }, fired);
            // The wheel delta fed before the frame arrives as SCROLL with that change and the
            // position from MouseMove. The button stays up, so no click events mix in.
            Assert.Equal(120, info[0].ScrollWheelChange);
            Assert.Equal(7, info[0].X);
            Assert.Equal(9, info[0].Y);
        }

        private static void Type(KeyboardHandler h, string letters)
        {
            // Each letter is a press frame followed by an empty frame, so every letter is a
            // separate edge; keys are looked up by their Keys enum name.
            foreach (char c in letters)
            {
                Frame(h, 1, (Keys)Enum.Parse(typeof(Keys), c.ToString()));
                Frame(h, 1);
            }
        }

        [Fact]
        public void CheatCodeFiresWhenTypedResetsOnAWrongLetterAndUnregistersByLetters()
        {
            var log = new CaptureLogger();
            Logger old = Dev.Listener;
            Dev.Listener = log;
            try
            {
                var h = new KeyboardHandler();
                // The code is given in lower case and reported as ABC, so it is matched and stored
                // upper-cased.
                h.RegisterCode("abc", Cheats.GODMODE, (t, cheat) => fired.Add(cheat.Code + " " + cheat.Type));

                Type(h, "AB");
                Assert.Empty(fired);
                Type(h, "C");
                Assert.Equal(new[] { "ABC GODMODE" }, fired);

                // X is a wrong letter and resets the sequence, so the C after it completes
                // nothing.
                Type(h, "ABXC");
                Assert.Single(fired);
                // The key parsed from "1" is not a letter and does not reset the sequence, so AB1C
                // still fires.
                Type(h, "AB1C");
                Assert.Equal(2, fired.Count);

                h.UnregisterCode("abc", Cheats.GODMODE);
                // The first unregister finds the code and logs nothing; the second finds none and
                // warns.
                Assert.False(log.Has("not found to unregister"));
                Type(h, "ABC");
                Assert.Equal(2, fired.Count);
                h.UnregisterCode("abc", Cheats.GODMODE);
                Assert.True(log.Has("Cheat code 'ABC' not found to unregister!"));
            }
            finally
            {
                Dev.Listener = old;
            }
        }
    }
}
