/*
 * Holds the outcome of one HTTP exchange: status, body text, content type, timing, and, when the
 * call threw, the exception and its message. SimpleApiClient.Go fills it in. Completion means only
 * that no exception was caught, so an HTTP error status still counts as completed, and success
 * also requires a 2xx status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

internal sealed class HttpResult
{
    public HttpStatusCode StatusCode { get; internal set; }
    public string? StatusDescription { get; internal set; }
    public string Content { get; internal set; } = "";
    public byte[]? RawBytes { get; internal set; }
    public string? ContentType { get; internal set; }
    public List<KeyValuePair<string, string>> Headers { get; internal set; } = new List<KeyValuePair<string, string>>();
    public Uri? ResponseUri { get; internal set; }
    public bool IsTimedOut { get; internal set; }
    public string? ErrorMessage { get; internal set; }
    public Exception? ErrorException { get; internal set; }
    public string? Method { get; internal set; }
    public string? Url { get; internal set; }
    public string? Tag { get; internal set; }
    public long ElapsedMilliseconds { get; internal set; }

    /// <summary>
    /// A 404 or 500 response still counts as completed; only a caught exception makes this false.
    /// </summary>
    public bool IsCompleted => ErrorException is null;
    /// <summary>
    /// IsCompleted is checked first, so 204 with no exception is true, 302 is false, and any status
    /// paired with an exception is false.
    /// </summary>
    public bool IsSuccessful => IsCompleted && (int)StatusCode >= 200 && (int)StatusCode <= 299;

    /// <summary>
    /// Header names match case-insensitively, and the first match wins. Returns null when no header
    /// matches; use GetHeaders for repeated names.
    /// </summary>
    public string? GetHeader(string name)
    {
        foreach (var header in Headers)
        {
            if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                return header.Value;
        }
        return null;
    }

    public IEnumerable<string> GetHeaders(string name)
    {
        // The query is deferred, so it reads Headers only when enumerated, and it is empty when
        // nothing matches.
        return Headers.Where(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase)).Select(header => header.Value);
    }

    public string Describe()
    {
        // The text comes from one of three cases: the numeric status and description, a fixed
        // timeout text, or a fixed prefix plus ErrorMessage.
        string outcome = IsCompleted
            ? ((int)StatusCode).ToString() + ma.egt(25613) + StatusDescription
            : (IsTimedOut ? ma.egt(25793) : ma.egt(25889) + ErrorMessage);

        return Method + ma.egt(25613) + Url + ma.egt(25630) + outcome;
    }
}
