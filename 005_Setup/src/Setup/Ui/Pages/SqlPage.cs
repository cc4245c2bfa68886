/*
 * Signs in to the chosen SQL Server once through the backend, shows what that check found, and
 * lets the wizard continue only when the result is good enough for the page's mode. In Install
 * mode the page also names the Web API database and reports on the add-ons and whether the
 * database exists or can be created. In SignInOnly mode a successful sign-in is enough, and a tick
 * box can skip the sign-in altogether. Any edit to the form discards the last result, so Next
 * needs a fresh Connect after each change. UninstallPage, in the same file, lists what removal
 * does and exposes only the choice to delete the files.
 */
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>Signs in to SQL Server once: to check the add-ons, to create the
/// Web API's database, and to give the new account rights on it.</summary>
internal sealed class SqlPage : WizardPage
{
    /// <summary>
    /// Install requires add-ons and a usable database before moving on; SignInOnly needs only a
    /// sign-in that succeeds, or the skip box.
    /// </summary>
    public enum Mode { Install, SignInOnly }

    private readonly Mode mode;
    private readonly ComboBox server;
    private readonly RadioButton windows, sqlLogin;
    private readonly TextBox user, password, database;
    private readonly Button connect;
    private readonly Label status;
    private readonly TableLayoutPanel findings;
    private readonly CheckBox skip;
    /// <summary>
    /// Result of the last successful check; null before Connect, after a failure and after any
    /// edit, which keeps Next closed.
    /// </summary>
    private SqlCheck? check;

    public SqlPage(SetupSession session, Mode mode) : base(session)
    {
        this.mode = mode;
        AddText(mode == Mode.Install
            ? "Setup signs in to the SQL Server that holds Sage 200, once, to check the Draroro add-ons are " +
                "installed in Sage, create the Web API's own database (its API users) and give the web service's " +
                "account access to it. The sign-in is not kept: the site itself connects as its Windows account."
            : "Setup signs in to the Sage SQL Server, once, to give the new account access to the Web API's " +
                "database. The sign-in is not kept.");

        var fields = FormGrid();
        server = new ComboBox { Width = 330, DropDownStyle = ComboBoxStyle.DropDown };
        windows = new RadioButton { Text = $@"Windows ({Environment.UserDomainName}\{Environment.UserName})", AutoSize = true, Checked = true, Margin = new Padding(0, 3, 0, 0) };
        sqlLogin = new RadioButton { Text = "SQL Server login", AutoSize = true, Margin = new Padding(0, 3, 0, 0) };
        user = new TextBox { Width = 240, Enabled = false, Text = "sa" };
        password = new TextBox { Width = 240, Enabled = false, UseSystemPasswordChar = true };
        database = new TextBox { Width = 240, Text = session.Database };
        // The two radio buttons share a container, so picking either one fires this handler; user
        // and password are usable only with a SQL login.
        sqlLogin.CheckedChanged += (_, _) => { user.Enabled = password.Enabled = sqlLogin.Checked; Changed(); };
        server.TextChanged += (_, _) => Changed();
        user.TextChanged += (_, _) => Changed();
        password.TextChanged += (_, _) => Changed();
        database.TextChanged += (_, _) => Changed();
        AddRow(fields, "SQL Server", server);
        var way = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Margin = new Padding(0) };
        way.Controls.Add(windows);
        way.Controls.Add(sqlLogin);
        AddRow(fields, "Sign in with", way);
        AddRow(fields, "User", user);
        AddRow(fields, "Password", password);
        // In SignInOnly the database box is never shown, yet it still holds a value: OnShownAsync
        // fills it from the installed site, and ConnectAsync and OnNextAsync use it.
        if (mode == Mode.Install)
            AddRow(fields, "Web API database", database);
        Add(fields, 6);

