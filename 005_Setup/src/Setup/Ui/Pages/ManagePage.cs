/*
 * Describes the Web API already on this server, from the session's snapshot, and offers five
 * actions; each one hands SetupForm.RunManageFlow the pages to step through. Upgrade, Repair and
 * the account change each run a ProgressPage job that stores its SiteCheck in Session.LastCheck,
 * followed by a CheckPage made with runCheck false; only the Check action passes runCheck true.
 * Uninstall takes RemoveFiles from the UninstallPage shown before its job, and it is the only flow
 * that passes closeAfter.
 */
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>The Web API is already on this server: what is there, and what Setup can do with it.</summary>
internal sealed class ManagePage : WizardPage
{
    public ManagePage(SetupSession session, SetupForm form) : base(session)
    {
        var installed = session.Snapshot;
        AddBullets(
            $"The IIS application /{installed.App} under {installed.Site}, at {installed.SiteUrl}",
            $"Files in {installed.PhysicalPath}, build {installed.InstalledBuild ?? installed.HostVersion ?? "unknown"}",
            $"Application pool {installed.Pool} ({installed.PoolState}), running as {installed.PoolUser}",
            $"Database {installed.Database} on {installed.SqlServer}");
        if (installed.DevelopmentFolder)
            AddText("The folder is a development project: Setup only checks it.", color: Theme.Warn);
        AddText("");

        // With no package info, the button reads "Upgrade to build " with nothing after it.
        string build = session.Backend.PackageInfo?.Display ?? "";
        AddAction("Upgrade to build " + build, "Replaces the site's files, keeping its Web.config settings.",
            () => form.RunManageFlow([Job(session, "Upgrade", "Upgrading the Web API", (log, ct) => session.Backend.UpgradeAsync(log, ct)), new CheckPage(session, runCheck: false)]));
        AddAction("Repair", "Puts the pool, the application and the files back in order, then checks the site.",
            () => form.RunManageFlow([Job(session, "Repair", "Repairing the Web API", (log, ct) => session.Backend.RepairAsync(log, ct)), new CheckPage(session, runCheck: false)]));
        // The sign-in and account pages come before the job. The job's lambda reads
        // session.Account and session.Sql only when it runs, so it gets what those pages left in
        // the session.
        AddAction("Change the account or password", "The Windows account the web service runs as.",
            () => form.RunManageFlow([new SqlPage(session, SqlPage.Mode.SignInOnly), new AccountPage(session, changing: true),
                Job(session, "Change", "Changing the account", (log, ct) => session.Backend.ChangeAccountAsync(session.Account!, session.Sql, log, ct)),
                new CheckPage(session, runCheck: false)]));
        AddAction("Check", "Asks the site how it is and signs in to Sage as its account.",
            () => form.RunManageFlow([new CheckPage(session, runCheck: true)]));
        // One instance serves both as a page and as the source of RemoveFiles. The removal job
        // reads that value when it runs, after the user has left the page.
        var uninstall = new UninstallPage(session);
        AddAction("Uninstall", "Removes the Web API from IIS; its database is kept.",
            () => form.RunManageFlow([uninstall, new ProgressPage(session, "Removing", "Removing the Web API", "",
                (log, ct) => session.Backend.UninstallAsync(uninstall.RemoveFiles, log, ct), "Close")], closeAfter: true));
    }

    public override string StepName => "Manage";
    public override string Heading => "The Web API is installed on this server";
    public override string SubHeading => "Upgrade, repair, change its account, check or remove it.";
    public override string NextText => "Close";

    /// <summary>A job that ends in a site check, kept for the check page after it.</summary>
    private static ProgressPage Job(SetupSession session, string step, string heading, Func<IProgress<string>, CancellationToken, Task<SiteCheck>> job) =>
        new(session, step, heading, "", async (log, ct) => session.LastCheck = await job(log, ct), "Next");

    /// <summary>
    /// Each action is a primary button with its detail beneath it in quiet text.
    /// </summary>
    private void AddAction(string text, string detail, Action run)
    {
        Add(MakeButton(text, (_, _) => run(), primary: true), 2);
        AddText(detail, color: Theme.Quiet);
    }
}
