/*
 * Builds a new HttpClient over a fresh default HttpClientHandler on each call.
 */
namespace Setup.Common
{
    public static class HttpClientFactory
    {
        public static HttpClient CreateHttpClient()
        {
            var handler = new HttpClientHandler();

            return new HttpClient(handler);
        }
    }
}
