/*
 * Holds the five values that identify one keyboard binding: the key, the cursor type, the Shift
 * and Control requirements, and the event kind. It is a struct with no equality of its own, so two
 * instances compare equal only when all five fields match. This is what lets it serve as the
 * lookup key in the handler's binding table, where bindings that differ only in event kind are
 * stored separately.
 */
using Microsoft.Xna.Framework.Input;

namespace Galsavel.Framework.Xna.Input
{
    /// <summary>
    /// Represents a combination of keyboard events.
    /// </summary>
    public struct KeyCombination
    {
        /// <summary>
        /// Gets or sets the key to check for the key combination.
        /// </summary>
        public Keys Key;

        /// <summary>
        /// Gets or sets the cursor type to call the key combination for. A type of zero calls it for any cursor (including 'none').
        /// </summary>
        public int CursorType;

        /// <summary>
        /// Gets or sets whether SHIFT should be pressed for the key combination.
        /// </summary>
        public bool Shift;

        /// <summary>
        /// Gets or sets whether CTRL should be pressed for the key combination.
        /// </summary>
        public bool Control;

        /// <summary>
        /// Gets or sets the type of keyboard event to register for.
        /// </summary>
        public KeyboardEvent Event;

        /// <summary>
        /// Initializes a new KeyCombination with the specified Key, CursorType, Shift, Control, and Event.
        /// </summary>
        /// <param name="key">Key to match.</param>
        /// <param name="cursorType">CursorType to match.</param>
        /// <param name="shift">Shift state to match.</param>
        /// <param name="control">Control state to match.</param>
        /// <param name="kbEvent">KeyboardEvent to match.</param>
        public KeyCombination(Keys key, int cursorType, bool shift, bool control, KeyboardEvent kbEvent)
        {
            Key = key;
            CursorType = cursorType;
            Shift = shift;
            Control = control;
            Event = kbEvent;
        }

        public override string ToString()
        {
            // Used in log messages; cursor type 2 with Shift, key S and TAP_DOWN gives "2 SHIFT S
            // (TAP_DOWN)", and with neither modifier the key follows the cursor type after one
            // space.
            return CursorType.ToString() + " " + (Shift ? "SHIFT " : "") + (Control ? "CONTROL " : "") + Key.ToString() + " (" + Event.ToString() + ")";
        }
    }
}
