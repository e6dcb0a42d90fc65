/*
 * Hands out one HttpClient per name, shared by every instance of the factory through a static
 * dictionary. Each client is limited to TLS 1.3 and sends an Accept header asking for JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;

namespace AlriDor.BankID
{
    public class CustomHttpClientFactory : IDisposable
    {
        /// <summary>
        /// Static, so disposing any factory instance disposes and removes the clients of all
        /// instances, and later CreateClient calls build new ones.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HttpClient> _clients = new ConcurrentDictionary<string, HttpClient>();

        public HttpClient CreateClient(string name)
        {
            return _clients.GetOrAdd(name, _ => CreateNewClient());
        }

        public void Dispose()
        {
            _clients.ToList().ForEach(c => c.Value.Dispose());
            _clients.Clear();
        }
        private HttpClient CreateNewClient()
        {
            var httpClient = new HttpClient(new HttpClientHandler()
            {
                SslProtocols = SslProtocols.Tls13
            });
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            return httpClient;
        }
    }

}
