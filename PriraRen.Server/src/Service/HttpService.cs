/*
 * Shares one lazily created HttpClient across the whole process through Instance, with a
 * ten-minute timeout per request.
 */
using System;
using System.Net.Http;

namespace PriraRen.Server.Service
{
    public sealed class HttpService
    {
        private static readonly Lazy<HttpService> lazy =
                new Lazy<HttpService>(() => new HttpService());

        public static HttpService Instance { get { return lazy.Value; } }

        public readonly HttpClient HttpClient;

        private HttpService()
        {
            HttpClient = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(10)
            };
        }
    }
}
