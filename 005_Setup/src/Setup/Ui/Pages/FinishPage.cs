/*
 * Ends an install by showing Session.Result: the findings of the site's checks, the address
 * callers use, the API user's one-time password and any note about that user, and where Setup's
 * log is kept. Its button asks the backend to check the site again and shows that check in the
 * same findings table.
 */
namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>The end of an install: where the site is, the API user's password (shown once), and the site's checks.</summary>
internal sealed class FinishPage : WizardPage
{
    private readonly TableLayoutPanel findings;

    public FinishPage(SetupSession session) : base(session)
    {
        // The findings table is added first so that it stays above the text added when the page is
        // shown, and every later check is shown in it too.
        findings = Add(new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Top }, 8);
        findings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        Add(MakeButton("Check that it works", async (_, _) => await CheckAsync()), 12);
    }

    public override string StepName => "Finish";
    public override string Heading => "The Web API is installed";
    public override string SubHeading => "Keep the API user's password: it is not shown again.";
    public override string NextText => "Finish";
    public override bool CanGoBack => false;
    public override string CancelText => "Close";

    public override Task OnShownAsync()
    {
        var result = Session.Result;
        if (result is null)
            return Task.CompletedTask;

        ShowCheck(findings, result.Check);
        AddText("Callers reach the Web API at " + result.SiteUrl, Theme.BodyBold);
        if (result.ApiPassword is not null)
        {
            AddText($"API user '{result.ApiUser}', password:", spaceAfter: 2);
            // Read-only, so the password can be selected and copied but not edited.
            Add(new TextBox { Text = result.ApiPassword, ReadOnly = true, Font = Theme.Secret, Width = 320 });
        }
        if (result.ApiUserNote is not null)
            AddText(result.ApiUserNote, color: Theme.Quiet);
        AddText("Setup's log is in " + Core.SetupPaths.DataFolder + ".", color: Theme.Quiet);
        return Task.CompletedTask;
    }

    private async Task CheckAsync()
    {
        try
        {
            // Stored in the session as the latest check; if the call throws, the table keeps the
            // earlier findings.
            Session.LastCheck = await Session.Backend.CheckSiteAsync(CancellationToken.None);
            ShowCheck(findings, Session.LastCheck);
        }
        catch (Exception ex)
        {
            ShowError("The site could not be checked.", ex);
        }
    }
}
