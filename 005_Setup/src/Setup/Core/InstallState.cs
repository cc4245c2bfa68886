using System.Text.Json;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>Written once an install has finished, so an upgrade knows where it is and what it replaced.</summary>
public sealed record InstallState(
    string Site,
    string App,
    string PhysicalPath,
    string Pool,
    string SqlServer,
    string Database,
    string? Build,
    // The Web API's version in the folder when this record was written: a different version there means
    // the files were replaced outside this Setup.
    string? HostVersion,
    DateTimeOffset InstalledUtc,
    DateTimeOffset? UpgradedUtc)
{
    // One place, everywhere the record is read or written, so neither differs from any other.
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    public static InstallState? Read(string? path = null)
    {
        path ??= SetupPaths.StateFile;
        if (!File.Exists(path))
            return null;

        try
        {
            return JsonSerializer.Deserialize<InstallState>(File.ReadAllText(path), Options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public void Write(string? path = null)
    {
        path ??= SetupPaths.StateFile;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, Options));
    }

    public static void Delete(string? path = null)
    {
        path ??= SetupPaths.StateFile;
        if (File.Exists(path))
            File.Delete(path);
    }
}
