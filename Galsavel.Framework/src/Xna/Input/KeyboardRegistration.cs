/*
 * Pairs the event kind of a binding with the callback to invoke, forming the value stored against
 * each KeyCombination in the handler's table; the handler reads Event to choose how to test the
 * key and then calls Callback.
 */
namespace Galsavel.Framework.Xna.Input
{
    /// <summary>
    /// Represents a keyboard registered key combination in a dictionary.
    /// </summary>
    public struct KeyboardRegistration
    {
        public KeyboardEvent Event;
        public KeyboardCallback Callback;

        /// <summary>
        /// Initializes a new KeyboardRegistration with the specified KeyboardEvent and KeyboardCallback.
        /// </summary>
        /// <param name="kbevent">The keyboard event that triggers the callback.</param>
        /// <param name="callback">Method to be called when the keyboard event has triggered.</param>
        public KeyboardRegistration(KeyboardEvent kbevent, KeyboardCallback callback)
        {
            Event = kbevent;
            Callback = callback;
        }
    }
}
