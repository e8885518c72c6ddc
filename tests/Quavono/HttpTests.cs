/*
 * Runs HttpClient and RestClient against TestHttpServer, a loopback server whose response body
 * echoes the request, so each test can tell which request a response belongs to. Serve reads a
 * request head byte by byte, then reads Content-Length bytes of body, and Respond picks the
 * framing from the path. The tests wait for Client.Ready before sending, and each request carries
 * its own callback. The tests then wait on a CountdownEvent or a BlockingCollection that the
 * callbacks fill.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quavono.Framework;
using Quavono.Framework.Web;
using Xunit;

namespace Tests.Quavono
{
    /// <summary>
    /// A small HTTP/1.1 server on loopback: each answer's body is "METHOD path Host-line body";
    /// the path picks how it is sent (chunked in 3-byte writes, with a trailer, gzip, deflate, 500,
    /// lower-case header names, empty). HEAD gets the Content-Length of a GET and no body.
    /// </summary>
    sealed class TestHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor reads back into Port
        /// after Start.
        /// </summary>
        private readonly TcpListener FListener = new TcpListener(IPAddress.Loopback, 0);
        public readonly int Port;

        public TestHttpServer()
        {
            FListener.Start();
            Port = ((IPEndPoint)FListener.LocalEndpoint).Port;
            // The accept loop runs on a background thread and starts one background thread per
            // connection. The catch ends the loop once Dispose stops the listener and
            // AcceptTcpClient throws.
            new Thread(() =>
            {
                try { while (true) { TcpClient c = FListener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(TcpClient client)
        {
            client.NoDelay = true;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StringBuilder head = new StringBuilder();
                    int b;
                    // Reading one byte at a time consumes nothing past the head before ReadExact
                    // takes the body. The loop serves further requests on the same connection
                    // until the client closes it.
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        head.Append((char)b);
                        if (!head.ToString().EndsWith("\r\n\r\n")) continue;
                        string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
                        head.Clear();
                        string[] request = lines[0].Split(' ');
                        // The header name must match case exactly, and a missing Content-Length
                        // means a length of 0.
                        int length = lines.Where(l => l.StartsWith("Content-Length: ")).Select(l => int.Parse(l.Substring(16))).FirstOrDefault();
                        // This echo text, for example GET /plain Host: local plus a space and the
                        // body, is what the tests compare exactly.
                        string text = request[0] + " " + request[1] + " " + lines.FirstOrDefault(l => l.StartsWith("Host: ")) + " " + Encoding.UTF8.GetString(stream.ReadExact(length));
                        Respond(stream, request[0], request[1], Encoding.UTF8.GetBytes(text));
                    }
                }
                catch (IOException) { }
            }
        }

        private static void Respond(NetworkStream stream, string method, string path, byte[] body)
        {
            string head = (path == "/fail" ? "HTTP/1.1 500 Internal Server Error" : "HTTP/1.1 200 OK") + "\r\nContent-Type: text/plain; charset=utf-8\r\n";
            // Paths starting with /lower send the Content-Length and Transfer-Encoding names in
            // lower case, so the client has to find them regardless of case.
            string Name(string name) => path.StartsWith("/lower") ? name.ToLowerInvariant() : name;
            // HEAD reports the length a GET body would have but sends no body, and /empty sends
            // Content-Length 0.
            if (method == "HEAD" || path == "/empty")
            {
                stream.WriteAll(Encoding.ASCII.GetBytes(head + "Content-Length: " + (method == "HEAD" ? body.Length : 0) + "\r\n\r\n"));
                return;
            }
            // Matches /chunked, /lowerchunked and /trailer. The body goes out as two chunks with
            // hex sizes, then the zero chunk, and for /trailer a trailer line before the final
            // empty line. For example, the 25-byte echo of GET /chunked is sent as c and d.
            if (path.EndsWith("chunked") || path == "/trailer")
            {
                int half = body.Length / 2;
                byte[] wire = Encoding.ASCII.GetBytes(head + Name("Transfer-Encoding") + ": chunked\r\n\r\n" + half.ToString("x") + "\r\n")
                    .Concat(body.Take(half)).Concat(Encoding.ASCII.GetBytes("\r\n" + (body.Length - half).ToString("x") + "\r\n"))
                    .Concat(body.Skip(half)).Concat(Encoding.ASCII.GetBytes("\r\n0\r\n" + (path == "/trailer" ? "X-Trailer: t\r\n" : "") + "\r\n")).ToArray();
                // Only /chunked is written 3 bytes at a time with a 2 ms pause, so the client sees
                // sizes and CRLFs split across reads. Other paths write the whole wire at once.
                for (int i = 0; i < wire.Length; i += path == "/chunked" ? 3 : wire.Length)
                {
                    stream.Write(wire, i, Math.Min(wire.Length - i, path == "/chunked" ? 3 : wire.Length));
                    Thread.Sleep(2);
                }
                return;
            }
            if (path == "/gzip" || path == "/deflate")
            {
                MemoryStream packed = new MemoryStream();
                // Disposing the compressor flushes its last block into packed, and ToArray still
                // works after the MemoryStream is closed.
                using (Stream zip = path == "/gzip" ? (Stream)new GZipStream(packed, CompressionMode.Compress) : new DeflateStream(packed, CompressionMode.Compress))
                    zip.WriteAll(body);
                body = packed.ToArray();
                head += "Content-Encoding: " + path.Substring(1) + "\r\n";
            }
            stream.WriteAll(Encoding.ASCII.GetBytes(head + Name("Content-Length") + ": " + body.Length + "\r\n\r\n").Concat(body).ToArray());
        }

        public void Dispose()
        {
            FListener.Stop();
        }
    }

    public class HttpTests
    {
        /// <summary>
        /// Tests wait on Ready, set from the Connected override, before issuing requests.
        /// </summary>
        private class Client : HttpClient
        {
            public readonly ManualResetEventSlim Ready = new ManualResetEventSlim();

            public Client(int port) : base(new IPEndPoint(IPAddress.Loopback, port))
            {
            }

            protected override void Connected()
            {
                Ready.Set();
            }
        }

        /// <summary>
        /// Content-Length is set only when positive, so GET and HEAD requests carry no length
        /// header.
        /// </summary>
        private static HttpHeaders Headers(int length)
        {
            HttpHeaders headers = new HttpHeaders();
            headers.Host = "local";
            if (length > 0)
                headers.ContentLength = length;
            return headers;
        }

        [Fact]
        public void RequestsOfEveryKindGetTheirOwnResponsesInOrder()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                Client client = new Client(server.Port);
                Assert.True(client.Ready.Wait(10000));
                HttpClientResponse[] responses = new HttpClientResponse[10];
                CountdownEvent done = new CountdownEvent(responses.Length);
                // Slots do not follow the call order: the first HEAD fills slot 1 and the final
                // PUT fills slot 8. Each assertion therefore proves that a callback received its
                // own request's echo.
                HttpCallback Slot(int i) => (c, request, response) => { responses[i] = response; done.Signal(); };

                client.Head("/plain", Headers(0), Slot(1));
                client.Get("/plain", Headers(0), Slot(0));
                client.Post("/plain", Headers(3), new byte[] { 97, 98, 99 }, Slot(2));
                client.Put("/plain", Headers(3), "put", Slot(3));
                client.Get("/chunked", Headers(0), Slot(4));
                client.Get("/trailer", Headers(0), Slot(5));
                client.Get("/gzip", Headers(0), Slot(6));
                client.Get("/deflate", Headers(0), Slot(7));
                // CreateRequest's host, example, shows up in slot 8's echo. Method and Body are
                // set by hand before ExecuteRequest.
                HttpClientRequest head = client.CreateRequest("example", "/plain");
                head.Method = "HEAD";
                client.ExecuteRequest(head, Slot(9));
                HttpClientRequest put = client.CreateRequest("example", "/plain");
                put.Method = "PUT";
                put.Body = Encoding.UTF8.GetBytes("body");
                client.ExecuteRequest(put, Slot(8));

                Assert.True(done.Wait(20000), "responses missing: " + string.Join(",", Enumerable.Range(0, responses.Length).Where(i => responses[i] == null)));
                Assert.Equal("GET /plain Host: local ", responses[0].Content);
                Assert.Equal("HTTP/1.1 200 OK", responses[1].Status);
                Assert.Equal("", responses[1].Content);
                // The HEAD response has no body, but its Content-Length equals the length of the
                // echo for that HEAD.
                Assert.Equal("HEAD /plain Host: local ".Length, responses[1].Headers.ContentLength);
                Assert.Equal("POST /plain Host: local abc", responses[2].Content);
                Assert.Equal("PUT /plain Host: local put", responses[3].Content);
                Assert.Equal("GET /chunked Host: local ", responses[4].Content);
                Assert.Equal("GET /trailer Host: local ", responses[5].Content);
                Assert.Equal("t", responses[5].Headers["X-Trailer"]);
                Assert.Equal("GET /gzip Host: local ", responses[6].Content);
                Assert.Equal("GET /deflate Host: local ", responses[7].Content);
                Assert.Equal("PUT /plain Host: example body", responses[8].Content);
                Assert.Equal("", responses[9].Content);
                client.Pause();
            }
        }

        [Fact]
        public void LowerCaseHeaderNamesAndAnEmptyBodyFrameTheirResponses()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                Client client = new Client(server.Port);
                Assert.True(client.Ready.Wait(10000));
                // /plain comes last, so it gets its own echo only if each earlier lower-case or
                // empty response was framed to its exact end.
                string[] paths = { "/lower", "/lowerchunked", "/empty", "/plain" };
                ConcurrentDictionary<string, string> contents = new ConcurrentDictionary<string, string>();
                CountdownEvent done = new CountdownEvent(paths.Length);
                foreach (string path in paths)
                    client.Get(path, Headers(0), (c, request, response) => { contents[path] = response.Content; done.Signal(); });
                Assert.True(done.Wait(20000));
                Assert.Equal(new[] { "GET /lower Host: local ", "GET /lowerchunked Host: local ", "", "GET /plain Host: local " }, paths.Select(p => contents[p]));
                client.Pause();
            }
        }

        [Fact]
        public void UnknownContentEncodingThrows()
        {
            // The response is built without a server. Reading ContentBytes with Content-Encoding
            // br must throw a message about an unknown encoding.
            HttpClientResponse response = new HttpClientResponse("HTTP/1.1 200 OK", new HttpHeaders("Content-Encoding: br\r\n\r\n"), new byte[] { 1 });
            Assert.Contains("Unknown content encoding", Assert.ThrowsAny<Exception>(() => response.ContentBytes).Message);
        }

        /// <summary>
        /// Records each outcome as text prefixed with the call's state object, so the test can take
        /// the outcomes one at a time with a timeout.
        /// </summary>
        private class Rest : RestClient
        {
            public readonly BlockingCollection<string> Results = new BlockingCollection<string>();

            public Rest(string host) : base(host)
            {
            }

            protected override void OnResponse(byte[] data, object state)
            {
                Results.Add(state + ": " + Encoding.UTF8.GetString(data));
            }

            protected override void OnError(Exception exception, object state)
            {
                Results.Add(state + " failed: " + exception.Message);
            }
        }

        [Fact]
        public void RestClientReachesOnResponseAndOnError()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                // The host string includes the port, and the echoed Host line shows it sent
                // unchanged.
                string host = "127.0.0.1:" + server.Port;
                Rest rest = new Rest(host);
                string result;
                rest.Get("/chunked", "get");
                Assert.True(rest.Results.TryTake(out result, 20000));
                Assert.Equal("get: GET /chunked Host: " + host + " ", result);
                // The server gzips the echo of byte 120, ASCII x, yet the result reads as plain
                // text, so OnResponse receives decoded data.
                rest.Post("/gzip", new byte[] { 120 }, "post");
                Assert.True(rest.Results.TryTake(out result, 20000));
                Assert.Equal("post: POST /gzip Host: " + host + " x", result);
                // A 500 status reaches OnError instead of OnResponse, with a message containing
                // 500.
                rest.Get("/fail", "fail");
                Assert.True(rest.Results.TryTake(out result, 20000));
                Assert.StartsWith("fail failed: ", result);
                Assert.Contains("500", result);
            }
        }
    }
}
