/*
 * Runs Session.Backend.RunChecks on the thread pool, rebuilds the list with one marked row per
 * result, and counts the outcomes into a summary line. Next is allowed only when a run has
 * finished with no Fail outcome; warnings do not block it. The results persist across visits to
 * the page, so only the first showing or Check again runs the checks.
 */
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>
/// The prerequisite checks, and nothing else. Failures stop; warnings are shown and may be passed.
/// </summary>
internal sealed class ChecksPage : WizardPage
{
    private readonly TableLayoutPanel list;
    private readonly Label summary;
    private readonly Button again;
    /// <summary>
    /// Null until the first run succeeds. A run that throws leaves the previous results, and so the
    /// previous CanGoNext, in place.
    /// </summary>
    private IReadOnlyList<CheckResult>? results;
    private bool running;

    public ChecksPage(SetupSession session) : base(session)
    {
        list = Add(new TableLayoutPanel
        {
            AutoSize = true,
            ColumnCount = 1,
            Dock = DockStyle.Top
        }, spaceAfter: 12);
        list.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

        summary = AddText("");

        again = Add(MakeButton("Check again", async (_, _) => await RunAsync()));
    }

    public override string StepName => "Check this server";
    public override string Heading => "Checking this server";
    public override string SubHeading => "Windows, IIS and Sage 200, before anything is installed.";

    /// <summary>
    /// A null list makes the comparison null, not true, so Next stays off. An empty list passes All
    /// and allows Next.
    /// </summary>
    public override bool CanGoNext =>
        !running && results?.All(r => r.Outcome != CheckOutcome.Fail) == true;

    public override async Task OnShownAsync()
    {
        // Come back to this page from the one after it and the results are already here; re-run only on a fresh visit.
        if (results == null)
            await RunAsync();
    }

    private async Task RunAsync()
    {
        // Set and announced before the await so Next stays off while the checks run.
        running = true;
        again.Enabled = false;
        summary.Text = "Checking…";
        summary.ForeColor = Theme.Quiet;
        NotifyChanged();
        try
        {
            var found = await Task.Run(Session.Backend.RunChecks);
            results = found;

            // One SuspendLayout across the rebuild, so the list is re-measured once.
            list.SuspendLayout();
            list.Controls.Clear();
            foreach (var result in found)
            {
                var row = StatusRow(out var mark, out var message);
                SetGlyph(mark, result.Outcome);
                message.Text = result.Name + Environment.NewLine + result.Detail;
                // Wraps each message to the page width less 80, never under 300: a 600-wide page
                // gives 520, and a 350-wide page gives 300.
                message.MaximumSize = new Size(Math.Max(300, Width - 80), 0);
                list.Controls.Add(row);
            }
            list.ResumeLayout();
            // Failures outrank warnings in the summary. With one failure the text reads 1 problem
            // … Fix it; with three it reads 3 problems … Fix them.
            int problems = found.Count(r => r.Outcome == CheckOutcome.Fail);
            int warnings = found.Count(r => r.Outcome == CheckOutcome.Warning);
            if (problems > 0)
            {
                summary.Text = $"{problems} problem{(problems == 1 ? "" : "s")} to fix before Setup can continue. " +
                               $"Fix {(problems == 1 ? "it" : "them")}, then Check again.";
                summary.ForeColor = Theme.Fail;
            }
            else if (warnings > 0)
            {
                summary.Text = "Setup can continue; read the warnings first.";
                summary.ForeColor = Theme.Warn;
            }
            else
            {
                summary.Text = "All good.";
                summary.ForeColor = Theme.Pass;
            }
        }
        catch (Exception ex)
        {
            summary.Text = "The checks could not run: " + ex.Message;
            summary.ForeColor = Theme.Fail;
        }
        finally
        {
            running = false;
            again.Enabled = true;
            NotifyChanged();
        }
    }
}
