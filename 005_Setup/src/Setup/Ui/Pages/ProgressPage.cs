/*
 * Runs one backend job the first time the page is shown, appending each reported line to a
 * read-only log box. While the job runs, the form is busy. Success lets Next go on; a failure goes
 * to the log and the status line; leaving the page cancels the job's token.
 */
namespace Draroro.Sage200.WebAPI.Setup.Ui.Pages;

/// <summary>Runs one job of the backend as soon as it is shown, listing each step as it is reported.</summary>
internal sealed class ProgressPage : WizardPage
{
    private readonly string stepName, heading, subHeading, nextText;
    private readonly Func<IProgress<string>, CancellationToken, Task> work;
    private readonly TextBox log;
    private readonly Label status;
    private CancellationTokenSource? cancel;
    private bool done;

    public ProgressPage(SetupSession session, string stepName, string heading, string subHeading,
        Func<IProgress<string>, CancellationToken, Task> work, string nextText) : base(session)
    {
        this.stepName = stepName;
        this.heading = heading;
        this.subHeading = subHeading;
        this.work = work;
        this.nextText = nextText;

        log = Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Width = 620, Height = 330, BackColor = Color.White });
        status = AddText("");
    }

    public override string StepName => stepName;
    public override string Heading => heading;
    public override string SubHeading => subHeading;
    public override string NextText => nextText;
    public override bool CanGoBack => false;
    public override bool CanGoNext => done;

    public override async Task OnShownAsync()
    {
        // A job that has finished or already started is not run again when the page is shown
        // again. Because cancel stays set after a failure too, a failed job is not retried here,
        // and Setup has to be run again, as the status text says.
        if (done || cancel is not null)
            return;

        var form = (SetupForm)FindForm()!;
        cancel = new CancellationTokenSource();
        // Progress<T> posts back to this (the UI) thread.
        var progress = new Progress<string>(line => log.AppendText(line + Environment.NewLine));
        // The form is busy for the whole job; the finally clears it on failure as well.
        form.SetBusy(true);
        status.Text = "Working…";
        status.ForeColor = Theme.Quiet;
        try
        {
            await work(progress, cancel.Token);
            // Only success sets done, which CanGoNext returns, so after a failure Next stays off
            // and Back is never offered.
            done = true;
            status.Text = Theme.Tick + "  Done.";
            status.ForeColor = Theme.Pass;
        }
        catch (Exception ex)
        {
            log.AppendText("FAILED: " + ex.Message + Environment.NewLine);
            status.Text = Theme.Cross + "  " + ex.Message + Environment.NewLine + "Fix it, then run Setup again: every step is safe to repeat. The log is in " + Core.SetupPaths.DataFolder + ".";
            status.ForeColor = Theme.Fail;
        }
        finally
        {
            form.SetBusy(false);
        }
    }

    /// <summary>
    /// Leaving the page only signals the token; the job stops early only if work observes it.
    /// </summary>
    public override void OnHidden() => cancel?.Cancel();
}
