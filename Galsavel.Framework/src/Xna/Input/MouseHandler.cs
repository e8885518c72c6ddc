/*
 * Polls mouse and keyboard on each HandleEvents call and runs the callbacks whose combinations
 * match the change between this frame's state and the previous one. A combination names a button,
 * a cursor type, Shift and Control requirements and an event kind. Click, hold and scroll tests
 * compare mouseState with lastMouseState, and a left double click is timed with the game clock
 * passed in. After the callbacks run, the held-down flags and lastMouseState are refreshed for the
 * next call. While the game is inactive nothing is polled, and the first frame with a match after
 * activity returns is swallowed.
 */
namespace Galsavel.Framework.Xna.Input
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Passed to each fired callback: ScrollWheelChange is the change in wheel value since the last
    /// active frame, and X and Y are the cursor position read this frame.
    /// </summary>
    public struct MouseInfo
    {
        public int ScrollWheelChange;
        public int X;
        public int Y;

        public MouseInfo( int scrollWheelChange, int x, int y )
        {
            ScrollWheelChange = scrollWheelChange;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Key of registeredButtons, compared by default struct equality over all five fields.
    /// </summary>
    public struct MouseCombination
    {
        public MouseButton Button;
        public int CursorType;
        public bool Shift;
        public bool Control;
        public MouseEvent Event;

        public MouseCombination( MouseButton button, int cursorType, bool shift, bool control, MouseEvent mouseEvent )
        {
            Button = button;
            CursorType = cursorType;
            Shift = shift;
            Control = control;
            Event = mouseEvent;
        }

        public override string ToString()
        {
            return CursorType + " " + ( Shift ? "SHIFT " : "" ) + ( Control ? "CONTROL " : "" ) + Button + " (" + Event + ")";
        }
    }

    public struct MouseRegistration
    {
        public MouseEvent Event;
        public MouseCallback Callback;

        public MouseRegistration( MouseEvent mouseEvent, MouseCallback callback )
        {
            Event = mouseEvent;
            Callback = callback;
        }
    }

    public class MouseHandler
    {
        /// <summary>
        /// lastMouseState starts as the default state, with buttons released and the wheel at 0,
        /// until the first active frame stores a real one.
        /// </summary>
        private MouseState mouseState, lastMouseState;
        private KeyboardState keyboardState;
        private Dictionary<MouseCombination, MouseRegistration> registeredButtons = new Dictionary<MouseCombination, MouseRegistration>();
        /// <summary>
        /// engineWasActive holds the previous call's isActive; discardNextClick, set on regaining
        /// activity, suppresses callbacks until a frame has swallowed a match.
        /// </summary>
        private bool engineWasActive, discardNextClick;
        /// <summary>
        /// Rebuilt at the end of each active frame from the plain hold test; only LEFT and RIGHT
        /// can become true, since the press tests check only those two buttons.
        /// </summary>
        private Dictionary<MouseButton, bool> isHeldDown;
        /// <summary>
        /// lastClickTime holds the last left press that could start a double click; it resets to
        /// zero once a double click fires.
        /// </summary>
        private TimeSpan doubleClickTime, lastClickTime = TimeSpan.Zero;

        public MouseHandler( TimeSpan doubleClickTime )
        {
            engineWasActive = true;

            isHeldDown = new Dictionary<MouseButton, bool>();
            isHeldDown[MouseButton.LEFT] = false;
            isHeldDown[MouseButton.MIDDLE] = false;
            isHeldDown[MouseButton.RIGHT] = false;

            this.doubleClickTime = doubleClickTime;
        }

        public void Bind( MouseButton button, int cursorType, MouseEvent mouseEvent, MouseCallback callback )
        {
            Bind( button, cursorType, mouseEvent, false, false, callback );
        }

        public void Bind( MouseButton button, int cursorType, MouseEvent mouseEvent, bool shift, bool control, MouseCallback callback )
        {
            MouseCombination combi = CombiFrom( button, cursorType, mouseEvent, shift, control );

            // Binding again logs a warning and replaces the earlier event and callback.
            if ( registeredButtons.ContainsKey( combi ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Mouse combination '{0}' rebound without being unbound first!", combi );
            }
            registeredButtons[combi] = new MouseRegistration( mouseEvent, callback );
        }

        public void Unbind( MouseButton button, int cursorType, MouseEvent mouseEvent, bool shift = false, bool control = false )
        {
            MouseCombination combi = CombiFrom( button, cursorType, mouseEvent, shift, control );

            if ( !registeredButtons.ContainsKey( combi ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Mouse combination '{0}' unbound without being bound first!", combi );
                return;
            }
            registeredButtons.Remove( combi );
        }

        private MouseCombination CombiFrom( MouseButton button, int cursorType, MouseEvent mouseEvent, bool shift = false, bool control = false )
        {
            return new MouseCombination( button, cursorType, shift, control, mouseEvent );
        }

        /// <summary>
        /// Call once per frame with the game clock, the current cursor index and whether the game
        /// is active; every test reads mouseState against lastMouseState, and isHeldDown as the
        /// previous call left it.
        /// </summary>
        public void HandleEvents( TimeSpan totalGameTime, int cursorIndex, bool isActive )
        {
            bool noCallbacksFound = false;
            // Inactive frames neither poll nor advance lastMouseState, so the first active frame
            // compares against the state from before the pause.
            if ( !isActive )
            {
                engineWasActive = false;
                return;
            }

            // Regaining activity arms discardNextClick, so the first matching input afterwards
            // triggers no binding.
            if ( isActive && !engineWasActive )
            {
                discardNextClick = true;
            }

            bool doubleClickedThisFrame = false;

            mouseState = Mouse.GetState();
            keyboardState = Keyboard.GetState();
            // Maps each event kind already fired this frame to the button that fired it.
            Dictionary<MouseEvent, MouseButton> l_handledThisFrame = new Dictionary<MouseEvent, MouseButton>();

            // Only left-button press edges are timed. With a 0.5 s window, presses at 10.0 s and
            // 10.3 s set doubleClickedThisFrame on the second; a third press at 10.6 s starts a
            // new pair, because lastClickTime was reset to zero.
            if (mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released)
            {
                if ((totalGameTime - lastClickTime) <= doubleClickTime)
                {
                    doubleClickedThisFrame = true;
                    lastClickTime = TimeSpan.Zero;
                }
                else
                {
                    lastClickTime = totalGameTime;
                }
            }

            bool result;
            foreach ( MouseCombination combi in registeredButtons.Keys )
            {
                result = false;
                switch ( registeredButtons[combi].Event )
                {
                    case MouseEvent.CLICK_DOWN: result = CombiClickDown( combi );
                        break;
                    case MouseEvent.CLICK_UP: result = CombiClickUp( combi );
                        break;
                    case MouseEvent.HOLD_DOWN: result = CombiHoldDown( combi );
                        break;
                    case MouseEvent.HOLD_UP: result = CombiHoldUp( combi );
                        break;
                    case MouseEvent.SCROLL: result = CombiScroll( combi );
                        break;
                    case MouseEvent.SCROLL_DOWN: result = CombiScrollDown( combi );
                        break;
                    case MouseEvent.SCROLL_UP: result = CombiScrollUp( combi );
                        break;
                    // DOUBLE_CLICK ignores the bound button and modifiers, so any combination of
                    // that kind fires on a left double click.
                    case MouseEvent.DOUBLE_CLICK: result = doubleClickedThisFrame;
                        break;
                }

                if ( result )
                {
                    // CursorType 0 matches every cursor index. The check below lets an event kind
                    // fire again in the same frame only for a different button, and never for the
                    // three scroll kinds: with Shift held, both a plain LEFT CLICK_DOWN and a
                    // Shift LEFT CLICK_DOWN match, but only the first one enumerated runs.
                    if ( combi.CursorType == cursorIndex || combi.CursorType == 0 )
                    {
                        // Prevent double execute of the same event when more than one mouse button is bound, e.g. L and R are both bound together to scroll
                        if ( !l_handledThisFrame.Keys.Contains( registeredButtons[combi].Event ) || ( ( l_handledThisFrame[registeredButtons[combi].Event] != combi.Button && registeredButtons[combi].Event != MouseEvent.SCROLL_DOWN && registeredButtons[combi].Event != MouseEvent.SCROLL_UP && registeredButtons[combi].Event != MouseEvent.SCROLL ) ) )
                        {
                            // While discardNextClick is set, the match is swallowed without being
                            // recorded, and noCallbacksFound then clears the flag after the loop.
                            if ( !discardNextClick )
                            {
                                // The scroll change is computed for every fired combination, not
                                // only for scroll ones.
                                registeredButtons[combi].Callback( totalGameTime, combi, new MouseInfo( mouseState.ScrollWheelValue - lastMouseState.ScrollWheelValue, mouseState.X, mouseState.Y ) );
                                l_handledThisFrame[registeredButtons[combi].Event] = combi.Button;
                            }
                            else
                            {
                                noCallbacksFound = true;
                            }
                        }
                    }
                }
                if ( result && registeredButtons[combi].Event == MouseEvent.NONE )
                {
                    noCallbacksFound = true;
                }
            }

            // This must run after the loop, because CombiClickDown reads the held flags from the
            // previous frame; refreshing them earlier would hide the press.
            SetHeldDown();

            lastMouseState = mouseState;
            engineWasActive = isActive;

            // Clearing the flag only here means every match in the swallowing frame is discarded,
            // not just the first one.
            if ( noCallbacksFound )
            {
                discardNextClick = false;
            }
        }

        private void SetHeldDown()
        {
            isHeldDown[MouseButton.LEFT] = CombiHoldDown( new MouseCombination( MouseButton.LEFT, 0, false, false, MouseEvent.NONE ) );
            isHeldDown[MouseButton.MIDDLE] = CombiHoldDown( new MouseCombination( MouseButton.MIDDLE, 0, false, false, MouseEvent.NONE ) );
            isHeldDown[MouseButton.RIGHT] = CombiHoldDown( new MouseCombination( MouseButton.RIGHT, 0, false, false, MouseEvent.NONE ) );
        }

        /// <summary>
        /// Fires once per press, on the second consecutive pressed frame. On the first,
        /// lastMouseState is still released; on the second, isHeldDown is still false; after that,
        /// SetHeldDown has set it true.
        /// </summary>
        private bool CombiClickDown( MouseCombination combi )
        {
            if ( combi.Button == MouseButton.LEFT )
            {
                return mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Pressed && !isHeldDown[MouseButton.LEFT] && CheckShift( combi.Shift ) && CheckControl( combi.Control );
            }
            else
            {
                if ( combi.Button == MouseButton.RIGHT )
                {
                    return mouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Pressed && !isHeldDown[MouseButton.RIGHT] && CheckShift( combi.Shift ) && CheckControl( combi.Control );
                }
            }
            return false;
        }

        /// <summary>
        /// True on the first released frame after a press, so it fires once per release.
        /// </summary>
        private bool CombiClickUp( MouseCombination combi )
        {
            if ( combi.Button == MouseButton.LEFT )
            {
                return mouseState.LeftButton == ButtonState.Released && lastMouseState.LeftButton == ButtonState.Pressed && CheckShift( combi.Shift ) && CheckControl( combi.Control );
            }
            else
            {
                if ( combi.Button == MouseButton.RIGHT )
                {
                    return mouseState.RightButton == ButtonState.Released && lastMouseState.RightButton == ButtonState.Pressed && CheckShift( combi.Shift ) && CheckControl( combi.Control );
                }
            }
            return false;
        }

        /// <summary>
        /// True on every frame of a press after the first; SetHeldDown also uses it, with no
        /// modifiers required, to fill isHeldDown.
        /// </summary>
        private bool CombiHoldDown( MouseCombination combi )
        {
            if ( combi.Button == MouseButton.LEFT )
            {
                return mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Pressed && CheckShift( combi.Shift ) && CheckControl( combi.Control );
            }
            else
            {
                if ( combi.Button == MouseButton.RIGHT )
                {
                    return mouseState.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Pressed && CheckShift( combi.Shift ) && CheckControl( combi.Control );
                }
            }
            return false;
        }

        /// <summary>
        /// True on each frame the button was released both now and in the last frame, which
        /// includes idle frames.
        /// </summary>
        private bool CombiHoldUp( MouseCombination combi )
        {
            if ( combi.Button == MouseButton.LEFT )
            {
                return mouseState.LeftButton == ButtonState.Released && lastMouseState.LeftButton == ButtonState.Released && CheckShift( combi.Shift ) && CheckControl( combi.Control );
            }
            else
            {
                if ( combi.Button == MouseButton.RIGHT )
                {
                    return mouseState.RightButton == ButtonState.Released && lastMouseState.RightButton == ButtonState.Released && CheckShift( combi.Shift ) && CheckControl( combi.Control );
                }
            }
            return false;
        }

        /// <summary>
        /// ScrollWheelValue is cumulative, so these tests compare it across frames: this one fires
        /// on any change, CombiScrollDown on a rise and CombiScrollUp on a fall.
        /// </summary>
        private bool CombiScroll( MouseCombination combi )
        {
            return mouseState.ScrollWheelValue != lastMouseState.ScrollWheelValue && CheckShift( combi.Shift ) && CheckControl( combi.Control );
        }

        private bool CombiScrollDown( MouseCombination combi )
        {
            return mouseState.ScrollWheelValue > lastMouseState.ScrollWheelValue && CheckShift( combi.Shift ) && CheckControl( combi.Control );
        }

        private bool CombiScrollUp( MouseCombination combi )
        {
            return mouseState.ScrollWheelValue < lastMouseState.ScrollWheelValue && CheckShift( combi.Shift ) && CheckControl( combi.Control );
        }

        /// <summary>
        /// A false requirement always passes, so a binding without Shift still fires while Shift is
        /// held; a true one needs either Shift key down in this frame's keyboard state.
        /// </summary>
        public bool CheckShift( bool shift )
        {
            if ( !shift )
            {
                return true;
            }
            else
            {
                return shift == ( keyboardState.IsKeyDown( Keys.LeftShift ) || keyboardState.IsKeyDown( Keys.RightShift ) );
            }
        }

        /// <summary>
        /// Applies the same rule to Control, with either Control key.
        /// </summary>
        public bool CheckControl( bool control )
        {
            if ( !control )
            {
                return true;
            }
            else
            {
                return control == ( keyboardState.IsKeyDown( Keys.LeftControl ) || keyboardState.IsKeyDown( Keys.RightControl ) );
            }
        }
    }
}
