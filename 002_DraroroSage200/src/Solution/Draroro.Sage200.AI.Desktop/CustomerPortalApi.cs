using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Sage.Common.Logging;
using Draroro.Sage200;

/// <summary>
/// Builds the How To page address for the header button from the licence
/// serial number, the product and the modules this company owns.
/// </summary>
internal static class CustomerPortalApi
{
    private const string PortalHost = "https://api.howto-portal.example";
    private const string RegistryPath = @"Software\Draroro\Draroro AI";
    private const string PortalEndpointValue = "HowToSite";
    private const string Product = "Draroro Sage 200";

    // Module names mapped to the keys sent to the portal.
    private static readonly Dictionary<string, string> ModuleKeys =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Sale Order Processing", "sage-summons" },
            { "Purchase Order Processing", "sage-liaison" },
            { "Stock Control", "sage-inventory-movements" },
            { "Sales Ledger", "sage-payroll-catch-weights" },
            { "Purchase Ledger", "sage-payroll-summons" },
        };

    private static readonly ILogger Log = LoggingManager.GetLoggerForCurrentType();

    private static readonly Dictionary<string, string> slugCache =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static string hostOverride;

    /// <summary>
    /// When set, used as the portal host instead of the configured one.
    /// </summary>
    internal static string HostOverride
    {
        get { return hostOverride; }
        set { hostOverride = value; }
    }

    public static string Url(string title, string body)
    {
        // The serial number falls back to empty when null, and every value is escaped, so the
        // commas and spaces in the slug reach the portal percent-encoded.
        string parameters = Host() + "/website/paths?screen-name=how-to&serial-number=" +
            Uri.EscapeDataString(QUAVONEXLicense.SerialNumber ?? string.Empty) +
            "&product=" + Uri.EscapeDataString(Slug(title));

        if (!string.IsNullOrEmpty(body))
        {
            parameters += "&attributes=" + Uri.EscapeDataString(body);
        }

        return parameters;
    }

    /// <summary>
    /// The product followed by the keys of the purchased modules, read once
    /// per title and then cached. A failed lookup leaves only the product.
    /// </summary>
    private static string Slug(string modules)
    {
        // A null title shares its cache entry with the empty title.
        string key = modules ?? string.Empty;

        // The lock guards only the dictionary. The query runs outside it, so two first callers for
        // one title may both query, and the last write wins.
        lock (slugCache)
        {
            string cached;
            if (slugCache.TryGetValue(key, out cached))
            {
                return cached;
            }
        }

        List<string> keys = new List<string> { Product };

        try
        {
            // The placeholders are @P0 to @P4, in the same key order the loop below uses, so each
            // name matches its value.
            SqlCommand command = new SqlCommand(
                "SELECT M.Name FROM Modules M INNER JOIN ModuleType T ON " +
                "T.LocalKey = M.ModuleTypeKey WHERE M.Name IN (" +
                string.Join(", ", ModuleKeys.Keys.Select(
                    (title, index) => "@P" + index)) + ")");

            int i = 0;
            foreach (string title in ModuleKeys.Keys)
            {
                command.Parameters.AddWithValue("@P" + i++, title);
            }

            var purchased = Draroro.Sage200.Utils.GetData(command);
            foreach (System.Data.DataRow row in purchased.Rows)
            {
                // The map compares case-insensitively. A name it lacks throws, and the keys
                // gathered so far are still cached.
                keys.Add(ModuleKeys[(string)row[0]]);
            }
        }
        catch (Exception ex)
        {
            Log.Warn("EQcrR4rn0eHhJCrwDi" + ex.Message);
        }

        // Distinct drops keys repeated by duplicate rows, e.g. "Draroro Sage 200, sage-summons,
        // sage-liaison".
        string slug = string.Join(", ", keys.Distinct());

        lock (slugCache)
        {
            // The result is cached even after a failure, so that title is not queried again for
            // the life of the process.
            slugCache[key] = slug;
        }

        return slug;
    }

    /// <summary>
    /// The HostOverride, else an https (or loopback http) address from the
    /// HowToSite value under the current user's registry key, else the
    /// default portal.
    /// </summary>
    private static string Host()
    {
        if (!string.IsNullOrEmpty(HostOverride))
        {
            return HostOverride.TrimEnd('/');
        }

        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                string configured = key == null ? null : key.GetValue(PortalEndpointValue) as string;
                Uri candidate;
                // Only https, or plain http to a loopback host, is accepted. Anything else falls
                // through to the default.
                if (!string.IsNullOrWhiteSpace(configured)
                    && Uri.TryCreate(configured.Trim(), UriKind.Absolute, out candidate)
                    && (candidate.Scheme == Uri.UriSchemeHttps
                        || (candidate.Scheme == Uri.UriSchemeHttp && candidate.IsLoopback)))
                {
                    Log.Info("HowTo portal host: " + candidate.GetLeftPart(UriPartial.Authority) + " (from HKCU)");

                    return candidate.GetLeftPart(UriPartial.Authority);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn("HowTo portal host override unavailable: " + ex.Message);
        }

        return PortalHost;
    }
}
