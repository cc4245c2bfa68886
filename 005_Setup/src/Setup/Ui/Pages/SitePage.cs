/*
 * Collects where the Web API goes in IIS (site, application, folder, pool) and whether Setup
 * should create a first API user. The constructor fills the fields from the session's earlier
 * choices and routes every edit through Changed. Changed reruns Problem, shows the first failing
 * rule under the form and tells the wizard, and CanGoNext reruns the same Problem check.
 * OnShownAsync fills the site list from the backend once, and OnNextAsync writes the trimmed
 * values back to the session only when the wizard advances.
 */
using System.IO;
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>Where the site goes: website, folder, pool, and the first API user.</summary>
internal sealed class SitePage : WizardPage
{
    /// <summary>
    /// The site list is a drop-down list, so only sites the backend reported can be picked, and
    /// SelectedItem stays null until OnShownAsync fills it.
    /// </summary>
    private readonly ComboBox site;
    private readonly TextBox app, folder, pool;
    private readonly CheckBox createUser;
    private readonly TextBox apiUser;
    private readonly Label problem;

    public SitePage(SetupSession session) : base(session)
    {
        AddText("The Web API is an application under an IIS web site, in its own application pool. " +
            "Keep the defaults unless your IT standards say otherwise; callers reach it at " +
            "http://<this server>/<application>/.");

        var grid = FormGrid();
        site = new ComboBox { Width = 330, DropDownStyle = ComboBoxStyle.DropDownList };
        app = new TextBox { Width = 330, Text = session.Site.App };
        folder = new TextBox { Width = 330, Text = session.Site.PhysicalPath };
        pool = new TextBox { Width = 330, Text = session.Site.Pool };
        // On the drop-down list, TextChanged fires as the selection changes, so this one handler
        // covers all four controls.
        foreach (var box in new Control[] { site, app, folder, pool })
            box.TextChanged += (_, _) => Changed();
        AddRow(grid, "IIS web site", site);
        AddRow(grid, "Application", app);
        AddRow(grid, "Folder", folder);
        AddRow(grid, "Application pool", pool);
        Add(grid, 16);

        AddText("API users", Theme.BodyBold, spaceAfter: 4);
        AddText("Other systems sign in with an API user name and password (POST /oauth/token) for a token. " +
            "Setup can create the first one; its password is generated and shown once, at the end. " +
            "More users are added from the Sage desktop (Draroro Sage 200 API, Users).");
        // Ticked when the session already holds a user name, so coming back to this page keeps the
        // earlier choice.
        createUser = Add(new CheckBox { Text = "Create an API user", AutoSize = true, Checked = session.ApiUser != null }, 4);
        var fields = FormGrid();
        apiUser = new TextBox { Width = 240, Text = session.ApiUser ?? "api" };
        AddRow(fields, "User name", apiUser);
        Add(fields, 8);
        createUser.CheckedChanged += (_, _) => { apiUser.Enabled = createUser.Checked; Changed(); };
        apiUser.TextChanged += (_, _) => Changed();

        problem = AddText("", color: Theme.Fail);
    }

    public override string StepName => "Web site";
    public override string Heading => "Where the Web API goes";
    public override string SubHeading => "The IIS application, its folder and pool, and the first API user.";
    public override bool CanGoNext => Problem() == null;

    public override Task OnShownAsync()
    {
        // The site list is only read from the backend on the first showing, so later visits keep
        // the user's selection.
        if (site.Items.Count == 0)
        {
            foreach (var name in Session.Backend.Sites())
                site.Items.Add(name);
            // Prefers the session's earlier site if the backend still lists it, otherwise the
            // first listed site; with no sites the selection stays null and Problem reports it.
            site.SelectedItem = site.Items.Contains(Session.Site.Site) ? Session.Site.Site
                : site.Items.Count > 0 ? site.Items[0] : null;
        }
        Changed();
        return Task.CompletedTask;
    }

    public override Task<bool> OnNextAsync()
    {
        // SelectedItem cannot be null here because CanGoNext needs Problem to be null, which
        // requires a selection; the application is trimmed of spaces and then slashes, so " /api/
        // " is saved as "api".
        Session.Site = new SiteChoice((string)site.SelectedItem!, app.Text.Trim().Trim('/'),
            folder.Text.Trim(), pool.Text.Trim());
        Session.ApiUser = createUser.Checked ? apiUser.Text.Trim() : null;
        return Task.FromResult(true);
    }

    private string? Problem()
    {
        if (site.SelectedItem == null)
            return "Choose the IIS web site.";
        // Emptiness is judged after trimming spaces and slashes, so "/" fails, but the character
        // check runs on the raw text, so " api" with a leading space is refused too.
        if (app.Text.Trim().Trim('/').Length == 0 || app.Text.IndexOfAny(new[] { '\\', '?', '#', '%', ' ', '<', '>', '"' }) >= 0)
            return "The application name may not be empty or contain spaces, \\ ? # % < > or quotes.";
        // Needs a drive or UNC root: "C:\inetpub\x" passes, while "inetpub\x", "\x" and "C:x"
        // fail.
        if (!Path.IsPathFullyQualified(folder.Text.Trim()))
            return @"The folder must be a full path, such as C:\inetpub\Draroro.Sage200.WebAPI.";
        if (WebApiSnapshot.IsDevelopmentFolder(folder.Text.Trim()))
            return "That folder is a development project (it holds a .csproj): choose an empty folder.";
        if (pool.Text.Trim().Length == 0)
            return "Name the application pool.";
        // Rules are checked in this order and only the first failure is returned; null means every
        // rule passed.
        return createUser.Checked && apiUser.Text.Trim().Length == 0 ? "Type the API user's name, or untick Create an API user." : null;
    }

    private void Changed()
    {
        // An empty string clears the message once the form is valid.
        problem.Text = Problem() ?? "";
        NotifyChanged();
    }
}
