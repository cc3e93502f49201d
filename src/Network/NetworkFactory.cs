/*
 * Each call to the factory builds a new performer that owns one HttpClient with the given timeout,
 * User-Agent and optional proxy, and disposes that client with itself. PerformRequest turns any
 * status into a NetworkResponse; only transport failures and timeouts throw.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace JalvaRo.Network
{
    internal class NetworkFactory : INetworkPerformerFactory
    {
        public INetworkPerformer GetNetworkPerformer(TimeSpan timeout, string userAgent, string proxy = null)
        {
            return new NetworkPerformer(timeout, userAgent, proxy);
        }
    }

    /// <summary>
    /// One HttpClient for all its requests; exceptions reach the caller.
    /// </summary>
    internal class NetworkPerformer : INetworkPerformer
    {
        private readonly HttpClient _httpClient;

        internal NetworkPerformer(TimeSpan timeout, string userAgent, string proxy)
        {
            HttpClientHandler handler = new HttpClientHandler();
            // Without a proxy, the handler keeps its default, the system proxy settings.
            if (proxy != null)
            {
                handler.Proxy = new WebProxy(proxy);
                handler.UseProxy = true;
            }
            _httpClient = new HttpClient(handler) { Timeout = timeout };
            // Added without validation, so a User-Agent that the header parser would reject
            // doesn't throw.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
        }

        public async Task<INetworkResponse> PerformRequest(HTTPMethod method, Uri uri, string body = null)
        {
            // Anything but POST is sent as GET.
            HttpRequestMessage request = new HttpRequestMessage(method == HTTPMethod.POST ? HttpMethod.Post : HttpMethod.Get, uri);
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            using (HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                // The body is read before the response is disposed.
                return new NetworkResponse
                {
                    StatusCode = (int)response.StatusCode,
                    Response = await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                    Uri = uri
                };
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
