/*
 * Exercises the TokenSet tokenizer, member access on DynamicJson, the To<T> conversion and
 * ConvertUtcToCET. The tokenizer test pins the exact token text, the line and column output and
 * bracket matching by token index.
 */
using System;
using System.Linq;
using Quavono.Framework;
using Quavono.Framework.Code;
using Xunit;

namespace Tests.Quavono
{
    public class CodeAndJsonTests
    {
        [Fact]
        public void TokenSetFromCSharpSnippet()
        {
            // The snippet covers nested generics that end in >>, line and block comments that
            // yield no tokens, a verbatim string with a doubled quote, an escaped quote, a brace
            // inside a char literal, an exponent and >>= after a hex literal.
            TokenSet set = (TokenSet)"class A<B<int>> { // note\n  string s = @\"x\"\"y\" + \"a\\\"b\"; /* c\n */ char c = '}'; double d = 1.5e+3; x >>= 0x1F; }";
            string[] values = set.Select(t => (string)t).ToArray();
            Assert.Equal(new[] { "class", "A", "<", "B", "<", "int", ">", ">", "{", "string", "s", "=", "@\"x\"\"y\"", "+", "\"a\\\"b\"", ";",
                "char", "c", "=", "'}'", ";", "double", "d", "=", "1.5e+3", ";", "x", ">", ">=", "0x1F", ";", "}" }, values);
            Assert.Equal(" (2, 3) string", set[9].ToString());
            Assert.Equal(" (3, 5) char", set[16].ToString());

            // MatchPair returns the distance from the opening token to its match. The < at 2
            // closes at 7, the second >, and 7 - 2 = 5. The { at 8 closes at 31, and 31 - 8 = 23.
            // SkipPair moves the index one past that brace, to 32.
            Assert.Equal(5, set.MatchPair(2, "<", ">"));
            Assert.Equal(23, set.MatchPair(8, "{", "}"));
            int index = 8;
            set.SkipPair(ref index, "{", "}");
            Assert.Equal(32, index);
        }

        [Fact]
        public void DynamicJsonParseReachesNestedObjectsAndArrays()
        {
            dynamic json = DynamicJson.Parse("{\"name\":\"a\",\"items\":[1,{\"id\":7}],\"child\":{\"ok\":true}}");
            Assert.Equal("a", (string)json.name);
            Assert.Equal(1, (int)json.items[0]);
            Assert.Equal(7, (int)json.items[1].id);
            Assert.True((bool)json.child.ok);
        }

        [Fact]
        public void ToConvertsSpecialCasesAndPlainValues()
        {
            // To<bool> accepts TRUE in any case and 1, and gives false for no.
            Assert.True("TRUE".To<bool>());
            Assert.True("1".To<bool>());
            Assert.False("no".To<bool>());
            Guid id = Guid.NewGuid();
            Assert.Equal(id, id.ToString().To<Guid>());
            Assert.Equal("1.5", 1.5.To<CastableString>(System.Globalization.CultureInfo.InvariantCulture).ToString());
            Assert.Equal(42, "42".To<int>());
        }

        [Fact]
        public void ConvertUtcToCETAppliesSummerAndWinterTime()
        {
            // Expects one hour added in winter and two hours in summer.
            Assert.Equal(new DateTime(2020, 1, 15, 13, 0, 0), new DateTime(2020, 1, 15, 12, 0, 0, DateTimeKind.Utc).ConvertUtcToCET());
            Assert.Equal(new DateTime(2020, 7, 15, 14, 0, 0), new DateTime(2020, 7, 15, 12, 0, 0, DateTimeKind.Utc).ConvertUtcToCET());
        }
    }
}
