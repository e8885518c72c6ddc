// Stands in for XNA 4.0's Keyboard, KeyboardState, Mouse, MouseState and ButtonState. The states
// come from InputFeed, the one entry point that the game window (and tests) feed.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys)
        {
            pressed = keys == null ? new Keys[0] : keys.Distinct().ToArray();
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && System.Array.IndexOf(pressed, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        public Keys[] GetPressedKeys()
        {
            return pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
        }
    }

    public struct MouseState
    {
        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton,
            ButtonState xButton1, ButtonState xButton2)
            : this()
        {
            X = x;
            Y = y;
            ScrollWheelValue = scrollWheel;
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int ScrollWheelValue { get; private set; }
        public ButtonState LeftButton { get; private set; }
        public ButtonState MiddleButton { get; private set; }
        public ButtonState RightButton { get; private set; }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return InputFeed.GetKeyboardState();
        }
    }

    public static class Mouse
    {
        public static MouseState GetState()
        {
            return InputFeed.GetMouseState();
        }
    }

    /// <summary>
    /// The stand-in's input entry point: the game window calls it from its key and mouse events,
    /// and tests may call it the same way. Keyboard.GetState and Mouse.GetState read what it holds.
    /// </summary>
    public static class InputFeed
    {
        private static readonly object sync = new object();
        private static readonly HashSet<Keys> keys = new HashSet<Keys>();
        private static int x, y, wheel;
        private static ButtonState left, middle, right;

        public static void KeyDown(Keys key)
        {
            lock (sync) keys.Add(key);
        }

        public static void KeyUp(Keys key)
        {
            lock (sync) keys.Remove(key);
        }

        /// <summary>Moves the cursor to (x, y) in the window's client area.</summary>
        public static void MouseMove(int x, int y)
        {
            lock (sync)
            {
                InputFeed.x = x;
                InputFeed.y = y;
            }
        }

        public static void MouseButton(System.Windows.Forms.MouseButtons button, bool pressed)
        {
            ButtonState state = pressed ? ButtonState.Pressed : ButtonState.Released;
            lock (sync)
            {
                if (button == System.Windows.Forms.MouseButtons.Left) left = state;
                else if (button == System.Windows.Forms.MouseButtons.Middle) middle = state;
                else if (button == System.Windows.Forms.MouseButtons.Right) right = state;
            }
        }

        /// <summary>Turns the wheel by delta (120 a notch, positive away from the user).</summary>
        public static void MouseWheel(int delta)
        {
            lock (sync) wheel += delta;
        }

        /// <summary>Releases every key and button and puts the cursor and wheel back at 0.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                keys.Clear();
                x = y = wheel = 0;
                left = middle = right = ButtonState.Released;
            }
        }

        internal static KeyboardState GetKeyboardState()
        {
            lock (sync) return new KeyboardState(keys.ToArray());
        }

        internal static MouseState GetMouseState()
        {
            lock (sync) return new MouseState(x, y, wheel, left, middle, right, ButtonState.Released, ButtonState.Released);
        }
    }
}
