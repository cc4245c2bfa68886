using System.IO;
using System.Linq;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary> Installed state of the web API site and its app pool. </summary>
public sealed record WebApiSnapshot(
    bool Installed, string Site, string App, string? PhysicalPath, string? Pool, string? PoolUser, string? PoolState, bool Pool32Bit,
    string? InstalledBuild, string? HostVersion, string? SqlServer, string? Database, string BaseUrl, bool HasRefreshKey, bool InstalledByScript, bool DevelopmentFolder = false)
{
    /// <summary>
    /// The folder is a development folder — it still holds the API's *.csproj.
    /// A deployed API holds only the published output.
    /// </summary>
    public static bool IsDevelopmentFolder(string? folder)
        => folder is not null && Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*.csproj").Any();

    /// <summary> Base URL joined with the application path, ending in a slash. </summary>
    public string SiteUrl => BaseUrl.TrimEnd('/') + "/" + App.Trim('/') + "/";

    /// <summary> Nothing installed. </summary>
    public static WebApiSnapshot NotInstalled { get; } = new(false, "Default Web Site", "Draroro.Sage200.WebAPI", null, null, null, null, true,
        null, null, null, null, "http://localhost/", false, false);
}
