/*
 * Tracks progress through one letter sequence typed on the keyboard. The position advances each
 * time the next expected letter is released and drops back to the start when any other letter is
 * released. Check must receive the current and previous keyboard snapshots once per frame, and it
 * returns true on the call that completes the last letter. The call after that starts again from
 * the first letter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace Galsavel.Framework.Xna.Input
{
    public class CheatCode
    {
        /// <summary>
        /// Only releasing one of these letters counts as a wrong entry; releasing digits or other
        /// keys leaves the progress as it is.
        /// </summary>
        private static Keys[] keysToCheck = new Keys[] { Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F,
            Keys.G, Keys.H, Keys.I, Keys.J, Keys.K, Keys.L, Keys.M, Keys.N, Keys.O,
            Keys.P, Keys.Q, Keys.R, Keys.S, Keys.T, Keys.U, Keys.V, Keys.W, Keys.X, Keys.Y, Keys.Z };

        /// <summary>
        /// Position of the next expected letter in Code, from 0 up to Code.Length.
        /// </summary>
        private int index = 0;

        public string Code { get; private set; }
        public Cheats Type { get; private set; }

        public CheatCode(string code, Cheats cheatType)
        {
            Code = code.ToUpper();
            Type = cheatType;
        }

        public bool Check(KeyboardState keyboard, KeyboardState lastState)
        {
            if (index >= Code.Length) index = 0; // emergency reset

            string keyStr = Code[index].ToString();
            Keys key;

            try
            {
                // Enum.Parse maps the single character to a Keys member by name, so "A" becomes
                // Keys.A; a character with no such member, such as a space, throws and is logged
                // in the catch below with the progress unchanged.
                key = (Keys)Enum.Parse(typeof(Keys), keyStr);

                // A digit parses as a numeric value instead of by name; when that value names no
                // key, the call logs a warning and returns false without advancing.
                if (!Enum.IsDefined(typeof(Keys), key) && !key.ToString().Contains(","))
                {
                    Dev.WriteLine(IO.LogType.Warning, "{0} in code '{1}' is not an underlying value of the Keys enumeration.", keyStr, Code);
                    return false;
                }

                // A key counts as pressed on the frame it goes from down to up, so holding a
                // letter down advances the position only once.
                if (KeyPressed(key, keyboard, lastState))
                {
                    index++;
                }
                else
                {
                    foreach (var k in keysToCheck)
                    {
                        if (KeyPressed(k, keyboard, lastState))
                        {
                            // For code "ABC", typing A, B, X leaves index at 0, so the whole
                            // sequence must be typed again from A.
                            index = 0;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                Dev.WriteLine(IO.LogType.Error, "'{0}' in code '{1}' is not a member of the Keys enumeration!", keyStr, Code);
            }

            if (index == Code.Length)
            {
                return true;
            }

            return false;
        }

        private bool KeyPressed(Keys key, KeyboardState keyboard, KeyboardState lastState)
        {
            return keyboard.IsKeyUp(key) && lastState.IsKeyDown(key);
        }

        public override bool Equals(object obj)
        {
            CheatCode other = obj as CheatCode;
            return other != null && other.Code == Code && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode() ^ Type.GetHashCode();
        }

        public override string ToString()
        {
            string txt = GetType().Name;

            if (!string.IsNullOrEmpty(Code)) txt += ":" + Code;

            return txt;
        }
    }
}
