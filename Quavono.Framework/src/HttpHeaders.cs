/*
 * Holds HTTP header fields in a dictionary keyed case-insensitively, filled by parsing raw header
 * text or through the typed properties, and written back out as ASCII bytes. Content-Type is also
 * split into a media type and a charset, which are cached in FContentType and FCharset. Every
 * change through the indexer clears that cache, and the ContentType and Charset properties parse
 * it again on demand. Setting either of those properties rebuilds the raw Content-Type header,
 * which clears the cache once more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quavono.Framework
{
    public class HttpHeaders
    {
        /// <summary>
        /// FContentType and FCharset stay null until parsed; after parsing, "" stands for a missing
        /// Content-Type header or a missing charset parameter.
        /// </summary>
        private string FContentType;
        private string FCharset;

        private Dictionary<string, string> FItems = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpHeaders()
        {
        }

        public HttpHeaders(string data)
        {
            Append(data);
        }

        /// <summary>
        /// Splits on '\n'. The key is the text up to the first colon and the value is the trimmed
        /// rest, so "\r" endings fall away; repeated keys overwrite earlier ones. The loop stops
        /// two characters short, which leaves out the final blank line: "Host: a\r\nX: b\r\n\r\n"
        /// has length 17, so the scan ends at index 14 and stores Host=a and X=b.
        /// </summary>
        public void Append(string data)
        {
            int count = data.Length - 2;
            int kpos = 0;
            int vpos = 0;

            for (int i = 0; i < count; i++)
            {
                if (data[i] == ':' && vpos == 0)
                {
                    vpos = i;
                }
                else if (data[i] == '\n')
                {
                    // The value keeps going past this newline, and its embedded line break stays
                    // inside the stored value, because Trim only clears the ends.
                    if (i + 1 < count && (data[i + 1] == ' ' || data[i + 1] == '\t'))
                    {
                        // value is continued on next line, ignore this
                    }
                    else
                    {
                        string key = data.Substring(kpos, vpos - kpos);
                        string value = data.Substring(vpos + 1, i - vpos - 1).Trim();
                        FItems[key] = value;
                        FContentType = FCharset = null;
                        kpos = i + 1;
                        vpos = 0;
                    }
                }
            }
        }

        public string this[string name]
        {
            get
            {
                // Throws KeyNotFoundException for an absent header; the typed properties check
                // ContainsKey first instead.
                return FItems[name];
            }
            set
            {
                // Only a new or changed value is stored, so writing the same value keeps the
                // parsed Content-Type cache.
                if (!FItems.ContainsKey(name) || FItems[name] != value)
                {
                    FItems[name] = value;
                    FContentType = FCharset = null; // parsed again from Content-Type when asked
                }
            }
        }

        public string Host
        {
            get
            {
                if (!FItems.ContainsKey("Host"))
                {
                    return "";
                }

                string host = FItems["Host"];
                // Drops everything from the first colon on, so "example.org:8080" yields
                // "example.org"; a missing header gives "".
                int colon = host.IndexOf(':');
                if (colon >= 0)
                {
                    host = host.Remove(colon);
                }
                return host;
            }
            set
            {
                this["Host"] = value;
            }
        }

        public int ContentLength
        {
            get
            {
                if (!FItems.ContainsKey("Content-Length"))
                {
                    return 0;
                }

                // An absent header reads as 0; a present one must parse as a decimal int.
                return int.Parse(FItems["Content-Length"]);
            }
            set
            {
                this["Content-Length"] = value.ToString();
            }
        }
        
        public string AcceptEncoding
        {
            get
            {
                // An absent header reads as "identity", meaning no transformation.
                if (!FItems.ContainsKey("Accept-Encoding"))
                {
                    return "identity";
                }

                return FItems["Accept-Encoding"];
            }
            set
            {
                this["Accept-Encoding"] = value;
            }
        }

        public string ContentEncoding
        {
            get
            {
                if (!FItems.ContainsKey("Content-Encoding"))
                {
                    return "identity";
                }

                return FItems["Content-Encoding"];
            }
            set
            {
                this["Content-Encoding"] = value;
            }
        }

        public string TransferEncoding
        {
            get
            {
                if (!FItems.ContainsKey("Transfer-Encoding"))
                {
                    return "";
                }

                return FItems["Transfer-Encoding"];
            }
            set
            {
                this["Transfer-Encoding"] = value;
            }
        }


        /// <summary>
        /// Takes the text before the first ';' as the media type, and the first parameter beginning
        /// with "charset=" as the charset with its quotes removed. For example, "text/html;
        /// charset=\"utf-8\"" gives "text/html" and "utf-8"; with no charset parameter, FCharset
        /// becomes "".
        /// </summary>
        private void ParseContentType()
        {
            if (FItems.ContainsKey("Content-Type"))
            {
                string contenttype = FItems["Content-Type"];
                
                string[] parts = contenttype.Split(';');
                FContentType = parts[0];
                
                FCharset = "";
                for (int i = 1; i < parts.Length; i++)
                {
                    if (parts[i].Trim().StartsWith("charset=", StringComparison.OrdinalIgnoreCase))
                    {                        
                        FCharset = parts[i].Trim().Substring(8).Trim('"');
                        break;
                    }
                }
            }
            else
            {
                FContentType = "";
                FCharset = "";
            }
        }

        private void CreateContentType()
        {
            // Charset here returns FCharset itself, since it is non-empty. The assignment goes
            // through the indexer, so it clears both cached fields whenever the text changes.
            if (FCharset != "")
            {
                ContentTypeRaw = FContentType + "; charset=" + Charset;
            }
            else
            {
                ContentTypeRaw = FContentType;
            }
        }

        public string ContentTypeRaw
        {
            get
            {
                if (!FItems.ContainsKey("Content-Type"))
                {
                    return "";
                }

                return FItems["Content-Type"];
            }
            set
            {
                this["Content-Type"] = value;
            }
        }

        public string ContentType
        {
            get 
            {
                if (FContentType == null)
                {
                    ParseContentType();
                }

                return FContentType;
            }
            set
            {
                // Parsing first means the charset already in the header survives when only the
                // media type is replaced.
                if (FContentType == null)
                {
                    ParseContentType();
                }
                
                if (FContentType != value)
                {
                    FContentType = value;
                    CreateContentType();
                }
            }
        }

        public string Charset
        {
            get
            {
                if (FCharset == null)
                {
                    ParseContentType();
                }

                // Without a charset parameter the charset reads as "ascii", and that value also
                // feeds CharsetEncoding.
                if (FCharset == "")
                {
                    return "ascii";
                }

                return FCharset;
            }
            set
            {
                if (FCharset == null)
                {
                    ParseContentType();
                }

                if (FCharset != value)
                {
                    FCharset = value;
                    CreateContentType();
                }
            }
        }        

        public Encoding CharsetEncoding
        {
            get
            {
                return Encoding.GetEncoding(Charset);
            }
        }


        /// <summary>
        /// Writes each field as "Key: value\r\n" in the dictionary's enumeration order, then a
        /// blank line that ends the header block, all encoded as ASCII.
        /// </summary>
        public byte[] ToByteArray()
        {
            StringBuilder b = new StringBuilder();
            foreach(KeyValuePair<string, string> kv in FItems)
            {
                b.Append(kv.Key);
                b.Append(": ");
                b.Append(kv.Value).Append("\r\n");
            }
            b.Append("\r\n");
            
            return Encoding.ASCII.GetBytes(b.ToString());
        }
    }
}
