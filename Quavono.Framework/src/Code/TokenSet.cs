/*
 * An ordered, indexable list of Token values that can carry a file name and can find balanced
 * delimiter pairs such as braces. Tokens come from Add, from a range copy of another set, or from
 * the explicit string cast, which runs CSharpTokenizer. MatchPair and SkipPair compare each token
 * by its string conversion against the start and stop texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavono.Framework.Code;

namespace Quavono.Framework.Code
{
    public class TokenSet : IEnumerable<Token>
    {
        private string FFile;
        private List<Token> FTokens = new List<Token>();

        public TokenSet(string file)
        {
            this.FFile = file;
        }

        public TokenSet()
        {
        }

        public static explicit operator TokenSet(string value)
        {
            return CSharpTokenizer.Tokenize(value);
        }

        /// <summary>
        /// Copies up to count tokens from start and stops at the end of set; for example, start 3
        /// with count 10 on a 5-token set copies tokens 3 and 4.
        /// </summary>
        public TokenSet(TokenSet set, int start, int count)
        {
            for (int i = start; (i < set.Count) && (i < count + start); i++)
            {
                FTokens.Add(set[i]);
            }
        }

        /// <summary>
        /// Expects index to be on an opening token and returns the distance to its matching stop,
        /// or -1 if the pair never balances; for "( a ( b ) )" from index 0 it returns 5.
        /// </summary>
        public int MatchPair(int index, string start, string stop)
        {
            int brace = 0;
            for (int i = index; i < FTokens.Count; i++)
            {
                if ((string)FTokens[i] == start)
                {
                    brace++;
                }
                else if ((string)FTokens[i] == stop)
                {
                    brace--;
                    if (brace == 0) return i - index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts the token at index as already open, so the scan starts after it and leaves index
        /// just past the matching stop: "( a ) b" from 0 gives 3, and if there is no match index
        /// ends at Count.
        /// </summary>
        public void SkipPair(ref int index, string start, string stop)
        {
            int brace = 1;
            while (++index < FTokens.Count)
            {
                if ((string)FTokens[index] == start)
                {
                    brace++;
                }
                else if ((string)FTokens[index] == stop)
                {
                    brace--;
                    if (brace == 0) { index++; return; }
                }
            }
        }

        public void Add(Token token)
        {
            FTokens.Add(token);
        }

        #region IEnumerable<Token> Members

        public IEnumerator<Token> GetEnumerator()
        {
            return FTokens.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return FTokens.GetEnumerator();
        }

        #endregion

        public int Count
        {
            get { return FTokens.Count; }
        }

        public Token this[int index]
        {
            get { return FTokens[index]; }
        }

        /// <summary>
        /// Returns the backing list itself, so changes made through it change this set.
        /// </summary>
        public List<Token> Tokens
        {
            get { return FTokens; }
        }
    }
}
