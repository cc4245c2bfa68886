namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// What the wizard asks of the machine, behind one interface.
///
/// Every operation takes an <see cref="IProgress{T}"/> for log lines and a
/// <see cref="CancellationToken"/>.
/// </summary>
public interface ISetupBackend
{
    /// <summary>Whether this is a preview run.</summary>
    bool IsPreview { get; }

    /// <summary>The Setup package.</summary>
    SitePackage Package { get; }

    /// <summary>What the package tells about itself, for the Options page.</summary>
    PackageInfo PackageInfo { get; }

    /// <summary>The machine as it is now: for the Welcome page's assessment.</summary>
    WebApiSnapshot Snapshot();

    /// <summary>The Welcome page's environment checks.</summary>
    IReadOnlyList<CheckResult> RunChecks();

    /// <summary>The sites the Welcome page's drop-downs offer.</summary>
    IReadOnlyList<string> Sites();

    /// <summary>
    /// The SQL Server instances this computer has, for the Welcome page's drop-down.
    /// </summary>
    IReadOnlyList<string> LocalSqlServers();

    /// <summary>Opens the SQL Server with the credentials asked of the operator.</summary>
    Task<SqlCheck> CheckSqlAsync(SqlTarget target, string database, CancellationToken cancellationToken);

    /// <summary>Checks a Windows account before it is put to a pool identity.</summary>
    AccountCheck CheckAccount(string userName, string password);

    /// <summary>
    /// Sets the Web API up as the request asks.
    /// </summary>
    Task<InstallResult> InstallAsync(
        InstallRequest request,
        IProgress<string> log,
        CancellationToken cancellationToken);

    /// <summary>Replaces the site's files, keeping web.config's values.</summary>
    Task<SiteCheck> UpgradeAsync(IProgress<string> log, CancellationToken cancellationToken);

    /// <summary>Puts the Web API back in order from what is installed already.</summary>
    Task<SiteCheck> RepairAsync(IProgress<string> log, CancellationToken cancellationToken);

    /// <summary>Moves a site to another Windows account.</summary>
    Task<SiteCheck> ChangeAccountAsync(
        PoolIdentity account, SqlTarget sql, IProgress<string> log, CancellationToken cancellationToken);

    /// <summary>Re-checks the site, for the Finish page's "Check that it works" button.</summary>
    Task<SiteCheck> CheckSiteAsync(CancellationToken cancellationToken);

    /// <summary>Removes the Web API, and its files when asked.</summary>
    Task UninstallAsync(bool removeFiles, IProgress<string> log, CancellationToken cancellationToken);
}
