/*
 * Summarises the install that the earlier pages set up. The list is rebuilt from the session each
 * time the page is shown, so a choice changed after going Back appears when the user returns.
 */
namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>What the install will do, from the choices on the pages before; nothing has changed yet.</summary>
internal sealed class ReadyPage : WizardPage
{
    private readonly Label summary;

    public ReadyPage(SetupSession session) : base(session)
    {
        AddText("Setup is ready. Nothing on this server has changed yet; Install does the following:");
        summary = AddBullets();
        AddText("Go Back to change anything.", color: Theme.Quiet);
    }

    public override string StepName => "Ready";
    public override string Heading => "Ready to install";
    public override string SubHeading => "Check the choices, then Install.";
    public override string NextText => "Install";

    public override Task OnShownAsync()
    {
        // Session.Site must be set by now. The Sql and Account values may be null, and then their
        // parts of a line print empty.
        var site = Session.Site!;
        summary.Text = string.Join(Environment.NewLine, new[]
        {
            $"Database {Session.Database} on {Session.Sql?.Server}, with access for {Session.Account?.UserName}.",
            $"The site's files in {site.PhysicalPath}.",
            $"The IIS application /{site.App} under {site.Site}, in the application pool {site.Pool} running as {Session.Account?.UserName}.",
            Session.ApiUser is { Length: > 0 } user ? $"The API user '{user}', its password shown at the end." : "No API user.",
        }.Select(l => "•  " + l));
        return Task.CompletedTask;
    }
}
