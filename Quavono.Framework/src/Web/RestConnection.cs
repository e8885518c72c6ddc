/*
 * Wraps one HttpClient connection to a host given as "name" or "name:port", with port 80 when the
 * port is absent. The constructor resolves the name to an IPv4 address and creates the client. Get
 * and Post wait until the client reports Connected, add a Host header, and pass each raw response
 * to the caller's RestCallback as a RestResponse. Dispose pauses the client.
 */
using System;
using System.Net;
using System.Threading;

namespace Quavono.Framework.Web
{
    public delegate void RestCallback(RestConnection sender, RestResponse response);

    /// <summary>
    /// One keep-alive HTTP connection to a host ("name" or "name:port", port 80 by default) over
    /// the project's HttpClient; responses come back in the order the requests were sent.
    /// </summary>
    public class RestConnection : IDisposable
    {
        private string FHost;
        private Client FClient;

        private class Client : HttpClient
        {
            /// <summary>
            /// Only Connected sets this, and nothing resets it, so once it is set every later wait
            /// passes at once.
            /// </summary>
            public ManualResetEvent Ready = new ManualResetEvent(false);

            public Client(IPEndPoint endpoint) : base(endpoint)
            {
            }

            protected override void Connected()
            {
                base.Connected();
                Ready.Set();
            }
        }

        public RestConnection(string host)
        {
            FHost = host;
            string name = host;
            int port = 80;
            // Example: "api.local:8080" gives the name "api.local" and port 8080; a port that is
            // not a number makes int.Parse throw.
            int colon = host.LastIndexOf(':');
            if (colon >= 0)
            {
                name = host.Substring(0, colon);
                port = int.Parse(host.Substring(colon + 1));
            }

            IPAddress address;
            if (!IPAddress.TryParse(name, out address))
                address = Array.Find(Dns.GetHostAddresses(name), a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            FClient = new Client(new IPEndPoint(address, port));
        }

        public string Host
        {
            get { return FHost; }
        }

        private HttpHeaders CreateHeaders()
        {
            // requests can only be written once the connection is up
            if (!FClient.Ready.WaitOne(10000))
                throw new WebException("Could not connect to " + FHost);
            HttpHeaders headers = new HttpHeaders();
            headers.Host = FHost;
            return headers;
        }

        public void Get(string url, RestCallback callback)
        {
            FClient.Get(url, CreateHeaders(), (client, request, response) => callback(this, new RestResponse(response)));
        }

        public void Post(string url, byte[] data, RestCallback callback)
        {
            HttpHeaders headers = CreateHeaders();
            // A null body is sent as an empty one with a Content-Length of 0.
            data = data ?? new byte[0];
            headers.ContentLength = data.Length;
            FClient.Post(url, headers, data, (client, request, response) => callback(this, new RestResponse(response)));
        }

        public void Dispose()
        {
            FClient.Pause();
        }
    }
}
