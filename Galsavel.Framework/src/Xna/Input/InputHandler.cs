/*
 * Routes mouse and keyboard bindings through one table, keyed by the full input combination:
 * button or key, cursor type, Shift, Control and event. Bind stores the caller's callback here and
 * registers this class's own MouseInput or KeyboardInput with the matching device handler. When
 * that handler reports input, the combination is rebuilt and looked up to find the caller's
 * callback, which works only because the rebuilt key equals, field by field, the one made at Bind
 * time. Keyboard callbacks get null where mouse callbacks get position and scroll info.
 */
namespace Galsavel.Framework.Xna.Input
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Holds either a mouse button or a key, with the other left null; a default value holds
    /// neither and prints "None".
    /// </summary>
    public struct ButtonOrKey
    {
        private MouseButton? button;
        private Keys? key;

        public ButtonOrKey( MouseButton button )
        {
            key = null;
            this.button = button;
        }

        public ButtonOrKey( Keys key )
        {
            this.key = key;
            button = null;
        }

        public override string ToString()
        {
            return ( key != null ? key.ToString() : ( button != null ? button.ToString() : "None" ) );
        }

        public MouseButton Button
        {
            // A key-based value reports MouseButton.NONE here, just as Key reports Keys.None for a
            // button-based one.
            get { return button != null ? (MouseButton)button : MouseButton.NONE; }
        }

        public Keys Key
        {
            get { return key != null ? (Keys)key : Keys.None; }
        }
    }

    /// <summary>
    /// Has the same either-or shape as ButtonOrKey, for the mouse or keyboard event kind; Mouse and
    /// Key hand back the nullable values as they are.
    /// </summary>
    public struct InputEvent
    {
        private MouseEvent? mouse;
        private KeyboardEvent? keyboard;

        public InputEvent( MouseEvent mouse )
        {
            keyboard = null;
            this.mouse = mouse;
        }

        public InputEvent( KeyboardEvent keyboard )
        {
            this.keyboard = keyboard;
            mouse = null;
        }

        public override string ToString()
        {
            return ( keyboard != null ? keyboard.ToString() : ( mouse != null ? mouse.ToString() : "None" ) );
        }

        public MouseEvent? Mouse
        {
            get { return mouse; }
        }

        public KeyboardEvent? Key
        {
            get { return keyboard; }
        }
    }

    /// <summary>
    /// Serves as a dictionary key under default struct equality, so two combinations match only
    /// when every field agrees, nested either-or values included.
    /// </summary>
    public struct InputCombination
    {
        public ButtonOrKey Input;
        /// <summary>
        /// 0 acts as a wildcard in MouseHandler, matching any cursor index.
        /// </summary>
        public int CursorType;
        public bool Shift;
        public bool Control;
        public InputEvent Event;

        public InputCombination( ButtonOrKey input, int cursorType, bool shift, bool control, InputEvent inputEvent )
        {
            Input = input;
            CursorType = cursorType;
            Shift = shift;
            Control = control;
            Event = inputEvent;
        }

        /// <summary>
        /// Copies the fields MouseHandler reports back, so the result equals the key that Bind
        /// stored.
        /// </summary>
        public InputCombination( MouseCombination combi )
        {
            Input = new ButtonOrKey( combi.Button );
            CursorType = combi.CursorType;
            Shift = combi.Shift;
            Control = combi.Control;
            Event = new InputEvent( combi.Event );
        }

        public InputCombination( KeyCombination combi )
        {
            Input = new ButtonOrKey( combi.Key );
            CursorType = combi.CursorType;
            Shift = combi.Shift;
            Control = combi.Control;
            Event = new InputEvent( combi.Event );
        }

        public override string ToString()
        {
            return CursorType + " " + ( Shift ? "SHIFT " : "" ) + ( Control ? "CONTROL " : "" ) + Input.ToString() + " (" + Event.ToString() + ")";
        }
    }

    /// <summary>
    /// Event is kept beside the callback, but lookups here go by the combination key alone.
    /// </summary>
    public struct InputRegistration
    {
        public InputEvent Event;
        public InputCallback Callback;

        public InputRegistration( InputEvent inputEvent, InputCallback callback )
        {
            Event = inputEvent;
            Callback = callback;
        }
    }

    public class InputHandler
    {
        private KeyboardHandler kbHandler;
        private MouseHandler mouseHandler;
        /// <summary>
        /// Mouse and keyboard entries share this table; ButtonOrKey and InputEvent keep the two
        /// kinds from colliding.
        /// </summary>
        private Dictionary<InputCombination, InputRegistration> registeredEvents;

        public InputHandler( TimeSpan doubleClickTime )
        {
            registeredEvents = new Dictionary<InputCombination, InputRegistration>();
            kbHandler = new KeyboardHandler();
            mouseHandler = new MouseHandler( doubleClickTime );
        }

        public void Bind( MouseButton button, int cursorType, MouseEvent mouseEvent, InputCallback callback, bool shift = false, bool control = false )
        {
            // Binding the same combination a second time logs a warning and replaces the callback;
            // MouseHandler then logs its own warning for its table as well.
            if ( registeredEvents.ContainsKey( new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) ) ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Input combination '{0}' rebound without being unbound first!", new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) ) );
            }
            registeredEvents[new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) )] = new InputRegistration( new InputEvent( mouseEvent ), callback );
            mouseHandler.Bind( button, cursorType, mouseEvent, shift, control, MouseInput );
        }

        public void Unbind( MouseButton button, int cursorType, MouseEvent mouseEvent, bool shift = false, bool control = false )
        {
            // Unbinding a combination that is not present only logs a warning and returns, leaving
            // the device handler untouched.
            if ( !registeredEvents.ContainsKey( new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) ) ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Input combination '{0}' unbound without being bound first!", new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) ) );
                return;
            }
            registeredEvents.Remove( new InputCombination( new ButtonOrKey( button ), cursorType, shift, control, new InputEvent( mouseEvent ) ) );
            mouseHandler.Unbind( button, cursorType, mouseEvent, shift, control );
        }

        /// <summary>
        /// Follows the same flow as the mouse Bind, with KeyboardHandler receiving KeyboardInput as
        /// its callback.
        /// </summary>
        public void Bind( Keys key, int cursorType, KeyboardEvent kbEvent, InputCallback callback, bool shift = false, bool control = false )
        {
            if ( registeredEvents.ContainsKey( new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) ) ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Input combination '{0}' rebound without being unbound first!", new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) ) );
            }
            registeredEvents[new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) )] = new InputRegistration( new InputEvent( kbEvent ), callback );
            kbHandler.Bind( key, cursorType, kbEvent, shift, control, KeyboardInput );
        }

        public void Unbind( Keys key, int cursorType, KeyboardEvent kbEvent, bool shift = false, bool control = false )
        {
            if ( !registeredEvents.ContainsKey( new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) ) ) )
            {
                Dev.WriteLine( IO.LogType.Warning, "Input combination '{0}' unbound without being bound first!", new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) ) );
                return;
            }
            registeredEvents.Remove( new InputCombination( new ButtonOrKey( key ), cursorType, shift, control, new InputEvent( kbEvent ) ) );
            kbHandler.Unbind( key, cursorType, kbEvent, shift, control );
        }

        /// <summary>
        /// MouseHandler calls this for each combination it fires; the caller's callback gets the
        /// InputCombination rather than the mouse-only one.
        /// </summary>
        private void MouseInput( TimeSpan totalGameTime, MouseCombination mouse, MouseInfo info )
        {
            InputCombination combi = new InputCombination( mouse );
            if ( registeredEvents.ContainsKey( combi ) )
            {
                registeredEvents[combi].Callback( totalGameTime, combi, info );
                return;
            }
            // The input is dropped after this warning, and no callback runs.
            Dev.WriteLine( IO.LogType.Warning, "Received mouse input '" + combi + "' but InputHandler has no corresponding registered event." );
        }

        private void KeyboardInput( TimeSpan totalGameTime, KeyCombination keyboard )
        {
            InputCombination combi = new InputCombination( keyboard );
            if ( registeredEvents.ContainsKey( combi ) )
            {
                // Keyboard input carries no mouse info, so null is passed in its place.
                registeredEvents[combi].Callback( totalGameTime, combi, null );
                return;
            }
            Dev.WriteLine( IO.LogType.Warning, "Received keyboard input '" + combi + "' but InputHandler has no corresponding registered event." );
        }

        /// <summary>
        /// InputHandler has no per-frame method of its own; input reaches the callbacks only when
        /// the owner drives these handlers, for example by calling Mouse.HandleEvents each frame.
        /// </summary>
        public KeyboardHandler Keyboard
        {
            get { return kbHandler; }
        }

        public MouseHandler Mouse
        {
            get { return mouseHandler; }
        }
    }
}