        var checkRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(150, 0, 0, 0) };
        connect = MakeButton(mode == Mode.Install ? "Connect and check" : "Test the sign-in",
            async (_, _) => await ConnectAsync(), primary: true);
        status = new Label { AutoSize = true, Margin = new Padding(10, 7, 0, 0), UseMnemonic = false };
        checkRow.Controls.Add(connect);
        checkRow.Controls.Add(status);
        Add(checkRow, 14);

        findings = Add(new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Top }, 8);
        findings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

        // Only shown in SignInOnly mode; ticking it only asks the wizard to re-read CanGoNext and
        // leaves any check result in place.
        skip = Add(new CheckBox
        {
            Text = "Only the password changed (the account already has access): no sign-in needed",
            AutoSize = true, Visible = mode == Mode.SignInOnly,
        }, 10);
        skip.CheckedChanged += (_, _) => NotifyChanged();
    }

    public override string StepName => mode == Mode.Install ? "SQL Server" : "Sign in to SQL Server";
    public override string Heading => mode == Mode.Install ? "Sign in to the Sage SQL Server" : "Give the new account database access";
    public override string SubHeading => "An administrator sign-in, used once and not kept.";
    /// <summary>
    /// For example, in Install with the add-ons present, no database and no right to create one,
    /// Next stays closed; the same sign-in in SignInOnly opens it.
    /// </summary>
    public override bool CanGoNext => (skip.Visible && skip.Checked) ||
        (check is not null && (mode == Mode.SignInOnly ||
            (check.AddOnsInstalled && (check.DatabaseExists || check.CanCreateDatabase))));

    public override Task OnShownAsync()
    {
        if (server.Items.Count == 0)
        {
            // The server recorded in the snapshot comes first, then local instances; OfType drops
            // a null snapshot value, and the case-insensitive Distinct lists "SAGE\SQL" and
            // "sage\sql" once, keeping the first.
            var found = new[] { Session.Snapshot.SqlServer }.Concat(Session.Backend.LocalSqlServers())
                .OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var name in found)
                server.Items.Add(name);
            // The first server is only selected if nothing has been typed, so a typed name is not
            // overwritten.
            if (server.Items.Count > 0 && string.IsNullOrWhiteSpace(server.Text))
                server.SelectedIndex = 0;
        }
        // In SignInOnly the database name follows the installed site's database on every showing
        // whenever the snapshot has one.
        if (mode == Mode.SignInOnly && Session.Snapshot.Database is { } current)
            database.Text = current;
        return Task.CompletedTask;
    }

    public override Task<bool> OnNextAsync()
    {
        // A null Sql target tells later steps that no sign-in is needed because the skip box was
        // ticked.
        Session.Sql = skip.Visible && skip.Checked ? null : Target();
        Session.Database = database.Text.Trim();
        Session.SqlCheck = check;
        return Task.FromResult(true);
    }

    /// <summary>
    /// With a Windows sign-in, user and password are passed as null.
    /// </summary>
    private SqlTarget Target() => new(server.Text.Trim(), windows.Checked,
        sqlLogin.Checked ? user.Text.Trim() : null,
        sqlLogin.Checked ? password.Text : null);

    private void Changed()
    {
        // Dropping the old result here means a check made against other settings can never open
        // Next.
        check = null;
        findings.Controls.Clear();
        status.Text = "";
        NotifyChanged();
    }

    private async Task ConnectAsync()
    {
        if (string.IsNullOrWhiteSpace(server.Text))
        {
            status.Text = "Type or choose the SQL Server.";
            status.ForeColor = Theme.Fail;
            return;
        }
        // The database name is validated in both modes, including SignInOnly where its box is
        // hidden.
        if (!WebApiDatabase.IsValidDatabaseName(database.Text.Trim()))
        {
            status.Text = "The database name may use letters, digits and underscores only.";
            status.ForeColor = Theme.Fail;
            return;
        }
        // Disabling the button while the check awaits stops a second check from starting; the
        // finally block turns it back on.
        connect.Enabled = false;
        status.Text = "Connecting…";
        status.ForeColor = Theme.Quiet;
        findings.Controls.Clear();
        try
        {
            // The check cannot be cancelled from the page: it runs until the backend returns or
            // throws.
            check = await Session.Backend.CheckSqlAsync(Target(), database.Text.Trim(), CancellationToken.None);
            status.Text = $"Signed in as {check.SignedInAs}.";
            status.ForeColor = Theme.Pass;
            // SignInOnly shows only the status line; findings are listed only when installing.
            if (mode == Mode.Install)
            {
                foreach (var state in check.AddOns)
                    Finding(state.Installed ? CheckOutcome.Pass : CheckOutcome.Warning,
                        state.Installed ? $"Sage add-on {state.AddOn.Name}: installed ({state.Title} {state.Version})."
                        : $"Sage add-on {state.AddOn.Name}: NOT installed. The Web API loads its routes from it: " +
                            "install it in Sage 200 System Administration (Add-ons), then Connect again.");
                // An existing database passes whether or not the account may create one, which
                // matches the DatabaseExists or CanCreateDatabase rule in CanGoNext.
                if (check.DatabaseExists)
                    Finding(CheckOutcome.Pass, $"The database {database.Text.Trim()} already exists" +
                        (check.IdentityTablesPresent ? " with its sign-in tables" : "") +
                        (check.IdentityTablesPresent ? ": Setup keeps it and its API users." : ": Setup keeps it and adds the tables."));
                else
                    Finding(check.CanCreateDatabase ? CheckOutcome.Pass : CheckOutcome.Warning,
                        check.CanCreateDatabase
                            ? $"The database {database.Text.Trim()} will be created on {check.Server}."
                            : $"{check.SignedInAs} cannot create databases on {check.Server} (needs sysadmin or dbcreator). Sign in as an administrator.");
            }
        }
        catch (Exception ex)
        {
            // A failed sign-in clears the result so Next stays closed, and the exception's message
            // is shown as a failed finding.
            check = null;
            status.Text = "Could not sign in.";
            status.ForeColor = Theme.Fail;
            Finding(CheckOutcome.Fail, ex.Message);
        }
        finally
        {
            connect.Enabled = true;
            // Runs after success and failure alike, so the wizard always re-reads CanGoNext once
            // the check ends.
            NotifyChanged();
        }
    }

    private void Finding(CheckOutcome outcome, string text)
    {
        var row = StatusRow(out var glyph, out var line);
        SetGlyph(glyph, outcome);
        line.Text = text;
        // Lines wrap at the page width less 80 pixels, but never below 300: a 700-pixel page wraps
        // at 620, and a 320-pixel page wraps at 300.
        line.MaximumSize = new Size(Math.Max(300, Width - 80), 0);
        findings.Controls.Add(row);
    }
}

