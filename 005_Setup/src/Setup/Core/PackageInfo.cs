namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>What a site package's package.json says about the build it carries.</summary>
public sealed class PackageInfo(string version, string build, string? commit, string? built)
{
    public string Version { get; } = version;
    public string Build { get; } = build;
    public string? Commit { get; } = commit;
    public string? Built { get; } = built;

    /// <summary>The build, with its commit when the package names one.</summary>
    public string Display => Commit is null ? Build : $"{Build} ({Commit[..Math.Min(7, Commit.Length)]})";
}
