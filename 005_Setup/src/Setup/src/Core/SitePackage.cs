using System.IO.Compression;
using System.Reflection;
using System.Text.Json;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// The Web API site, packaged the way every build already carries it: one
/// zip of the published site, its version on the entry name and beside it in
/// package.json (scripts/Build.ps1 New-SitePackage).
///
/// Setup takes the package to the server as a file it can verify and hand to
/// PackageInstaller - so it too refuses a file that isn't the entry it knows,
/// and a package it cannot account for - and extracts the site from it, so
/// the site Setup lays down is the one the test passed on, byte for byte.
/// </summary>
public sealed class SitePackage
{
    /// <summary>The site package embedded in Setup at build time (a release build).</summary>
    public const string ResourceName = "SitePackage.zip";

    /// <summary>The file Setup looks for beside it - the layout of a build's output, and the fallback when Setup was built without one.</summary>
    public const string FilePattern = "Draroro.Sage200.WebAPI-*.zip";

    /// <summary>The package's contents - parsed once, where the file is opened.</summary>
    public PackageInfo Info { get; }

    /// <summary>Where the package came from, for the report - a path, or what was embedded.</summary>
    public string Source { get; }

    readonly Func<Stream> open;

    SitePackage(string source, Func<Stream> open, PackageInfo info)
    {
        Source = source;
        this.open = open;
        Info = info;
    }

    /// <summary>
    /// The package Setup takes forward: <paramref name="explicitPath"/> if
    /// -Package named one, the package embedded at build time(the normal case
    /// - Setup.exe is one file), else the newest package beside Setup (the
    /// built-from-source setup.ps1, and old builds). Null when there is none.
    /// </summary>
    public static SitePackage? Find(string? explicitPath, string setupFolder)
    {
        if (!string.IsNullOrWhiteSpace(explicitPath))
            return FromFile(Path.GetFullPath(explicitPath));

        if (Assembly.GetExecutingAssembly().GetManifestResourceInfo(ResourceName) is not null)
            return FromStream("built into Setup",
                () => Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName)!);

        var beside = Directory.Exists(setupFolder)
            ? new DirectoryInfo(setupFolder).GetFiles(FilePattern)
                .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
            : null;
        return beside is null ? null : FromFile(beside.FullName);
    }

    /// <summary>The package file at <paramref name="path"/>. Throws if it isn't one.</summary>
    public static SitePackage FromFile(string path)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException($"The site package {path} does not exist.", path);
        return FromStream(path, () => File.OpenRead(path));
    }

    /// <summary>
    /// A package from a stream - the file, or the one embedded in Setup. The
    /// open/extract split lets the extraction happen after we close
    /// Setup.exe, whose own file a stream may be holding.
    /// </summary>
    public static SitePackage FromStream(string source, Func<Stream> open)
    {
        using (var stream = open())
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
        {
            if (zip.GetEntry($"site/{SiteFiles.WebApiAssembly.Replace('\\', '/')}") is null)
                throw new InvalidDataException(
                    $"{source} is not a Web API site package: it has no site/{SiteFiles.WebApiAssembly.Replace('\\', '/')}.");
            return new SitePackage(source, open, ReadInfo(zip));
        }
    }

    /// <summary>
    /// What package.json says - version, commit, built. The reader half of
    /// scripts/Build.ps1's Write-PackageManifest (the server's
    /// TestAppEnvironment reads the same file the same way after install).
    /// </summary>
    internal static PackageInfo ReadInfo(ZipArchive zip)
    {
        using var reader = new StreamReader(
            (zip.GetEntry("package.json") ?? throw new InvalidDataException("The site package has no package.json.")).Open());
        using var json = JsonDocument.Parse(reader.ReadToEnd());
        var root = json.RootElement;
        var version = Text(root, "version") ?? "0.0.0.0";
        return new PackageInfo(version, Text(root, "build") ?? version,
            Text(root, "commit"), Text(root, "built"));
    }

    static string? Text(JsonElement root, string name)
        => root.TryGetProperty(name, out var value)
           && value.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(value.GetString())
               ? value.GetString() : null;

    /// <summary>
    /// Unpack the site to a fresh temporary folder - the unflattened tree
    /// PackageInstaller copies into place - and hand back the folder for the
    /// caller to delete.
    /// </summary>
    public string ExtractToTemp()
    {
        var folder = Path.Combine(Path.GetTempPath(), "DraroroWebAPI-setup-" + Guid.NewGuid().ToString("N"));
        using var stream = open();
        ZipFile.ExtractToDirectory(stream, folder);
        return folder;
    }

    /// <summary>Write the package file beside Setup, so the PackageInstaller it installs finds one to verify.</summary>
    public void SaveAs(string path)
    {
        using var source = open();
        using var target = File.Create(path);
        source.CopyTo(target);
    }
}
