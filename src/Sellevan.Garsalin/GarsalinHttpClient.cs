/*
 * Wraps one HttpClient built from a handler the caller supplies, passing requests straight through
 * and adding a streaming GET. The handler is modified before the HttpClient is created, and the
 * caller's own handler object sees that change.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
// Disable TLS checking for server

namespace Sellevan.Garsalin
{
    internal class GarsalinHttpClient
    {
        readonly HttpClient _httpClient;

        public GarsalinHttpClient(HttpClientHandler handler)
        {
            handler.ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            _httpClient = new HttpClient(handler);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _httpClient.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// ResponseHeadersRead lets the call return once the headers arrive, so the body is
        /// streamed rather than buffered. A non-success status throws from EnsureSuccessStatusCode
        /// before any stream is returned.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }
    }
}
