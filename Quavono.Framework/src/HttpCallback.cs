/*
 * Callback shape through which an HttpClient hands back a request's response.
 */
namespace Quavono.Framework
{
    public delegate void HttpCallback(HttpClient client, HttpClientRequest request, HttpClientResponse response);
}
