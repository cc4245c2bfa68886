/*
 * Builds the Setup wizard window and drives it through flows of WizardPage objects that all share
 * one SetupSession. When first shown, it checks for a site package, reads a snapshot of the
 * server, and runs either the install flow or the single Manage page. RunFlow swaps in a page list
 * and a finish action. ShowPageAsync and GoNextAsync move through that list, calling each page's
 * OnShownAsync, OnNextAsync and OnHidden, while UpdateButtons keeps the rail, heading and footer
 * in step with the page. The busy flag blocks navigation while a page works and makes closing the
 * window ask first.
 */
using Draroro.Sage200.WebAPI.Setup.Core;
using Draroro.Sage200.WebAPI.Setup.Ui.Pages;

namespace Draroro.Sage200.WebAPI.Setup.Ui;

/// <summary>
/// The Setup window: a dark step rail, a heading with a line under it, a page body, and the Back / Next / Cancel
/// row.
/// </summary>
internal sealed class SetupForm : Form
{
    /// <summary>
    /// Created here from the backend and shared by every page of every flow, so answers survive
    /// switching between the install and manage flows.
    /// </summary>
    private readonly SetupSession session;
    private readonly FlowLayoutPanel steps;
    private readonly Label heading;
    private readonly Label subHeading;
    private readonly Panel host;
    private readonly Button back;
    private readonly Button next;
    private readonly Button cancel;

    /// <summary>
    /// The flow on screen, replaced as a whole by RunFlow; index points into it and onFinished runs
    /// after its last page.
    /// </summary>
    private List<WizardPage> pages = new();
    private int index;
    private Action? onFinished;
    /// <summary>
    /// True while a page's OnNextAsync runs or after SetBusy(true); it disables Back and Next and
    /// makes a user close ask first.
    /// </summary>
    private bool busy;

    public SetupForm(ISetupBackend backend)
    {
        this.session = new SetupSession(backend);

        Text = "Draroro Sage 200 Web API Setup";
        Font = Theme.Body;
        ClientSize = new Size(940, 640);
        MinimumSize = new Size(820, 560);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.White;
        // Reuses the running executable's own icon for the window.
        Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath ?? Application.ExecutablePath);

