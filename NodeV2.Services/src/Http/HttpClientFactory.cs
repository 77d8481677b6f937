using System;
using System.Net.Http;

namespace NodeV2.Services.Http
{
    /// <summary>
    /// Clients for a port on the host named by the setting NODEV2_HTTP_HOST, by default this machine.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateClient(int port)
        {
            var host = Environment.GetEnvironmentVariable("NODEV2_HTTP_HOST") ?? "127.0.0.1";
            return new HttpClient { BaseAddress = new Uri($"http://{host}:{port}/") };
        }
    }
}
