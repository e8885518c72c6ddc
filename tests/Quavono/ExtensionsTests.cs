/*
 * Checks small helpers: CRC32, URL decoding, parsing and writing HttpHeaders, and the extensions
 * for byte arrays, streams, dictionaries and data readers. Each test feeds fixed input and
 * compares the exact output, so the expected strings record formats such as hex spacing and header
 * layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Quavono.Framework;
using Quavono.Framework.Utilities;
using Quavono.Framework.Web;
using Xunit;

namespace Tests.Quavono
{
    public class ExtensionsTests
    {
        [Fact]
        public void Crc32MatchesTheStandardCheckValue()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9. The
            // second assert shows that the string overload hashes UTF-8 bytes.
            Assert.Equal(0xCBF43926u, CRC32.GetCrc32("123456789"));
            Assert.Equal(CRC32.GetCrc32(Encoding.UTF8.GetBytes("ä")), CRC32.GetCrc32("ä"));
        }

        [Fact]
        public void UrlDecodeTurnsEscapesInEitherCase()
        {
            // Valid escapes decode whatever the case of their hex digits, so %2F and %2f both give
            // /. %zz and the cut-off %4 stay as written.
            Assert.Equal("a b/%zz/:%4", HttpUtility.UrlDecode("a%20b%2F%zz%2f%3a%4"));
        }

        [Fact]
        public void HttpHeadersParseAndWrite()
        {
            // Host keeps only the name before the port, and Content-Type splits into a type and a
            // charset. A line starting with a space continues X-Long, with its line break kept.
            HttpHeaders headers = new HttpHeaders("Host: example:81\r\nContent-Length: 12\r\nContent-Type: text/html; charset=utf-8\r\nX-Long: a\r\n b\r\n\r\n");
            Assert.Equal("example", headers.Host);
            Assert.Equal(12, headers.ContentLength);
            Assert.Equal("text/html", headers.ContentType);
            Assert.Equal("utf-8", headers.Charset);
            // When they are not set, ContentEncoding reads as identity and TransferEncoding reads
            // as empty.
            Assert.Equal("identity", headers.ContentEncoding);
            Assert.Equal("", headers.TransferEncoding);
            Assert.Equal("a\r\n b", headers["X-Long"]);

            headers.Append("Transfer-Encoding: chunked\r\n\r\n");
            Assert.Equal("chunked", headers.TransferEncoding);
            // Setting Charset rewrites the charset part of the raw Content-Type.
            headers.Charset = "ascii";
            Assert.Equal("text/html; charset=ascii", headers.ContentTypeRaw);

            HttpHeaders written = new HttpHeaders();
            written.Host = "h";
            written.ContentLength = 3;
            // Headers are written in the order they were set, each ending in CRLF, with an empty
            // line after the last one.
            Assert.Equal("Host: h\r\nContent-Length: 3\r\n\r\n", Encoding.ASCII.GetString(written.ToByteArray()));
            Assert.Equal("ascii", written.Charset);
        }

        [Fact]
        public void ByteArrayAndArrayExtensions()
        {
            byte[] data = { 0x0a, 0xff, 0x00 };
            Assert.Equal("0aff00", data.ToHexString());
            // A space follows every byte, including the last.
            Assert.Equal("0a ff 00 ", data.ToHexReadableString());
            Assert.Equal("Cv8A", data.ToBase64String());
            Assert.True(data.DataEquals(new byte[] { 0x0a, 0xff, 0x00 }));
            // Arrays of different length are unequal even when one is a prefix of the other.
            Assert.False(data.DataEquals(new byte[] { 0x0a, 0xff }));
            Assert.False(data.DataEquals(new byte[] { 0x0a, 0xfe, 0x00 }));
            Assert.Equal(new byte[] { 0x0a, 0xff }, data.Trim());
        }

        [Fact]
        public void StreamExtensionsReadAndWrite()
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteAll(new byte[] { 1, 2, 3, 4 });
            stream.Position = 0;
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, stream.ReadAllBytes());
            stream.Position = 1;
            // ReadExact and ReadToEnd continue from the current position, so Position = 1 yields 2
            // and then 3, 4.
            Assert.Equal(new byte[] { 2 }, stream.ReadExact(1));
            Assert.Equal(new byte[] { 3, 4 }, stream.ReadToEnd());
            stream.Position = 3;
            // Only one byte remains at position 3, so asking for exactly two throws IOException
            // instead of returning less.
            Assert.Throws<IOException>(() => stream.ReadExact(2));
        }

        [Fact]
        public void DictionaryExtensions()
        {
            // AddPairs takes keys and values in turn. GetOrCreate returns an existing value
            // without calling the factory; otherwise it stores and returns the factory's value.
            Dictionary<string, int> dict = new Dictionary<string, int>().AddPairs("a", 1, "b", 2);
            Assert.Equal(1, dict.GetOrCreate("a", () => 9));
            Assert.Equal(9, dict.GetOrCreate("c", () => 9));
            dict.SetValue("a", 5);
            dict.SetValue("d", 6);
            // The expected lists rely on Dictionary keeping insertion order when nothing is
            // removed. SetValue on key a updates it in place.
            Assert.Equal(new List<string> { "a", "b", "c", "d" }, dict.ToKeyList());
            Assert.Equal(new List<int> { 5, 2, 9, 6 }, dict.ToValueList());
            Hashtable table = new Hashtable();
            Assert.Equal("x", table.GetOrCreate(1, () => "x"));
            Assert.Equal("x", table.GetOrCreate(1, () => "y"));
        }

        [Fact]
        public void DataRecordExtensions()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Blob", typeof(byte[]));
            table.Rows.Add("n", new byte[] { 1, 2, 3 });
            using (IDataReader reader = table.CreateDataReader())
            {
                Assert.True(reader.Read());
                // HasColumn finds Blob whatever the case of the name.
                Assert.True(reader.HasColumn("BLOB"));
                Assert.False(reader.HasColumn("Other"));
                Assert.Equal(new byte[] { 1, 2, 3 }, reader.GetBytes(1));
            }
        }
    }
}
