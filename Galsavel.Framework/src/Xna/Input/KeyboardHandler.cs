/*
 * Dispatches keyboard input to registered callbacks once per frame. Bindings are kept in a table
 * keyed by the full key combination, and cheat sequences in a second table. Bind, Unbind,
 * RegisterCode and UnregisterCode edit these tables. HandleEvents takes a new keyboard snapshot,
 * tests every binding against it and the previous snapshot, then passes both snapshots to every
 * cheat. Edge-triggered events depend on the previous snapshot, which only HandleEvents replaces
 * at the end of each active call, so it should run exactly once per frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galsavel.Framework.Xna.Input
{
    /// <summary>
    /// Handles keyboard events while registering callbacks.
    /// </summary>
    public class KeyboardHandler
    {
        /// <summary>
        /// Current state of keyboard.
        /// </summary>
        KeyboardState keyboardState;
        /// <summary>
        /// The last known state of the keyboard.
        /// </summary>
        KeyboardState lastKeyboardState;

        /// <summary>
        /// Holds one registration per combination; because the key includes the event kind, the
        /// same key can carry separate TAP_DOWN and HOLD_DOWN callbacks.
        /// </summary>
        Dictionary<KeyCombination, KeyboardRegistration> registeredKeys = new Dictionary<KeyCombination, KeyboardRegistration>();
        /// <summary>
        /// Keyed by the CheatCode (its letters and type); each value holds that code together with
        /// its callback.
        /// </summary>
        Dictionary<CheatCode, CheatRegistration> registeredCheats = new Dictionary<CheatCode, CheatRegistration>();

        /// <summary>
        /// Creates a new instance of the KeyboardHandler.
        /// </summary>
        public KeyboardHandler()
        {
        }

        /// <summary>
        /// Binds a new key combination to call the specified callback.
        /// </summary>
        /// <param name="key">Key which triggers the callback.</param>
        /// <param name="cursorType">Cursor type for this key combination.</param> 
        /// <param name="kbEvent">Type of key press event which triggers the callback.</param>
        /// <param name="callback">Method to be called when the key combination is triggered.</param>
        public void Bind(Keys key, int cursorType, KeyboardEvent kbEvent, KeyboardCallback callback)
        {
            // Overload for bindings that require neither Shift nor Control.
            Bind(key, cursorType, kbEvent, false, false, callback);
        }

        /// <summary>
        /// Binds a new key combination to call the specified callback.
        /// </summary>
        /// <param name="key">Key which triggers the callback.</param>
        /// <param name="cursorType">Cursor type for this key combination.</param> 
        /// <param name="kbEvent">Type of key press event which triggers the callback.</param>
        /// <param name="shift">True if shift needs to be pressed for the key combination.</param>
        /// <param name="control">True if control needs to be pressed for the key combination.</param>
        /// <param name="callback">Method to be called when the key combination is triggered.</param>
        public void Bind(Keys key, int cursorType, KeyboardEvent kbEvent, bool shift, bool control, KeyboardCallback callback)
        {
            KeyCombination combi = CombiFrom(key, cursorType, shift, control, kbEvent);
            
            // Binding a combination that already exists only logs a warning; the assignment below
            // then replaces the earlier callback, so each combination has at most one callback.
            if (registeredKeys.ContainsKey(combi))
            {
                Dev.WriteLine(IO.LogType.Warning, "Key combination '{0}' rebound without being unbound first!", combi);
            }

            registeredKeys[combi] = new KeyboardRegistration(kbEvent, callback);
        }

        /// <summary>
        /// Unbinds a key press event from calling the specified callback.
        /// </summary>
        /// <param name="key">Key which triggers the callback.</param>
        /// <param name="cursorType">Cursor type to check for when calling the callback.</param>
        /// <param name="kbEvent">Type of key press event which triggers the callback.</param>
        /// <param name="shift">True if SHIFT should be pressed for the key combination.</param>
        /// <param name="control">True if CONTROL should be pressed for the key combination.</param>
        public void Unbind(Keys key, int cursorType, KeyboardEvent kbEvent, bool shift = false, bool control = false)
        {
            KeyCombination combi = CombiFrom(key, cursorType, shift, control, kbEvent);

            // Unbinding an unknown combination logs a warning and returns without changes; all
            // five values, including the modifier flags, must match those given to Bind.
            if (!registeredKeys.ContainsKey(combi))
            {
                Dev.WriteLine(IO.LogType.Warning, "Key combination '{0}' unbound without being bound first!", combi);
                return;
            }

            registeredKeys.Remove(combi);
        }

        public void RegisterCode(string code, Cheats cheatType, CheatCallback callback)
        {
            // Builds a new CheatCode from the letters, with its progress starting at the first
            // letter.
            RegisterCode(new CheatCode(code, cheatType), callback);
        }

        public void RegisterCode(CheatCode code, CheatCallback callback)
        {
            // Both branches store the same registration; a code already present only adds a
            // warning.
            if (!registeredCheats.ContainsKey(code))
            {
                registeredCheats[code] = new CheatRegistration(code, callback);
            }
            else
            {
                Dev.WriteLine(IO.LogType.Warning, "Cheat code '{0}' already registered!", code.Code);
                registeredCheats[code] = new CheatRegistration(code, callback); //we still override it though
            }
        }

        public void UnregisterCode(string code, Cheats cheatType)
        {
            UnregisterCode(new CheatCode(code, cheatType));
        }

        public void UnregisterCode(CheatCode code)
        {
            // Unregistering a code that is absent logs a warning and returns.
            if (!registeredCheats.ContainsKey(code))
            {
                Dev.WriteLine(IO.LogType.Warning, "Cheat code '{0}' not found to unregister!", code.Code);
                return;
            }

            registeredCheats.Remove(code);
        }

        private KeyCombination CombiFrom(Keys key, int cursorType, bool shift, bool control, KeyboardEvent kbEvent)
        {
            return new KeyCombination(key, cursorType, shift, control, kbEvent);
        }

        /// <summary>
        /// Checks for registered key combinations and calls the registered callbacks
        /// accordingly.
        /// </summary>
        /// <param name="totalGameTime">Game total gamse time.</param>
        /// <param name="cursorIndex">Current cursor selected.</param>
        public void HandleEvents(TimeSpan totalGameTime, int cursorIndex, bool isActive)
        {
            // While the window is inactive nothing is read or called, and lastKeyboardState keeps
            // the snapshot from the last active frame. For example, a key held in that frame and
            // released while inactive produces a TAP_UP on the first active frame afterwards.
            if (!isActive) return;

            // Taken once per call so that every binding and every cheat sees the same key state
            // for this frame.
            keyboardState = GetKeyboardState();
            // Records the combinations already invoked in this pass, so each combination is called
            // at most once per HandleEvents call.
            List<KeyCombination> calledCombis = new List<KeyCombination>();

            // A copy, since a callback may bind or unbind keys; one unbound on the way is skipped.
            foreach (KeyCombination combi in new List<KeyCombination>(registeredKeys.Keys))
            {
                if (!registeredKeys.ContainsKey(combi))
                    continue;
                bool combiPressed = false;

                // The registered event kind selects the test; any other value never fires.
                switch (registeredKeys[combi].Event)
                {
                    case KeyboardEvent.TAP_DOWN:
                        combiPressed = CombiTapDown(combi);
                        break;

                    case KeyboardEvent.TAP_UP:
                        combiPressed = CombiTapUp(combi);
                        break;

                    case KeyboardEvent.HOLD_DOWN:
                        combiPressed = CombiHoldDown(combi);
                        break;

                    case KeyboardEvent.HOLD_UP:
                        combiPressed = CombiHoldUp(combi);
                        break;

                    default:
                        combiPressed = false;
                        break;
                }

                if (combiPressed && !calledCombis.Contains(combi))
                {
                    // Cursor type 0 fires whatever cursor is current; otherwise it must equal
                    // cursorIndex, so a binding for cursor 3 is ignored while cursor 1 is
                    // selected.
                    if (combi.CursorType == cursorIndex || combi.CursorType == 0)
                    {
                        // The callback receives the game time and the matching combination, so one
                        // method can serve several bindings.
                        registeredKeys[combi].Callback(totalGameTime, combi);
                        calledCombis.Add(combi);
                    }
                }
            }

            foreach (CheatCode cheat in new List<CheatCode>(registeredCheats.Keys)) // don't really support cursor-specific cheats, only general ones
            {
                // Every cheat is checked on every active frame regardless of cursor, and each
                // advances its own progress independently of the others.
                if(cheat.Check(keyboardState, lastKeyboardState) && registeredCheats.ContainsKey(cheat)) registeredCheats[cheat].Callback(totalGameTime, cheat);
            }

            // Stored last so that the next call's edge tests compare against this frame.
            lastKeyboardState = keyboardState;
        }

        /// <summary>
        /// Checks whether conditions for a particular TAP_DOWN keyboard event are met and returns the result
        /// as boolean.
        /// </summary>
        /// <param name="combi">KeyCombination of the registered key to call.</param>
        private bool CombiTapDown(KeyCombination combi)
        {
            // Fires only on the frame the key goes from up to down; across frames F1 up, F2 down,
            // F3 down it fires at F2 alone.
            return keyboardState.IsKeyDown(combi.Key)
                && !lastKeyboardState.IsKeyDown(combi.Key)
                && CheckShift(combi.Shift)
                && CheckControl(combi.Control);
        }

        /// <summary>
        /// Checks whether conditions for a particular TAP_UP keyboard event are met and returns the result
        /// as boolean.
        /// </summary>
        /// <param name="combi">KeyCombination of the registered key to call.</param>
        private bool CombiTapUp(KeyCombination combi)
        {
            // Fires only on the frame the key is released, the mirror of CombiTapDown.
            return keyboardState.IsKeyUp(combi.Key)
                && !lastKeyboardState.IsKeyUp(combi.Key)
                && CheckShift(combi.Shift)
                && CheckControl(combi.Control);
        }

        /// <summary>
        /// Checks whether conditions for a particular HOLD_DOWN keyboard event are met and returns the result
        /// as boolean.
        /// </summary>
        /// <param name="combi">KeyCombination of the registered key to call.</param>
        private bool CombiHoldDown(KeyCombination combi)
        {
            // Fires on every frame while the key stays down, so the callback repeats at the frame
            // rate.
            return keyboardState.IsKeyDown(combi.Key)
                && CheckShift(combi.Shift)
                && CheckControl(combi.Control);
        }

        /// <summary>
        /// Checks whether conditions for a particular HOLD_UP keyboard event are met and returns the result
        /// as boolean.
        /// </summary>
        /// <param name="combi">KeyCombination of the registered key to call.</param>
        private bool CombiHoldUp(KeyCombination combi)
        {
            // Fires on every frame the key is up, including frames in which it was never pressed
            // at all.
            return keyboardState.IsKeyUp(combi.Key)
                && CheckShift(combi.Shift)
                && CheckControl(combi.Control);
        }

        /// <summary>
        /// Checks whether SHIFT should be pressed (or 'checked') for the current iteration and returns the
        /// result as boolean.
        /// </summary>
        /// <param name="shift">State of SHIFT, supplied from the KeyCombination we're currently checking.</param>
        public bool CheckShift(bool shift)
        {
            // A binding that does not require Shift passes whether Shift is held or not, so a
            // plain S binding also fires for Shift+S.
            if (!shift) return true;

            // Either Shift key satisfies the requirement.
            return shift == (keyboardState.IsKeyDown(Keys.LeftShift) || keyboardState.IsKeyDown(Keys.RightShift));
        }

        /// <summary>
        /// Checks whether CONTROL should be pressed (or 'checked') for the current iteration and returns the
        /// result as boolean.
        /// </summary>
        /// <param name="control">State of CONTROL, supplied from the KeyCombination we're currently checking.</param>
        public bool CheckControl(bool control)
        {
            // As with Shift, a binding without the Control flag ignores the Control keys entirely.
            if (!control) return true;

            return control == (keyboardState.IsKeyDown(Keys.LeftControl) || keyboardState.IsKeyDown(Keys.RightControl));
        }

        private KeyboardState GetKeyboardState()
        {
            Keys[] pressedKeys = Keyboard.GetState().GetPressedKeys();

            // Builds a fresh KeyboardState from the list of currently pressed keys.
            return new KeyboardState(pressedKeys);
        }

        /// <summary>
        /// KeyboardState for the current iteration of the game.
        /// </summary>
        public KeyboardState KeyboardState { get { return keyboardState; } }
    }
}