        // Rail.
        var rail = new Panel { Dock = DockStyle.Left, Width = 230, BackColor = Theme.RailBack, Padding = new Padding(22, 24, 12, 16) };
        steps = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Theme.RailBack };
        var title = new Label
        {
            Text = "Draroro Sage 200" + Environment.NewLine + "Web API Setup",
            Font = Theme.RailTitle,
            ForeColor = Color.White,
            AutoSize = true,
            Dock = DockStyle.Top,
            Padding = new Padding(0, 0, 0, 22)
        };
        // In preview the rail says nothing is changed, in its own colour, instead of showing the
        // version.
        var version = new Label
        {
            Text = backend.IsPreview ? "PREVIEW: nothing is changed" : $"Setup {Program.Version}",
            Font = Theme.Small,
            ForeColor = backend.IsPreview ? Color.FromArgb(255, 214, 102) : Theme.RailText,
            AutoSize = true,
            Dock = DockStyle.Bottom
        };
        // Docked controls are laid out from the last added to the first, so title takes the top,
        // version the bottom, and steps fills the space between.
        rail.Controls.Add(steps);
        rail.Controls.Add(version);
        rail.Controls.Add(title);

        // Heading band with an underline.
        var band = new Panel
        {
            Dock = DockStyle.Top,
            Height = 92,
            Padding = new Padding(32, 22, 32, 8),
            BackColor = Color.White
        };
        subHeading = new Label { Dock = DockStyle.Top, AutoSize = true, Font = Theme.SubHeading, ForeColor = Theme.Quiet, UseMnemonic = false };
        heading = new Label { Dock = DockStyle.Top, AutoSize = true, Font = Theme.Heading, ForeColor = Theme.Text, UseMnemonic = false, Padding = new Padding(0, 0, 0, 4) };
        // heading is added last, so it is docked first and sits above subHeading.
        band.Controls.Add(subHeading);
        band.Controls.Add(heading);

        // Footer.
        var footer = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 58,
            BackColor = Theme.Footer,
            Padding = new Padding(16, 12, 20, 12),
        };
        // Draws a one-pixel rule in the border colour along the footer's top edge on every paint.
        footer.Paint += (_, e) => e.Graphics.DrawLine(new Pen(Theme.Border), 0, 0, footer.Width, 0);

        // RightToLeft puts the first added button at the right edge, so adding Cancel, Next, Back
        // in that order reads Back, Next, Cancel on screen.
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, WrapContents = false, BackColor = Theme.Footer };
        cancel = FooterButton("Cancel", (_, _) => Close());
        next = FooterButton("Next", async (_, _) => await GoNextAsync());
        back = FooterButton("Back", (_, _) => GoBack());
        buttons.Controls.Add(cancel);
        buttons.Controls.Add(next);
        buttons.Controls.Add(back);
        footer.Controls.Add(buttons);

        // The page.
        host = new Panel { Dock = DockStyle.Fill, Padding = new Padding(32, 4, 24, 8), BackColor = Color.White };

        // The rail is added last, so it is docked first and runs the full height; footer and band
        // then span only the width right of it, and host, added first, fills what remains.
        Controls.Add(host);
        Controls.Add(band);
        Controls.Add(footer);
        Controls.Add(rail);

        // Enter presses Next, which goes through the same busy guard in GoNextAsync.
        AcceptButton = next;
        Shown += (_, _) => Start();
        FormClosing += (_, e) =>
        {
            // Only a user close while busy asks; any answer but Yes keeps the window open.
            if (busy && e.CloseReason == CloseReason.UserClosing &&
                MessageBox.Show(this, "Setup is still working. Stop it part way? Running Setup again finishes the job.",
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                e.Cancel = true;
        };
    }

    internal SetupSession Session => session;

    // The screens ---------------------------------------------------------------------------------------------------

    private void Start()
    {
        // Without a site package there is nothing to install, so the window closes.
        if (!session.Backend.IsPreview && session.Backend.Package == null)
        {
            MessageBox.Show(this,
                "This copy of Setup has no site package built in, and there is no Draroro.Sage200.WebAPI-*.zip beside it. Download Setup again from Draroro.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
            return;
        }

        if (!RefreshSnapshot())
            return;

        // Where the site is already there, Setup manages it instead of installing it again.
        if (session.Snapshot.Installed)
            ShowManage();
        else
            StartInstall();
    }

    /// <summary>
    /// Reads the server state into the session. On an I/O, access, invalid-operation or COM error
    /// it warns and falls back to NotInstalled, so the caller carries on as though nothing were
    /// installed; other exceptions propagate.
    /// </summary>
    public bool RefreshSnapshot()
    {
        try
        {
            session.Snapshot = session.Backend.Snapshot();
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            MessageBox.Show(this, "Setup could not read what is installed on this server:" + Environment.NewLine + e.Message,
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            session.Snapshot = WebApiSnapshot.NotInstalled;
            return true;
        }
    }

    public void StartInstall()
    {
        // Pages run in this order. The ProgressPage callback reads Sql, Account, Site and ApiUser
        // with the null-forgiving operator, so these must be set before Next reaches it. It stores
        // the backend's result in session.Result for the finish page.
        var flow = new List<WizardPage>
        {
            new WelcomePage(session),
            new ChecksPage(session),
            new SqlPage(session, SqlPage.Mode.Install),
            new AccountPage(session, changing: false),
            new SitePage(session),
            new ReadyPage(session),
            new ProgressPage(session, "Install", "Installing the Web API",
                "This takes a few minutes; the first start of the site is the slow part.",
                async (log, ct) => session.Result = await session.Backend.InstallAsync(
                    new InstallRequest(session.Sql!, session.Database, session.Account!, session.Site!, session.ApiUser!), log, ct), "Next"),
            new FinishPage(session)
        };

        RunFlow(flow, Close);
    }

    public void ShowManage()
    {
        // Re-reads the server first, so Manage reflects what the flow that just ended changed.
        RefreshSnapshot();

        var flow = new List<WizardPage> { new ManagePage(session, this) };

        RunFlow(flow, Close);
    }

    /// <summary>
    /// Runs a few pages as one short flow; <paramref name="closeAfter"/> closes the window instead of going back
    /// to Manage.
    /// </summary>
    public void RunManageFlow(IReadOnlyList<WizardPage> flow, bool closeAfter = false) =>
        RunFlow(flow, closeAfter ? Close : ShowManage);

    private void RunFlow(IReadOnlyList<WizardPage> flow, Action finished)
    {
        // Leave the page we are on before swapping the flow out underneath it.
        if (pages.Count > 0 && index < pages.Count)
            pages[index].OnHidden();

        // Copies the flow into a new list, and hooks every page's StateChanged to UpdateButtons so
        // a page can change Next or its titles without the form polling it.
        pages = new List<WizardPage>(flow);
        onFinished = finished;
        foreach (var p in pages)
            p.StateChanged += (_, _) => UpdateButtons();

        // Rail labels are rebuilt one for one with the new pages, since ShowPageAsync styles them
        // by index.
        steps.Controls.Clear();
        foreach (var p in pages)
            steps.Controls.Add(new Label { Text = p.StepName, AutoSize = true, Margin = new Padding(0, 0, 0, 14), BackColor = Theme.RailBack, UseMnemonic = false });

        ShowPageAsync(0);
    }

    private async Task ShowPageAsync(int newIndex)
    {
        // Calls OnHidden on the outgoing page only when a page is actually in host.
        if (index < pages.Count && host.Controls.Count > 0)
            pages[index].OnHidden();

        index = newIndex;
        var page = pages[index];

        host.Controls.Clear();
        host.Controls.Add(page);
        heading.Text = page.Heading;
        subHeading.Text = page.SubHeading;

        // The rail: ticks for what is done, the current step in bold.
        for (var i = 0; i < steps.Controls.Count; i++)
        {
            // With index 2, labels 0 and 1 get a tick and the done colour, label 2 is bold white,
            // and the rest stay plain; the five spaces keep unticked steps lined up with ticked
            // ones.
            var label = (Label)steps.Controls[i]!;
            label.Font = i == index ? Theme.RailCurrent : Theme.Rail;
            label.ForeColor = i == index ? Theme.RailCurrentText : i < index ? Color.FromArgb(120, 196, 160) : Theme.RailText;
            label.Text = (i < index ? $"{Theme.Tick}  " : "     ") + pages[i].StepName;
        }

        // Buttons are set before and again after OnShownAsync, because showing a page can change
        // what it allows.
        UpdateButtons();

        try
        {
            await page.OnShownAsync();
        }
        catch (Exception e)
        {
            // A failure while showing is reported, and the page stays in place.
            MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        UpdateButtons();
    }

    private void UpdateButtons()
    {
        if (pages.Count == 0)
            return;

        var page = pages[index];
        // Titles are re-read here too, so a page that changes them and raises StateChanged updates
        // the band.
        heading.Text = page.Heading;
        subHeading.Text = page.SubHeading;

        back.Visible = index > 0 && page.CanGoBack;
        back.Enabled = !busy;
        next.Text = page.NextText;
        // An empty NextText hides Next entirely.
        next.Visible = page.NextText.Length > 0;
        next.Enabled = !busy && page.CanGoNext;
        cancel.Text = page.CancelText;
        // Cancel is usable whenever idle; while busy, only if the page allows cancelling.
        cancel.Enabled = page.CanCancel || !busy;
    }

    private async Task GoNextAsync()
    {
        // Ignores a second click or Enter while a page is still working.
        if (busy || !next.Enabled)
            return;

        var page = pages[index];
        // busy is set before awaiting, and finally clears it even when OnNextAsync throws, so the
        // buttons do not stay locked.
        busy = true;
        UpdateButtons();
        bool go;
        try
        {
            go = await page.OnNextAsync();
        }
        catch (Exception e)
        {
            MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // An exception counts as refusing to move on: the message is shown and the page stays.
            go = false;
        }
        finally
        {
            busy = false;
        }

        if (!go)
        {
            UpdateButtons();
            return;
        }

        if (index + 1 < pages.Count)
            await ShowPageAsync(index + 1);
        else
        {
            // With no following page to hide it, the last page is hidden here before the finish
            // action, Close or ShowManage, runs.
            page.OnHidden();
            onFinished?.Invoke();
        }
    }

    private void GoBack()
    {
        if (busy || index <= 0)
            return;

        // Goes back one page without asking the current page, unlike Next.
        ShowPageAsync(index - 1);
    }

    /// <summary>
    /// True only when Next is both shown and clickable.
    /// </summary>
    internal bool NextEnabled => next.Enabled && next.Visible;

    /// <summary>
    /// Presses Next as a click would, with the same busy and enabled checks.
    /// </summary>
    internal Task NextAsync() => GoNextAsync();

    /// <summary>Marks the window as working, so the buttons follow and closing it asks first.</summary>
    public void SetBusy(bool value)
    {
        busy = value;
        UpdateButtons();
    }

    /// <summary>
    /// Every footer button shares a size floor, margin and system style; with mnemonics off, an
    /// ampersand in the text shows as typed.
    /// </summary>
    private static Button FooterButton(string text, EventHandler onClick)
    {
        var b = new Button
        {
            Text = text,
            MinimumSize = new Size(96, 32),
            AutoSize = true,
            Margin = new Padding(8, 0, 0, 0),
            FlatStyle = FlatStyle.System,
            UseMnemonic = false
        };
        b.Click += onClick;
        return b;
    }
}
