using System;
using System.Net;
using System.Net.Http;
using System.Threading;

internal static class HttpClientProvider
{
    public const string AcceptHeader = "application/json, text/json, text/x-json, text/javascript, application/xml, text/xml";
    public const string UserAgent = "Draroro.Http/1.0";
    public const int DefaultTimeout = 100000;

    private static readonly Lazy<HttpClient> LazyClient = new Lazy<HttpClient>(CreateClient, LazyThreadSafetyMode.ExecutionAndPublication);

    public static HttpClient Client => LazyClient.Value;

    private static HttpClient CreateClient()
    {
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var handler = new HttpClientHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
        };

        var client = new HttpClient(handler, disposeHandler: true);
        client.Timeout = Timeout.InfiniteTimeSpan;
        return client;
    }
}
