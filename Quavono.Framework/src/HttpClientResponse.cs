/*
 * Holds a received HTTP status, headers and raw body, and decodes the body on demand. ContentBytes
 * reverses the Content-Encoding named in the headers (identity, gzip or deflate), and Content
 * turns those bytes into text using the charset from the headers.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Quavono.Framework
{
    public class HttpClientResponse
    {
        public HttpClientResponse(string status, HttpHeaders headers, byte[] content)
        {
            FStatus = status;
            FHeaders = headers;
            FContent = content;
        }
        
        private string FStatus;
        
        public string Status
        {
            get { return FStatus; }
        }
        
        private HttpHeaders FHeaders;

        public HttpHeaders Headers
        {
            get { return FHeaders; }
        }
        
        /// <summary>
        /// The body as received, still in its content encoding.
        /// </summary>
        private byte[] FContent;
        
        /// <summary>
        /// Decompresses again on every access, because ContentBytes keeps no cached result.
        /// </summary>
        public string Content
        {
            get { return Encoding.GetEncoding(FHeaders.Charset).GetString(this.ContentBytes); }
        }

        public byte[] ContentBytes
        {
            get
            {
                // Encoding names must match exactly, including case; any other value, such as
                // "br", throws.
                if (FHeaders.ContentEncoding == "identity")
                    return FContent;
                else if ((FHeaders.ContentEncoding == "gzip") ||
                    (FHeaders.ContentEncoding == "x-gzip"))
                {
                    using (MemoryStream ms = new MemoryStream(FContent))
                    using (Stream stream = new GZipStream(ms, CompressionMode.Decompress))
                        return stream.ReadToEnd();
                }
                else if (FHeaders.ContentEncoding == "deflate")
                {
                    using (MemoryStream ms = new MemoryStream(FContent))
                    using (Stream stream = new DeflateStream(ms, CompressionMode.Decompress))
                        return stream.ReadToEnd();
                }
                else throw new Exception("Unknown content encoding: '" + FHeaders.ContentEncoding + "'");
            }
        }
    }
}
