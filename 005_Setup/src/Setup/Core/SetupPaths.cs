using System.Security.Cryptography;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>Where Setup keeps its install record and its logs: the SETUP_DATA folder when set (Mono's common application data is one machine-wide /usr/share).</summary>
public static class SetupPaths
{
    public static string DataFolder { get; } = Environment.GetEnvironmentVariable("SETUP_DATA") is { Length: > 0 } folder ? folder : Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Draroro", "Sage200WebAPI Setup");

    public static string StateFile => Path.Combine(DataFolder, "install.json");
}

/// <summary>One job's log file in the data folder: every line the page shows, timed, and what went wrong in full.</summary>
public sealed class SetupLog
{
    private readonly string path;

    private SetupLog(string path) => this.path = path;

    public static SetupLog Start(string job)
    {
        Directory.CreateDirectory(SetupPaths.DataFolder);
        var log = new SetupLog(Path.Combine(SetupPaths.DataFolder, $"{job}-{DateTime.Now:yyyyMMdd-HHmmss}.log"));
        log.Write($"{job} by {Environment.UserDomainName}\\{Environment.UserName} on {Environment.MachineName}");
        return log;
    }

    /// <summary>Passes each line to the page and writes it here too.</summary>
    public IProgress<string> Tee(IProgress<string> page) => new Tee(this, page);

    public void Write(string line)
    {
        lock (path)
            File.AppendAllText(path, $"{DateTime.Now:HH:mm:ss} {line}{Environment.NewLine}");
    }
}

file sealed class Tee(SetupLog log, IProgress<string> page) : IProgress<string>
{
    public void Report(string value)
    {
        log.Write(value);
        page.Report(value);
    }
}

/// <summary>Random keys and passwords.</summary>
public static class Secrets
{
    private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

    public static string New(int length) => RandomNumberGenerator.GetString(Characters, length);
}
