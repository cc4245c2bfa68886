/*
 * Shows the result of Session.Backend.CheckSiteAsync as a list of marked lines under a summary.
 * When shown, it reuses Session.LastCheck unless the page was built to run its own check or none
 * exists; Check again always runs a fresh one. While a check runs, the running flag keeps Done
 * disabled, and each result is stored back in the session.
 */
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>
/// The closing status screen: what the site's own checks found about the site that was just installed.
/// </summary>
internal sealed class CheckPage : WizardPage
{
    /// <summary>
    /// True makes OnShownAsync ignore a check already held in the session.
    /// </summary>
    private readonly bool runCheck;
    private readonly TableLayoutPanel findings;
    private readonly Label summary;
    private readonly Button again;
    private bool running;

    public CheckPage(SetupSession session, bool runCheck) : base(session)
    {
        this.runCheck = runCheck;

        findings = Add(new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Top });
        findings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

        summary = AddText("");

        again = Add(MakeButton("Check again", async (_, _) => await RunAsync()));

        AddText("The site's own log is in its Logs folder; Setup's logs are in " + SetupPaths.DataFolder + ".",
            color: Theme.Quiet);
    }

    public override string StepName => "Check";
    public override string Heading => "Checking the Web API";
    public override string SubHeading => "The site's status and a Sage sign-in as its account.";
    public override string NextText => "Done";

    public override bool CanGoBack => false;
    public override bool CanGoNext => !running;
    public override string CancelText => "Close";

    public override async Task OnShownAsync()
    {
        // Re-use a check already run, unless this page is asked to run its own.
        if (runCheck || Session.LastCheck == null)
            await RunAsync();
        else
            Show(Session.LastCheck);
    }

    /// <summary>Runs the site's own status checks and reads the answer.</summary>
    private async Task RunAsync()
    {
        running = true;
        again.Enabled = false;
        summary.Text = "Calling the site (a site that has just started can take a minute or two to answer)…";
        summary.ForeColor = Theme.Quiet;
        // Raised before the await so the form disables Done while the call is outstanding.
        NotifyChanged();
        try
        {
            // The call cannot be cancelled from this page; it lasts as long as the site takes to
            // answer.
            Session.LastCheck = await Session.Backend.CheckSiteAsync(CancellationToken.None);
            Show(Session.LastCheck);
        }
        catch (Exception ex)
        {
            // The findings from an earlier check stay on screen, and only the summary reports the
            // failure.
            summary.Text = "The check could not run: " + ex.Message;
            summary.ForeColor = Theme.Fail;
        }
        finally
        {
            // Runs on success and failure alike, so Done and Check again always come back.
            running = false;
            again.Enabled = true;
            NotifyChanged();
        }
    }

    /// <summary>Redraws the findings from a check's result.</summary>
    private void Show(SiteCheck check)
    {
        ShowCheck(findings, check);
        // Healthy alone picks the summary; the individual lines come from check.Lines() through
        // ShowCheck.
        if (check.Healthy)
        {
            summary.Text = "The Web API is working.";
            summary.ForeColor = Theme.Pass;
        }
        else
        {
            summary.Text = "Something needs attention: see above. Repair fixes the IIS side; " +
                           "a failed Sage sign-in usually means the account is not a Sage 200 user or has no companies.";
            summary.ForeColor = Theme.Fail;
        }
    }
}
