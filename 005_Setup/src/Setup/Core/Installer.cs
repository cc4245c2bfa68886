/*
 * Carries out the setup jobs on this server (install, upgrade, repair, change of pool account,
 * site check and uninstall), plus the read-only checks the page asks for. Every job that changes
 * something starts its own setup log and sends each progress line both there and to the page.
 * Every job but install first builds a snapshot from IIS and the install record and refuses to go
 * on without one. Most then restart the application pool and probe the site with the refresh key
 * from its Web.config. Install and upgrade unpack the package into a temporary folder that is
 * removed whether they succeed or fail. The install record written by install and upgrade is what
 * later jobs use to find the site, and uninstall deletes it.
 */
using System.Runtime.InteropServices;
using static Draroro.Sage200.WebAPI.Setup.Core.SetupPaths;
using static Draroro.Sage200.WebAPI.Setup.Core.WebConfigFile;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// Installs, upgrades, repairs and removes the Web API on this server from the site package.
/// Each step is reported to the page as it is taken and written to the setup log. A failure is logged
/// in full before it is passed on.
/// </summary>
public sealed class Installer : ISetupBackend
{
    /// <summary>
    /// The package can be absent: install and upgrade then throw at their start, before anything is
    /// unpacked or changed.
    /// </summary>
    public Installer(SitePackage package) => Package = package;

    /// <summary>
    /// False because the jobs below really change IIS, the site folder and SQL Server.
    /// </summary>
    public bool IsPreview => false;

    public SitePackage Package { get; }

    /// <summary>
    /// Null when this Setup was given no package.
    /// </summary>
    public PackageInfo? PackageInfo => Package?.Info;

    public IReadOnlyList<string> Sites() => Iis.Sites();

    public IReadOnlyList<string> LocalSqlServers() => SqlTarget.LocalInstances();

    public IReadOnlyList<CheckResult> RunChecks()
    {
        // When IIS cannot be read, the checks still run with an empty site list instead of failing
        // the page.
        IReadOnlyList<string> sites;
        try
        {
            sites = Iis.Sites();
        }
        catch (Exception ex) when (ex is COMException or UnauthorizedAccessException or FileNotFoundException)
        {
            sites = [];
        }

        return PrerequisiteChecker.Run(SageServer.Discover(), SageServer.ReadCommonSettings(), sites);
    }

    public Task<SqlCheck> CheckSqlAsync(SqlTarget target, string database, CancellationToken cancellationToken)
        => WebApiDatabase.CheckAsync(target, database, cancellationToken);

    public AccountCheck CheckAccount(string userName, string password) => PoolAccount.Check(userName, password);

