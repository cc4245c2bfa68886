/*
 * Sends one HTTP request per instance, synchronously, over a single process-wide HttpClient, and
 * packs the outcome into an HttpResult. Callers pass a method, base URL and path, chain
 * WithQueryParam and WithTimeout, then call Go. Go builds the query string, adds the Accept and
 * User-Agent headers, blocks on the send and the body read, and turns exceptions into error fields
 * instead of throwing. The timeout is applied per call through a CancellationTokenSource, because
 * the shared client never times out itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

internal sealed class SimpleApiClient
{
    public const string AcceptHeader = "application/json, text/json, text/x-json, text/javascript, application/xml, text/xml";
    public const string UserAgent = "Draroro.Http/1.0";
    public const int DefaultTimeout = 100000;

    /// <summary>
    /// ExecutionAndPublication runs CreateClient once even under concurrent first use, and every
    /// instance shares the resulting client.
    /// </summary>
    private static readonly Lazy<HttpClient> LazyClient = new Lazy<HttpClient>(CreateClient, LazyThreadSafetyMode.ExecutionAndPublication);

    public static HttpClient Client => LazyClient.Value;

    private static HttpClient CreateClient()
    {
        // TLS 1.2 is added to the process-wide protocol set without removing the others, the first
        // time the client is created.
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var handler = new HttpClientHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
        };

        var client = new HttpClient(handler, disposeHandler: true);
        // With the client timeout infinite, only the per-call token in Go limits a request.
        client.Timeout = Timeout.InfiniteTimeSpan;
        return client;
    }

    private readonly HttpMethod method;
    private readonly string url;
    /// <summary>
    /// Parameters keep insertion order, and duplicate names are allowed.
    /// </summary>
    private readonly List<KeyValuePair<string, string>> queryParams = new List<KeyValuePair<string, string>>();
    private int timeout = DefaultTimeout;

    public SimpleApiClient(HttpMethod method, string baseUrl, string path)
    {
        this.method = method;
        url = (baseUrl ?? "").TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
    }

    public SimpleApiClient WithQueryParam(string name, string value)
    {
        queryParams.Add(new KeyValuePair<string, string>(name, value));
        return this;
    }

    public SimpleApiClient WithTimeout(int milliseconds)
    {
        // The value goes to CancellationTokenSource in Go. -1 means no limit, and a value below -1
        // throws before any request is sent.
        timeout = milliseconds;
        return this;
    }

    public HttpResult Go()
    {
        // Names and values are percent-escaped, and a null value becomes empty, so ("a b", null)
        // gives "?a%20b=".
        string fullUrl = queryParams.Count == 0 ? url
            : url + "?" + string.Join("&", queryParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        var result = new HttpResult { Method = method.Method, Url = fullUrl };
        var watch = Stopwatch.StartNew();
        using (var cancel = new CancellationTokenSource(timeout))
        {
            try
            {
                using (var request = new HttpRequestMessage(method, fullUrl))
                {
                    request.Headers.TryAddWithoutValidation("Accept", AcceptHeader);
                    request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    // SendAsync buffers the whole body, so the timeout also covers the download.
                    // Task.Run keeps the awaited continuations off the caller's synchronization
                    // context while this thread blocks.
                    using (var response = Task.Run(() => Client.SendAsync(request, cancel.Token)).GetAwaiter().GetResult())
                    {
                        // A non-2xx status does not throw; it is only recorded.
                        result.StatusCode = response.StatusCode;
                        result.StatusDescription = response.ReasonPhrase;
                        result.ContentType = response.Content.Headers.ContentType?.MediaType;
                        result.Content = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception exception)
            {
                // True only if the timer had fired, which tells a timeout apart from other
                // failures such as DNS or connection errors.
                result.IsTimedOut = cancel.IsCancellationRequested;
                result.ErrorException = exception;
                // The innermost exception's message is stored, for example the socket error
                // beneath an HttpRequestException.
                result.ErrorMessage = exception.GetBaseException().Message;
            }
        }
        result.ElapsedMilliseconds = watch.ElapsedMilliseconds;
        return result;
    }
}
