using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// Reads and writes the Web API's Web.config: appSettings and connectionStrings.
/// </summary>
public static class WebConfigFile
{
    /// <summary>The connection string's name.</summary>
    public const string AuthConnectionName = "AuthDbContext";

    /// <summary>Settings an install takes out of the file.</summary>
    public static readonly string[] RemovedOnInstall = ["NextOrdersFolder"];

    /// <summary>Sets each non-empty value and the connection string, and takes out the removed settings.</summary>
    public static void ApplyInstall(
        string path, IReadOnlyDictionary<string, string> appSettings, string connectionString)
    {
        XDocument document = Load(path);

        XElement settings = Section(document, "appSettings");
        foreach (var (key, value) in appSettings)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Set(settings, key, value);
            }
        }

        foreach (string removed in RemovedOnInstall)
        {
            Find(settings, "key", removed)?.Remove();
        }

        XElement strings = Section(document, "connectionStrings");
        XElement? existing = Find(strings, "name", AuthConnectionName);
        if (existing == null)
        {
            strings.Add(new XElement(
                "add",
                new XAttribute("name", AuthConnectionName),
                new XAttribute("connectionString", connectionString),
                new XAttribute("providerName", "System.Data.SqlClient")));
        }
        else
        {
            existing.SetAttributeValue("connectionString", connectionString);
        }

        Save(document, path);
    }

    /// <summary>
    /// What an upgrade writes instead of replacing the file: the appSettings and
    /// connectionStrings a previous install wrote, laid over the new package's file.
    /// </summary>
    public static MergeResult MergeForUpgrade(string sitePath, string packagePath)
    {
        XDocument site = Load(sitePath);
        XDocument package = Load(packagePath);

        int carried = 0;
        var newKeys = new List<string>();

        XElement settings = Section(package, "appSettings");
        var siteKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (XElement existing in Section(site, "appSettings").Elements("add"))
        {
            string? key = existing.Attribute("key")?.Value;
            if (key is not { Length: > 0 })
            {
                continue;
            }

            siteKeys.Add(key);
            Set(settings, key, existing.Attribute("value")?.Value ?? "");
            carried++;
        }

        newKeys.AddRange(settings.Elements("add")
            .Select(a => a.Attribute("key")?.Value)
            .OfType<string>()
            .Where(k => !siteKeys.Contains(k)));

        XElement strings = Section(package, "connectionStrings");
        foreach (XElement existing in Section(site, "connectionStrings").Elements("add"))
        {
            string? name = existing.Attribute("name")?.Value;
            if (name is not { Length: > 0 })
            {
                continue;
            }

            Find(strings, "name", name)?.Remove();
            strings.Add(new XElement(existing));
            carried++;
        }

        foreach (string removed in RemovedOnInstall.Where(k => !siteKeys.Contains(k)))
        {
            Find(settings, "key", removed)?.Remove();
            newKeys.Remove(removed);
        }

        Save(package, packagePath);
        return new MergeResult(carried, newKeys);
    }

    /// <summary>What an upgrade's merge carried over, and the package's keys the site did not have.</summary>
    public sealed record MergeResult(int Carried, IReadOnlyList<string> NewKeys);

    /// <summary>One appSetting's value, or <c>null</c> when the file or the key is not there.</summary>
    public static string? AppSetting(string path, string key)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        return Find(Section(Load(path), "appSettings"), "key", key)?.Attribute("value")?.Value;
    }

    /// <summary>One connection string, or <c>null</c> when the file or the name is not there.</summary>
    public static string? ConnectionString(string path, string name)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        return Find(Section(Load(path), "connectionStrings"), "name", name)?.Attribute("connectionString")?.Value;
    }

    private static XDocument Load(string path) => XDocument.Load(path, LoadOptions.PreserveWhitespace);

    private static void Save(XDocument document, string path)
    {
        using var writer = XmlWriter.Create(
            path,
            new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = document.Declaration == null,
            });
        document.Save(writer);
    }

    /// <summary>The named section, added when it is missing.</summary>
    private static XElement Section(XDocument document, string name)
    {
        XElement root = document.Root
            ?? throw new InvalidDataException("Web.config has no <configuration> element.");

        if (root.Element(name) is { } existing)
        {
            return existing;
        }

        var added = new XElement(name);
        root.Add(added);
        return added;
    }

    private static XElement? Find(XElement section, string attribute, string value) =>
        section.Elements("add").FirstOrDefault(e =>
            string.Equals(e.Attribute(attribute)?.Value, value, StringComparison.OrdinalIgnoreCase));

    private static void Set(XElement settings, string key, string value)
    {
        if (Find(settings, "key", key) is { } existing)
        {
            existing.SetAttributeValue("value", value);
            return;
        }

        settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
    }
}