    /// <summary>The server as this Setup sees it: IIS first, the install record where IIS has nothing.</summary>
    public WebApiSnapshot Snapshot()
    {
        // With no install record, the default site and application names are looked up in IIS.
        InstallState? state = InstallState.Read();
        string? site = state?.Site ?? "Default Web Site";
        string? app = state?.App ?? "Draroro.Sage200.WebAPI";

        IisApp? found;

        try
        {
            // IIS errors of these two kinds count as no application found, so the record alone can
            // still describe the install.
            found = Iis.FindApp(site, app);
        }
        catch (Exception ex) when (ex is COMException or FileNotFoundException)
        {
            found = null;
        }

        // Where IIS has no application, the install record says where the files are.
        string? physicalPath = found?.PhysicalPath ?? state?.PhysicalPath;

        // Not installed when IIS has no application and there is no record or its folder is gone;
        // an application found in IIS counts as installed whether or not a record exists.
        if (found is null && (state is null || physicalPath is null || !Directory.Exists(physicalPath)))
            return WebApiSnapshot.NotInstalled;

        // When found is null, the test above guarantees a record exists, so state is not null
        // here.
        string? pool = found?.Pool ?? state!.Pool;
        IisPool? poolInfo = Iis.FindPool(pool);
        string webConfig = Path.Combine(physicalPath!, "Web.config");
        (string server, string database) = SqlTarget.Parse(WebConfigFile.ConnectionString(webConfig, "AuthDbContext"));
        // The recorded build only counts while the folder still holds the version the record saw.
        string? hostVersion = SiteFiles.HostVersion(physicalPath!);
        // For example, a record holding version 1.2 while the folder now reports 1.3 gives no
        // build. A record with no version keeps its build.
        string? build = state is not null && (state.HostVersion is null || state.HostVersion == hostVersion)
            ? state.Build : null;

        // The pool user falls back to the identity type, and the pool state reads "missing" when
        // the pool is not found. The last three flags record whether a refresh key is set, whether
        // the snapshot was built without a record, and whether the folder is a development one.
        return new WebApiSnapshot(true, site!, app!, physicalPath!, pool,
            poolInfo?.UserName ?? poolInfo?.IdentityType, poolInfo?.State ?? "missing", poolInfo?.Enable32Bit ?? false,
            build, hostVersion, server, database, Iis.BaseUrl(site!),
            !string.IsNullOrEmpty(WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey")),
            state is null, WebApiSnapshot.IsDevelopmentFolder(physicalPath));
    }

    /// <summary>
    /// Unlike the other jobs, install does not require an existing install. It takes the site,
    /// pool, account and database from the request.
    /// </summary>
    public async Task<InstallResult> InstallAsync(InstallRequest request, IProgress<string> page, CancellationToken cancellationToken)
    {
        SetupLog log = SetupLog.Start("Install");
        IProgress<string> progress = log.Tee(page);
        SitePackage package = Package ?? throw new InvalidOperationException("This Setup has no site package to install.");
        // Read before unpacking, so a server without the Sage common settings fails before
        // anything is changed.
        SageCommonSettings settings = SageServer.ReadCommonSettings()
            ?? throw new InvalidOperationException("Sage200CommonAppSettings.config was not found: run Setup on the Sage 200 server.");

        SiteChoice site = request.Site;
        log.Write($"Request: site {site.Site}/{site.App} at {site.PhysicalPath}, pool {site.Pool} as {request.Account.UserName}; SQL {request.Sql.Server} database {request.Database}; API user {request.ApiUser ?? "(none)"}");

        progress.Report("Unpacking the site package " + package.Info.Display);
        // The staged folder is removed by the finally block on every path out of the try.
        string staged = package.ExtractToTemp();
        try
        {
            // Schema first: if the database rejects it, nothing has been written to IIS.
            string sql = await File.ReadAllTextAsync(Path.Combine(staged, "DraroroWebAPI.sql"), cancellationToken);
            // The database is created or brought up to the packaged script, then the pool account
            // gets access to it.
            await WebApiDatabase.EnsureAsync(request.Sql, request.Database, sql, progress, cancellationToken);
            await WebApiDatabase.GrantPoolAccountAsync(request.Sql, request.Database, request.Account.UserName, progress, cancellationToken);

            string source = Path.Combine(staged, "site");
            SiteFiles.Copy(source, site.PhysicalPath, progress);

            string webConfig = Path.Combine(site.PhysicalPath, "Web.config");
            if (File.Exists(webConfig))
            {
                // The backup name adds a local time stamp of the form yyyyMMdd-HHmmss, so a second
                // backup within the same second overwrites the first.
                string backup = webConfig + DateTime.Now.ToString(".yyyyMMdd-HHmmss") + ".bak";
                File.Copy(webConfig, backup, overwrite: true);
                progress.Report("Kept the earlier Web.config as " + Path.GetFileName(backup));
            }

            // On install the packaged Web.config replaces the site's outright; only upgrade
            // carries old settings across.
            File.Copy(Path.Combine(source, "Web.config"), webConfig, overwrite: true);

            // A new key on every install: it goes into Web.config, into the result and to the
            // probe.
            string refreshKey = Secrets.New(32);
            Dictionary<string, string> sageSettings = SageSettings(settings);
            // Plugins come from the site's SageAddOns folder.
            sageSettings["Plugins:Source"] = "SageAddOns";
            sageSettings["Plugins:Watch"] = "true";
            sageSettings["Plugins:RefreshKey"] = refreshKey;

            WebConfigFile.ApplyInstall(webConfig, sageSettings, SqlTarget.SiteConnectionString(request.Sql.Server, request.Database));
            progress.Report($"Wrote Web.config: Sage at {settings["ServiceBaseAddress"]}, plugins from the Sage add-on packages, database {request.Sql.Server} / {request.Database}");

            // The pool gets its identity before the application is pointed at it.
            Iis.ConfigurePool(site.Pool, request.Account.UserName, request.Account.Password);
            progress.Report("Application pool " + site.Pool + ": .NET 4, integrated, 32-bit, running as " + request.Account.UserName);

            Iis.EnsureApp(site.Site, site.App, site.PhysicalPath, site.Pool);
            progress.Report("IIS application /" + site.App + " under " + site.Site);

            // Modify rights go to both the site folder and the shared data folder.
            await SiteFiles.GrantModifyAsync(request.Account.UserName, [site.PhysicalPath, DataFolder], progress, cancellationToken);

            // Written before the site is started, so a failed start or probe still leaves a record
            // that upgrade, repair and uninstall can find. The host version is read after the new
            // files are in place.
            new InstallState(site.Site, site.App, site.PhysicalPath, site.Pool, request.Sql.Server, request.Database,
                package.Info.Build, SiteFiles.HostVersion(site.PhysicalPath), DateTimeOffset.UtcNow, null).Write();

            SiteCheck check = await StartAndCheckAsync(site.Site, site.App, site.Pool, refreshKey, progress, cancellationToken);

            string? apiPassword = null;
            string? apiNote = null;
            // Only a non-empty name creates a user. An existing user keeps its password, so
            // apiPassword stays null and only a note is returned; a new password exists only in
            // this result.
            if (request.ApiUser is { Length: > 0 } apiUser)
            {
                if (await WebApiDatabase.ApiUserExistsAsync(request.Sql, request.Database, apiUser, cancellationToken))
                {
                    apiNote = $"The API user '{apiUser}' already exists: its password was not changed.";
                    progress.Report(apiNote);
                }
                else
                {
                    apiPassword = Secrets.New(20);
                    await WebApiDatabase.CreateApiUserAsync(request.Sql, request.Database, apiUser, apiPassword, cancellationToken);
                    progress.Report("Created the API user '" + apiUser + "'");
                }
            }

            log.Write($"Install complete: {check.BaseUrl} healthy={check.Healthy}");
            return new InstallResult(check.BaseUrl, refreshKey, request.ApiUser, apiPassword, apiNote, check);
        }
        catch (Exception ex)
        {
            // The whole exception, with its stack, goes to the log; the rethrow keeps the original
            // for the caller.
            log.Write("FAILED: " + ex);
            throw;
        }
        finally
        {
            // Removal errors here are swallowed, so clean-up never hides how the job ended.
            TryDelete(staged);
        }
    }

    public async Task<SiteCheck> UpgradeAsync(IProgress<string> page, CancellationToken cancellationToken)
    {
        SetupLog log = SetupLog.Start("Upgrade");
        IProgress<string> progress = log.Tee(page);
        SitePackage package = Package ?? throw new InvalidOperationException("This Setup has no site package to install.");
        // Throws when nothing is installed or the folder is a development folder.
        WebApiSnapshot snapshot = RequireInstalled();

        log.Write($"Upgrading {snapshot.Site}/{snapshot.App} at {snapshot.PhysicalPath} from {snapshot.InstalledBuild ?? snapshot.HostVersion} to {package.Info.Display}");

        string webConfig = Path.Combine(snapshot.PhysicalPath!, "Web.config");
        // Checked before unpacking: without the old Web.config there are no settings to carry
        // across.
        if (!File.Exists(webConfig))
            throw new InvalidOperationException(webConfig + " is missing: there are no site settings to keep. Uninstall, then install again.");

        progress.Report("Unpacking the site package " + package.Info.Display);
        string staged = package.ExtractToTemp();
        try
        {
            // Nothing is replaced while the site is running.
            await Iis.StopPoolAsync(snapshot.Pool!, cancellationToken);
            progress.Report("Stopped the application pool " + snapshot.Pool);

            // The untouched Web.config is backed up before any file is replaced.
            string backup = webConfig + DateTime.Now.ToString(".yyyyMMdd-HHmmss") + ".bak";
            File.Copy(webConfig, backup, overwrite: true);
            progress.Report("Backed up Web.config as " + Path.GetFileName(backup));

            string source = Path.Combine(staged, "site");
            // The new build's Web.config is copied to the staged folder and merged there, so the
            // live file is not touched until the new files are in place.
            string mergedConfig = Path.Combine(staged, "Web.merged.config");
            File.Copy(Path.Combine(source, "Web.config"), mergedConfig);
            // The site's own settings are carried into the new build's Web.config; keys new in this
            // build are reported.
            MergeResult merged = WebConfigFile.MergeForUpgrade(webConfig, mergedConfig);

            // Web.config is copied after the site files, so the merged file is the one left in
            // place.
            SiteFiles.Copy(source, snapshot.PhysicalPath!, progress);
            File.Copy(mergedConfig, webConfig, overwrite: true);
            progress.Report($"Web.config from the new build with the site's {merged.Carried} settings kept"
                + (merged.NewKeys.Count > 0 ? "; new: " + string.Join(", ", merged.NewKeys) : ""));

            // The identity already in place is kept.
            Iis.ConfigurePool(snapshot.Pool!, null, null);

            if (snapshot.PoolUser is { } account && account.Contains('\\'))
                await SiteFiles.GrantModifyAsync(account, [snapshot.PhysicalPath!, DataFolder], progress, cancellationToken);

            // Without a record, one is rebuilt from the snapshot with the install time set to now;
            // either way the build, host version and upgrade time are then updated.
            InstallState state = InstallState.Read() ?? new InstallState(snapshot.Site, snapshot.App, snapshot.PhysicalPath,
                snapshot.Pool, snapshot.SqlServer, snapshot.Database, null, null, DateTimeOffset.UtcNow, null);
            (state with
            {
                Build = package.Info.Build,
                HostVersion = SiteFiles.HostVersion(snapshot.PhysicalPath!),
                UpgradedUtc = DateTimeOffset.UtcNow,
            }).Write();

            // The refresh key is read from the merged Web.config that is now live.
            SiteCheck check = await StartAndCheckAsync(snapshot.Site, snapshot.App, snapshot.Pool!,
                WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"), progress, cancellationToken);
            log.Write($"Upgrade complete: healthy={check.Healthy}");
            return check;
        }
        catch (Exception ex)
        {
            log.Write("FAILED: " + ex);
            throw;
        }
        finally
        {
            TryDelete(staged);
        }
    }

    /// <summary>
    /// Needs no package: it reapplies the pool settings, the application path and the folder rights
    /// to the files already on disk.
    /// </summary>
    public async Task<SiteCheck> RepairAsync(IProgress<string> page, CancellationToken cancellationToken)
    {
        SetupLog log = SetupLog.Start("Repair");
        IProgress<string> progress = log.Tee(page);
        WebApiSnapshot snapshot = RequireInstalled();

        try
        {
            Iis.ConfigurePool(snapshot.Pool!, null, null);
            progress.Report("Application pool " + snapshot.Pool + ": .NET 4, integrated, 32-bit, profile loaded, no idle time-out");

            Iis.EnsureApp(snapshot.Site, snapshot.App, snapshot.PhysicalPath!, snapshot.Pool!);
            progress.Report($"IIS application /{snapshot.App} under {snapshot.Site} points at {snapshot.PhysicalPath}");

            // For example, 1 gives "Removed 1 Sage.* file from bin", 3 gives "files", and 0 gives
            // the "No Sage.* files" line.
            int removed = SiteFiles.RemoveSageFromBin(snapshot.PhysicalPath!);
            progress.Report(removed > 0 ? $"Removed {removed} Sage.* file{(removed == 1 ? "" : "s")} from bin" : "No Sage.* files in bin");

            // A recycle alone confirms nothing about the files, so this is a stop and a start: the next
            // request then loads them from the folder as it is now.
            if (snapshot.PoolUser is { } account && account.Contains('\\'))
                await SiteFiles.GrantModifyAsync(account, [snapshot.PhysicalPath!, DataFolder], progress, cancellationToken);

            await Iis.StopPoolAsync(snapshot.Pool!, cancellationToken);

            string webConfig = Path.Combine(snapshot.PhysicalPath!, "Web.config");
            SiteCheck check = await StartAndCheckAsync(snapshot.Site, snapshot.App, snapshot.Pool!,
                WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"), progress, cancellationToken);
            log.Write($"Repair complete: healthy={check.Healthy}");
            return check;
        }
        catch (Exception ex)
        {
            log.Write("FAILED: " + ex);
            throw;
        }
    }

    /// <summary>
    /// The SQL target is optional. Without it, the database is left as it is and only IIS and the
    /// folder rights change.
    /// </summary>
    public async Task<SiteCheck> ChangeAccountAsync(PoolIdentity account, SqlTarget? sql, IProgress<string> page, CancellationToken cancellationToken)
    {
        SetupLog log = SetupLog.Start("ChangeAccount");
        IProgress<string> progress = log.Tee(page);
        WebApiSnapshot snapshot = RequireInstalled();

        try
        {
            // Access is granted only when a SQL target is given and the snapshot knows the
            // database. Otherwise a warning is shown, but only when the account differs from the
            // current pool user, compared without regard to case.
            if (sql is not null && snapshot.Database is { } database)
            {
                await WebApiDatabase.GrantPoolAccountAsync(sql, database, account.UserName, progress, cancellationToken);
            }
            else if (!string.Equals(account.UserName, snapshot.PoolUser, StringComparison.OrdinalIgnoreCase))
            {
                progress.Report($"No SQL sign-in: {account.UserName} must already have access to the {snapshot.Database} database");
            }

            Iis.ConfigurePool(snapshot.Pool!, account.UserName, account.Password);
            progress.Report("Application pool " + snapshot.Pool + " now runs as " + account.UserName);

            // Unlike upgrade and repair, rights are granted to the given account name without
            // checking its form.
            await SiteFiles.GrantModifyAsync(account.UserName, [snapshot.PhysicalPath!, DataFolder], progress, cancellationToken);
            // Stopped so that the start that follows runs under the new identity.
            await Iis.StopPoolAsync(snapshot.Pool!, cancellationToken);

            string webConfig = Path.Combine(snapshot.PhysicalPath!, "Web.config");
            SiteCheck check = await StartAndCheckAsync(snapshot.Site, snapshot.App, snapshot.Pool!,
                WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"), progress, cancellationToken);
            log.Write($"Account change complete: healthy={check.Healthy}");
            return check;
        }
        catch (Exception ex)
        {
            log.Write("FAILED: " + ex);
            throw;
        }
    }

    public Task<SiteCheck> CheckSiteAsync(CancellationToken cancellationToken)
    {
        // Changes are not allowed, so a development folder can still be probed. Nothing is
        // restarted and nothing is logged.
        WebApiSnapshot snapshot = RequireInstalled(changes: false);
        string webConfig = Path.Combine(snapshot.PhysicalPath!, "Web.config");
        return SiteProbe.RunAsync(snapshot.BaseUrl!, snapshot.App!, WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"), cancellationToken);
    }

    public async Task UninstallAsync(bool removeFiles, IProgress<string> page, CancellationToken cancellationToken)
    {
        SetupLog log = SetupLog.Start("Uninstall");
        IProgress<string> progress = log.Tee(page);
        WebApiSnapshot snapshot = RequireInstalled();

        try
        {
            // False when the application was already gone; that is reported rather than failing.
            bool removed = Iis.RemoveApp(snapshot.Site, snapshot.App);
            progress.Report(removed ? "Removed the IIS application /" + snapshot.App : "The IIS application /" + snapshot.App + " was already gone");

            // Another application on the same pool still needs it: the pool stays.
            if (snapshot.Pool is { } pool)
            {
                // Asked after this application is removed, so it no longer counts among the pool's
                // users.
                IReadOnlyList<string> users = Iis.AppsUsingPool(pool);
                if (users.Count > 0)
                {
                    progress.Report($"Kept the application pool {pool}: {string.Join(", ", users)} still use{(users.Count == 1 ? "s" : "")} it");
                }
                else
                {
                    // The pool is stopped before it is removed.
                    await Iis.StopPoolAsync(pool, cancellationToken);
                    progress.Report(Iis.RemovePool(pool) ? "Removed the application pool " + pool : "The application pool " + pool + " was already gone");
                }
            }

            if (removeFiles && snapshot.PhysicalPath is { } folder && Directory.Exists(folder))
            {
                string webConfig = Path.Combine(folder, "Web.config");
                if (File.Exists(webConfig))
                {
                    // TrimEnd keeps the copy beside the folder rather than inside it:
                    // C:\inetpub\WebAPI\ gives C:\inetpub\WebAPI.Web.config.bak, which survives
                    // the deletion below.
                    string kept = folder.TrimEnd('\\') + ".Web.config.bak";
                    File.Copy(webConfig, kept, overwrite: true);
                    progress.Report("Kept Web.config as " + kept);
                }

                Directory.Delete(folder, recursive: true);
                progress.Report("Deleted " + folder);
            }
            else if (snapshot.PhysicalPath is { } keptFolder && Directory.Exists(keptFolder))
            {
                progress.Report("Left the site files in " + keptFolder);
            }

            // Only the record is deleted; the database is never dropped here.
            InstallState.Delete();
            progress.Report($"The database {snapshot.Database ?? "DraroroWebAPI"} on {snapshot.SqlServer ?? "SQL Server"} is kept (it holds the API users); delete it in SQL Server Management Studio if it is no longer wanted");
            log.Write("Uninstall complete");
        }
        catch (Exception ex)
        {
            log.Write("FAILED: " + ex);
            throw;
        }
    }

    /// <summary>
    /// The Sage settings the Web API reads, copied from this server's common settings into its own Web.config.
    /// </summary>
    internal static Dictionary<string, string> SageSettings(SageCommonSettings settings)
        => SageCommonSettings.CopiedKeys.ToDictionary(k => k, k => settings[k], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starts the pool and probes the site's base URL and application. Each probe line is shown
    /// with "Warning: ", no prefix for a pass, or "Problem: " for any other outcome. The result
    /// comes back healthy or not and is never thrown, so callers log it and return it.
    /// </summary>
    private async Task<SiteCheck> StartAndCheckAsync(string siteName, string appName, string pool,
        string? refreshKey, IProgress<string> progress, CancellationToken cancellationToken)
    {
        Iis.StartPool(pool);
        progress.Report("Started the site; waiting for its first answer (the first start loads every plugin: up to a few minutes)");

        SiteCheck check = await SiteProbe.RunAsync(Iis.BaseUrl(siteName), appName, refreshKey, cancellationToken);
        foreach ((CheckOutcome outcome, string message) in check.Lines())
            progress.Report((outcome switch { CheckOutcome.Warning => "Warning: ", CheckOutcome.Pass => "", _ => "Problem: " }) + message);

        return check;
    }

    /// <summary>
    /// The null checks on folder and pool are what make the ! on those values in the callers sound.
    /// </summary>
    private WebApiSnapshot RequireInstalled(bool changes = true)
    {
        WebApiSnapshot snapshot = Snapshot();
        if (!snapshot.Installed || snapshot.PhysicalPath is null || snapshot.Pool is null)
            throw new InvalidOperationException("The Web API is not installed on this server.");

        // A development project folder is never changed.
        if (changes && snapshot.DevelopmentFolder)
            throw new InvalidOperationException($"{snapshot.PhysicalPath} is a development project folder (it holds a .csproj): Setup changes nothing there.");

        return snapshot;
    }

    /// <summary>
    /// Only I/O and permission errors are swallowed; anything else still propagates.
    /// </summary>
    private static void TryDelete(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Left in the system temp: never worth failing the job for.
        }
    }
}
