/*
 * Enumerates kinds of keyboard and mouse events, mouse buttons, cheats and input devices. Values
 * count up from zero, so NONE is the last value where present and shifts if a member is inserted
 * before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Galsavel.Framework.Xna.Input
{
  public enum KeyboardEvent : int
  {
    TAP_UP,
    TAP_DOWN,
    HOLD_UP,
    HOLD_DOWN,
    NONE
  }

  public enum MouseEvent : int
  {
    CLICK_UP,
    CLICK_DOWN,
    DOUBLE_CLICK,
    HOLD_UP,
    HOLD_DOWN,
    SCROLL,
    SCROLL_UP,
    SCROLL_DOWN,
    NONE
  }

  public enum MouseButton : int
  {
    LEFT,
    RIGHT,
    MIDDLE,
    NONE
  }

  public enum Cheats : int
  {
    INFINITEGOLD,
    GODMODE,
    SUPERSPEED
  }

  public enum InputType : int
  {
    KEYBOARD,
    MOUSE
  }
}
