/*
 * Scans the source once, left to right, keeping the current line number and the index where that
 * line starts, so each token's column is its distance from that point. At each position it skips
 * newlines, whitespace and comments, then takes the identifier, number, quoted literal or operator
 * beginning there and adds its text to one TokenSet. Newlines inside block comments and quoted
 * literals still advance the line count.
 */
using System;

namespace Quavono.Framework.Code
{
    /// <summary>
    /// Splits C# source into tokens: identifiers and keywords, numbers, strings, chars and each
    /// operator or punctuation mark, with line and column (from 1). Whitespace and comments are
    /// dropped. '>' stands alone (except in ">=") so that generic closings pair with '<'.
    /// </summary>
    public static class CSharpTokenizer
    {
        /// <summary>
        /// Array.Find takes the first match, so "&lt;&lt;=" is listed before "&lt;&lt;" to keep the
        /// longest operator.
        /// </summary>
        private static readonly string[] FOperators = {
            "<<=", "??=", "...", "++", "--", "->", "&&", "||", "==", "!=", "<=", ">=", "+=", "-=", "*=", "/=",
            "%=", "&=", "|=", "^=", "<<", "??", "?.", "=>", "::"
        };

        public static TokenSet Tokenize(string source)
        {
            TokenSet result = new TokenSet("");
            int i = 0, line = 1, lineStart = 0;

            while (i < source.Length)
            {
                char c = source[i];
                int start = i;

                if (c == '\n')
                {
                    i++;
                    line++;
                    lineStart = i;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                // A token at the first character of its line is column 1.
                int startLine = line, column = start - lineStart + 1;

                if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                {
                    while (i < source.Length && source[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    int end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    // An unclosed block comment runs to the end of the source.
                    end = end < 0 ? source.Length : end + 2;
                    for (; i < end; i++)
                    {
                        if (source[i] == '\n') { line++; lineStart = i + 1; }
                    }
                    continue;
                }

                // An @ followed by a letter or underscore starts a verbatim identifier such as
                // @class.
                if (char.IsLetter(c) || c == '_' || (c == '@' && i + 1 < source.Length && (char.IsLetter(source[i + 1]) || source[i + 1] == '_')))
                {
                    i++;
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '_')) i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < source.Length && char.IsDigit(source[i + 1])))
                {
                    // In hex literals, dots and signs after 'e' end the number because 'e' is a
                    // hex digit, so "0x1E+2" splits into "0x1E", "+" and "2", while "1e+5" stays
                    // whole.
                    bool hex = c == '0' && i + 1 < source.Length && (source[i + 1] == 'x' || source[i + 1] == 'X');
                    i++;
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '_' ||
                        (source[i] == '.' && !hex && i + 1 < source.Length && char.IsDigit(source[i + 1])) ||
                        ((source[i] == '+' || source[i] == '-') && !hex && (source[i - 1] == 'e' || source[i - 1] == 'E'))))
                        i++;
                }
                else if (c == '"' || c == '\'' || ((c == '@' || c == '$') && i + 1 < source.Length && (source[i + 1] == '"' || source[i + 1] == '@' || source[i + 1] == '$')))
                {
                    bool verbatim = false;
                    // Consumes @ and $ prefixes in any order, and only @ turns off backslash
                    // escapes.
                    while (source[i] == '@' || source[i] == '$')
                    {
                        verbatim |= source[i] == '@';
                        i++;
                    }
                    // Character literals take the same path, with ' as the closing quote.
                    char quote = source[i++];
                    while (i < source.Length)
                    {
                        char d = source[i++];
                        if (d == '\n') { line++; lineStart = i; }
                        // A backslash skips the next character, so \" does not close the string.
                        if (d == '\\' && !verbatim) i++;
                        else if (d == quote)
                        {
                            // In verbatim strings, a doubled quote stays inside the string.
                            if (verbatim && i < source.Length && source[i] == quote) i++;
                            else break;
                        }
                    }
                }
                else
                {
                    string op = Array.Find(FOperators, o => string.CompareOrdinal(source, i, o, 0, o.Length) == 0);
                    // A character that matches no listed operator becomes a token of its own,
                    // including a lone '>'.
                    i += op != null ? op.Length : 1;
                }

                // A backslash at the very end can push i past the source, so the length is
                // clamped.
                result.Add(new Token(source.Substring(start, Math.Min(i, source.Length) - start), "", startLine, column));
            }
            return result;
        }
    }
}
