using System.Xml.Linq;
using Microsoft.Win32;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>Sage 200 on this server: where its App Services are, and the common settings they share.</summary>
public static class SageServer
{
    public const string CommonSettingsFile = "Sage200CommonAppSettings.config";

    /// <summary>
    /// The Sage 200 App Services root, as the site itself finds it (SageAssemblyResolver): the newest version's
    /// INSTALLERWEBPAGEFOLDER under HKLM\SOFTWARE\Sage\Sage200, two levels up. Null when Sage 200 is not installed.
    /// </summary>
    public static string? Discover()
    {
        using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        using var s200 = hklm.OpenSubKey(@"SOFTWARE\Sage\Sage200");
        if (s200 is null)
            return null;

        foreach (var version in s200.GetSubKeyNames().OrderByDescending(v => v, StringComparer.OrdinalIgnoreCase))
        {
            using var key = s200.OpenSubKey(version);
            if (key?.GetValue("INSTALLERWEBPAGEFOLDER") is not string { Length: > 0 } webPage)
                continue;
            string? appServices = Path.GetDirectoryName(Path.GetDirectoryName(webPage));
            if (appServices is not null && Directory.Exists(appServices))
                return appServices;
        }

        return null;
    }

    /// <summary>The App Services' Sage200CommonAppSettings.config (in the root or one of its folders), or null.</summary>
    public static SageCommonSettings? ReadCommonSettings()
    {
        string? root = Discover();
        if (root is null)
            return null;

        string? path = new[] { root }.Concat(Directory.GetDirectories(root))
            .Select(folder => Path.Combine(folder, CommonSettingsFile))
            .FirstOrDefault(File.Exists);
        return path is null ? null : new SageCommonSettings(path);
    }
}

/// <summary>Sage's common application settings: the &lt;add key value&gt; entries of its config file.</summary>
public sealed class SageCommonSettings
{
    /// <summary>The settings the Web API's Web.config takes from Sage's.</summary>
    public static readonly IReadOnlyList<string> CopiedKeys = ["ServiceBaseAddress", "ApplicationRoot"];

    private readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

    public SageCommonSettings(string path)
    {
        Path = path;
        foreach (var add in XDocument.Load(path).Descendants("add"))
            if (add.Attribute("key")?.Value is { Length: > 0 } key)
                values[key] = add.Attribute("value")?.Value ?? "";
    }

    public string Path { get; }

    /// <summary>A setting's value; empty when Sage's file does not have it.</summary>
    public string this[string key] => values.TryGetValue(key, out var value) ? value : "";
}
