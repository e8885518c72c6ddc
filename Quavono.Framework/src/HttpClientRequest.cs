using System.Text;

namespace Quavono.Framework
{
    /// <summary>
    /// A request for HttpClient.ExecuteRequest: request line, Host and the other headers, a blank
    /// line and the body, with CRLF line ends.
    /// </summary>
    public class HttpClientRequest
    {
        private string FUrl;
        private HttpHeaders FHeaders = new HttpHeaders();

        public HttpClientRequest(HttpClient client, string host, string url)
        {
            FUrl = url;
            FHeaders.Host = host;
            Method = "GET";
        }

        public string Method { get; set; }

        public byte[] Body { get; set; }

        public HttpHeaders Headers
        {
            get { return FHeaders; }
        }

        public byte[] ToByteArray()
        {
            if (Body != null)
                FHeaders.ContentLength = Body.Length;

            ByteBuilder builder = new ByteBuilder();
            builder.AppendRaw(Encoding.ASCII.GetBytes(Method + " " + FUrl + " HTTP/1.1\r\n"));
            builder.AppendRaw(FHeaders.ToByteArray());
            if (Body != null)
                builder.AppendRaw(Body);
            return builder.ToArray();
        }
    }
}
