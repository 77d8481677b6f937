/*
 * Abstracts creating an HttpClient for a given port number.
 */
using System.Net.Http;

namespace NodeV2.Services.Http
{
    public interface IHttpClientFactory
    {
        HttpClient CreateClient(int port);
    }
}
