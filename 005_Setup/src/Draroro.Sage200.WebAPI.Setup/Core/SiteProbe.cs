/*
 * Checks a running site over HTTP. RunAsync builds the application URL and sends the refresh key
 * as a header. It GETs the plugin status route and, only if that answers 200 with JSON, the Sage
 * probe route. Each JSON body is turned into HostStatus or SageProbe through lenient,
 * case-insensitive lookups. Unreachable hosts, non-200 status answers and non-JSON bodies each
 * become a SiteCheck carrying only Error. SiteCheck.Lines then grades the result into report
 * lines, and Healthy condenses it to one flag.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>The result of the site's Sage sign-in test, as its probe route reports it.</summary>
public sealed record SageProbe(bool Ok, string? Company, long? Milliseconds,
    IReadOnlyList<string> Companies, string? Error);

/// <summary>What the running site says about its own load, from its two status routes.</summary>
public sealed record SiteCheck(string BaseUrl, int? StatusCode, double Seconds,
    HostStatus? Status, SageProbe? Probe, string? Error)
{
    /// <summary>
    /// A missing Probe makes Probe?.Ok null, so Healthy is false. Consistency warnings, stale bin
    /// files and Warnings do not affect it.
    /// </summary>
    public bool Healthy => Status is { LastSyncError: null } && Probe?.Ok == true;

    /// <summary>One line per thing worth saying, most important first: a failure (or a
    /// reason there is no data at all), then what a clean load looks like too, because
    /// an empty section reads as "not checked" otherwise.</summary>
    public IEnumerable<(CheckOutcome Outcome, string Text)> Lines()
    {
        // Records built with an Error carry no Status or Probe, so nothing else could be reported.
        if (Error is not null)
        {
            yield return (CheckOutcome.Fail, Error);
            yield break;
        }

        var status = Status;
        if (status is not null)
        {
            // No plugins loaded counts as a failure. Loaded 1 reads "1 plugin file", and 3 reads
            // "3 plugin files".
            yield return (status.Loaded > 0 ? CheckOutcome.Pass : CheckOutcome.Fail,
                $"The site answered in {Seconds:0.0} s: {status.Loaded} plugin file{(status.Loaded == 1 ? "" : "s")} loaded from {Describe(status.Source)}{(status.Generation is null ? "" : " (generation " + status.Generation + ")")}.");

            if (status.LastSyncError is not null)
                yield return (CheckOutcome.Fail, "The add-on sync failed: " + status.LastSyncError);

            // Passes when consistency is absent or begins with "OK" or "explicit (", ignoring
            // case. Any other text, such as a mismatch report, is only a warning.
            yield return (status.Consistency is null
                          || status.Consistency.StartsWith("OK", StringComparison.OrdinalIgnoreCase)
                          || status.Consistency.StartsWith("explicit (", StringComparison.OrdinalIgnoreCase)
                ? CheckOutcome.Pass : CheckOutcome.Warning,
                "Sage assemblies from " + (status.SageFolder ?? "(unknown)")
                + (status.Consistency is null ? "" : ": " + status.Consistency) + ".");

            if (status.StaleInBin.Count > 0)
                yield return (CheckOutcome.Warning, "Sage files left in the site's bin, shadowing the server's: "
                              + string.Join(", ", status.StaleInBin) + ". Repair removes them.");

            foreach (var warning in status.Warnings)
                yield return (CheckOutcome.Warning, warning);
        }

        var probe = Probe;
        if (probe is not null)
        {
            // The visible-company list is added only when more than one company came back.
            yield return probe.Ok
                ? (CheckOutcome.Pass, $"Signed in to Sage as the pool account: company '{probe.Company}' in {probe.Milliseconds} ms"
                   + (probe.Companies.Count > 1 ? $" ({probe.Companies.Count} companies visible: {string.Join(", ", probe.Companies)})" : "") + ".")
                : (CheckOutcome.Fail, "The Sage sign-in as the pool account failed: " + FirstLine(probe.Error));
        }
    }

    /// <summary>
    /// Unknown sources are shown verbatim, and a null source reads as "the site".
    /// </summary>
    private static string Describe(string? source) => source switch
    {
        "SageAddOns" => "the Sage add-on packages",
        "Bin" => "the site's bin\\Plugins folder",
        _ => source ?? "the site",
    };

    internal static string FirstLine(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "no reason given (see the site's Logs folder)";
        // Splitting at the first '\n' and trimming also drops a trailing '\r'. A 500-character
        // first line is cut to 400 characters plus "…".
        var first = text.Split('\n', 2)[0].Trim();
        return first.Length > 400 ? first[..400] + "…" : first;
    }
}

/// <summary>GETs the site's two status routes, passing its refresh key, and says what
/// comes back. The JSON is read property by property, names matched case-insensitively.</summary>
public static class SiteProbe
{
    public static async Task<SiteCheck> RunAsync(string baseUrl, string appName, string refreshKey, CancellationToken cancellationToken)
    {
        var root = baseUrl.TrimEnd('/') + "/" + appName.Trim('/') + "/";

        // Returns before any request is made, with no status code and zero seconds.
        if (string.IsNullOrEmpty(refreshKey))
            return new SiteCheck(root, null, 0, null, null,
                "Web.config has no Plugins:RefreshKey, so the site's status routes are switched off: Setup cannot check it.");

        // The site serves its own certificate, so a locally-installed remote likes to
        // reject it; this machine is asking its own site, over the configured binding.
        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true, UseProxy = false };
        using var http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
        // Default headers, so both the status and the probe request carry the key.
        http.DefaultRequestHeaders.Add("X-Plugins-Key", refreshKey);

        var started = DateTime.UtcNow;
        string body;
        try
        {
            using var statusResponse = await http.GetAsync(root + "v1/host/plugins", cancellationToken);
            // GetAsync buffers the whole response by default, so Seconds covers the status route
            // only and excludes the probe.
            var seconds = (DateTime.UtcNow - started).TotalSeconds;
            body = await statusResponse.Content.ReadAsStringAsync(cancellationToken);
            // HTML error pages are reduced to text before their first line is quoted.
            if (statusResponse.StatusCode != HttpStatusCode.OK)
                return new SiteCheck(root, (int)statusResponse.StatusCode, seconds, null, null,
                    $"GET {root}v1/host/plugins answered {(int)statusResponse.StatusCode} {statusResponse.ReasonPhrase}: {SiteCheck.FirstLine(StripHtml(body))}");

            var status = ParseStatus(body);

            using var probeResponse = await http.GetAsync(root + "v1/host/plugins/probe", cancellationToken);
            // A non-200 probe still has its body parsed for an error message, but Ok is forced
            // false.
            var probe = ParseProbe(await probeResponse.Content.ReadAsStringAsync(cancellationToken), probeResponse.StatusCode == HttpStatusCode.OK);
            return new SiteCheck(root, 200, seconds, status, probe, null);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // The filter applies to both exception types. A client timeout lands here as
            // unreachable, but cancellation by the caller's token propagates.
            return new SiteCheck(root, null, (DateTime.UtcNow - started).TotalSeconds, null, null,
                "Could not reach " + root + ": " + ex.Message);
        }
        catch (JsonException ex)
        {
            // Only ParseStatus can throw here, since ParseProbe handles its own JSON errors.
            return new SiteCheck(root, 200, (DateTime.UtcNow - started).TotalSeconds, null, null,
                $"GET {root}v1/host/plugins answered 200 but not with JSON: {ex.Message}");
        }
    }

    internal static HostStatus ParseStatus(string json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        // When "sage" is missing or not an object, the default element has Undefined kind. Folder
        // and consistency are then null, and staleInBin is empty.
        var sage = Property(root, "sage") is { ValueKind: JsonValueKind.Object } s ? s : default;
        // Example: a generation of "D:\Plugins\g2\" is trimmed and reported as "g2".
        var generation = Text(root, "generation");
        var source = Text(root, "source");

        return new HostStatus(
            source,
            // A path's tail alone: names the folder without making the report read like
            // a directory listing.
            generation is null ? null : Path.GetFileName(generation.TrimEnd('\\', '/')),
            Property(root, "loaded") is { ValueKind: JsonValueKind.Array } loaded ? loaded.GetArrayLength() : 0,
            Text(root, "lastSyncError"),
            sage.ValueKind == JsonValueKind.Object ? Text(sage, "folder") : null,
            sage.ValueKind == JsonValueKind.Object ? Text(sage, "consistency") : null,
            sage.ValueKind == JsonValueKind.Object ? Strings(sage, "staleInBin") : Array.Empty<string>(),
            Strings(root, "warnings"));
    }

    internal static SageProbe ParseProbe(string json, bool httpOk)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // Ok means an HTTP 200 and an "ok" property that is anything but JSON false; absent or
            // null counts as true. The error text is the first non-empty of "error", "message" or
            // "Message".
            return new SageProbe(
                httpOk && Property(root, "ok") is not { ValueKind: JsonValueKind.False },
                Text(root, "company"),
                Property(root, "milliseconds") is { ValueKind: JsonValueKind.Number } ms && ms.TryGetInt64(out var number) ? number : null,
                Strings(root, "companies"),
                Text(root, "error") ?? Text(root, "message") ?? Text(root, "Message"));
        }
        catch (JsonException)
        {
            // A non-JSON body, such as an HTML error page, becomes the error text with its tags
            // stripped.
            return new SageProbe(false, null, null, Array.Empty<string>(), StripHtml(json));
        }
    }

    private static JsonElement? Property(JsonElement element, string name)
    {
        // Non-objects yield null instead of throwing. When names differ only by case, the first
        // match wins.
        if (element.ValueKind != JsonValueKind.Object) return null;
        foreach (var property in element.EnumerateObject())
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase)) return property.Value;
        return null;
    }

    /// <summary>
    /// Whitespace-only strings count as missing. Numbers, booleans, objects and arrays come back as
    /// raw JSON text, so a generation of 5 reads "5".
    /// </summary>
    private static string? Text(JsonElement element, string name) => Property(element, name) switch
    {
        null => null,
        { ValueKind: JsonValueKind.Undefined or JsonValueKind.Null } => null,
        { ValueKind: JsonValueKind.String } value => string.IsNullOrWhiteSpace(value.GetString()) ? null : value.GetString(),
        var value => value.ToString(),
    };

    /// <summary>
    /// Non-string items are kept as raw JSON text, empty strings are dropped, and a missing or
    /// non-array property gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> Strings(JsonElement element, string name)
        => Property(element, name) is { ValueKind: JsonValueKind.Array } array
            ? array.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() ?? "" : e.ToString()).Where(t => t.Length > 0).ToList()
            : new List<string>();

    /// <summary>
    /// Tags become spaces rather than nothing, so text from adjacent elements does not run
    /// together.
    /// </summary>
    private static string StripHtml(string text) => Regex.Replace(text, "<[^>]+>", " ").Trim();
}
