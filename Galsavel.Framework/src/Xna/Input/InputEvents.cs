/*
 * Declares the handler signatures for input events; each handler gets the total game time when it
 * fires plus the matched input, cheat or mouse data.
 */
using System;

namespace Galsavel.Framework.Xna.Input
{
  public delegate void InputCallback(TimeSpan totalGameTime, InputCombination input, object info);

  public delegate void CheatCallback(TimeSpan totalGameTime, CheatCode cheat);

  public delegate void KeyboardCallback(TimeSpan totalGameTime, KeyCombination keyboard);

  public delegate void MouseCallback(TimeSpan totalGameTime, MouseCombination mouse, MouseInfo info);
}
