using System.ComponentModel;
using System.Diagnostics;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>The site's files in its folder.</summary>
public static class SiteFiles
{
    /// <summary>The Web API's own assembly, under the site folder.</summary>
    public const string WebApiAssembly = @"bin\Draroro.Sage200.WebAPI.dll";

    /// <summary>The Web API's file version in the folder, or null when it is not there.</summary>
    public static string? HostVersion(string folder)
    {
        string path = Path.Combine(folder, WebApiAssembly.Replace('\\', Path.DirectorySeparatorChar));
        return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : null;
    }

    /// <summary>Copies the package's site over the folder. Web.config is left to the caller, which keeps the site's.</summary>
    public static void Copy(string source, string target, IProgress<string> progress)
    {
        int count = 0;
        foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            string relative = file[(source.TrimEnd(Path.DirectorySeparatorChar).Length + 1)..];
            if (string.Equals(relative, "Web.config", StringComparison.OrdinalIgnoreCase))
                continue;
            string to = Path.Combine(target, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(file, to, overwrite: true);
            count++;
        }

        progress.Report($"Copied {count} files to {target}");
    }

    /// <summary>Sage's own assemblies in bin shadow the server's: the site loads them from Sage's folder instead.</summary>
    public static int RemoveSageFromBin(string folder)
    {
        string bin = Path.Combine(folder, "bin");
        if (!Directory.Exists(bin))
            return 0;
        string[] files = Directory.GetFiles(bin, "Sage.*");
        foreach (string file in files)
            File.Delete(file);
        return files.Length;
    }

    /// <summary>Gives the account modify rights on each folder (icacls), creating the folder first.</summary>
    public static async Task GrantModifyAsync(string account, IEnumerable<string> folders, IProgress<string> progress, CancellationToken cancellationToken)
    {
        foreach (string folder in folders)
        {
            Directory.CreateDirectory(folder);
            var start = new ProcessStartInfo("icacls", $"\"{folder}\" /grant \"{account}:(OI)(CI)M\" /Q")
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            try
            {
                using var process = Process.Start(start)!;
                string error = await process.StandardError.ReadToEndAsync();
                await Task.Run(process.WaitForExit, cancellationToken);
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"icacls could not give {account} modify rights on {folder}: {error.Trim()}");
                progress.Report($"Gave {account} modify rights on {folder}");
            }
            catch (Win32Exception)
            {
                // No Windows ACLs here: say what would have been done.
                progress.Report($"No icacls on this machine: {account} would get modify rights on {folder}");
            }
        }
    }
}
