/*
 * Pairs a cheat sequence with the callback invoked when it completes; the string constructor
 * builds a fresh CheatCode, which upper-cases the letters, and passes it on to the other
 * constructor.
 */
namespace Galsavel.Framework.Xna.Input
{
    /// <summary>
    /// Represents a registered cheat code in a dictionary.
    /// </summary>
    public struct CheatRegistration
    {
        public CheatCode Code;
        public CheatCallback Callback;

        public CheatRegistration(string code, Cheats cheatType, CheatCallback callback)
            : this(new CheatCode(code, cheatType), callback)
        {
        }

        public CheatRegistration(CheatCode code, CheatCallback callback)
        {
            Code = code;
            Callback = callback;
        }
    }
}
