using System;
using System.Net;

namespace Quavono.Framework.Web
{
    /// <summary>
    /// The answer to a RestConnection request. Data throws when the request failed (a status other
    /// than 2xx, or a body that can't be decoded), which RestClient hands to OnError.
    /// </summary>
    public class RestResponse
    {
        private HttpClientResponse FResponse;

        public RestResponse(HttpClientResponse response)
        {
            FResponse = response;
        }

        public byte[] Data
        {
            get
            {
                string[] status = FResponse.Status.Split(' ');
                int code;
                if (status.Length < 2 || !int.TryParse(status[1], out code) || code < 200 || code > 299)
                    throw new WebException("Request failed: " + FResponse.Status);
                return FResponse.ContentBytes ?? new byte[0];
            }
        }
    }
}