/// <summary>Removes the installation: the site always; its files only if asked.</summary>
internal sealed class UninstallPage : WizardPage
{
    private readonly CheckBox files;

    public UninstallPage(SetupSession session) : base(session)
    {
        var installed = session.Snapshot;
        // When the snapshot has no database name, the kept database is named as DraroroWebAPI.
        AddBullets(new[]
        {
            $"The IIS application /{installed.App} under {installed.Site}.",
            "The application pool " + installed.Pool + ", unless another application uses it.",
            "The database " + (installed.Database ?? "DraroroWebAPI") + " is kept: it holds the API users, and a reinstall uses it again.",
        });
        files = Add(new CheckBox
        {
            Text = "Also delete the site's files in " + installed.PhysicalPath + " (Web.config is kept beside the folder)",
            AutoSize = true,
        }, 10);
        AddText("Systems that call the Web API stop working as soon as it is removed.", color: Theme.Fail);
    }

    /// <summary>
    /// The page only records this choice; whoever runs the uninstall reads it.
    /// </summary>
    public bool RemoveFiles => files.Checked;
    public override string StepName => "Uninstall";
    public override string Heading => "Remove the Web API from this server";
    public override string SubHeading => "IIS first; the files if you choose.";
    /// <summary>
    /// Replaces the Next button's caption so the final click reads Uninstall.
    /// </summary>
    public override string NextText => "Uninstall";
}
