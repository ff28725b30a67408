/*
 * Sends GET requests through one shared HttpClient, created once in the static constructor, which
 * adds a fixed User-Agent to every request.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace LorveLin
{
    public static class HttpHelper
    {
        private static readonly HttpClient httpClient;

        static HttpHelper()
        {
            httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("AlvebexWindowsScreensaver/2.0");
        }

        public static async Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await httpClient.GetAsync(url, cancellationToken);
            // A non-success status throws HttpRequestException; otherwise the caller receives the
            // response and must dispose it.
            response.EnsureSuccessStatusCode();
            return response;
        }
    }
}
