using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Draroro;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Owns background operations against a single form. It runs the work
    /// while a <see cref="ProgressForm"/> is shown over the form, and reports
    /// progress back to that window.
    ///
    /// A SINGLE <see cref="OperationRunner"/> is shared per-form (via
    /// <see cref="For"/>). Every background operation on that form goes
    /// through one instance. If two are ever invoked at once, the second's
    /// <see cref="RunAsync(string, Func{IProgress{ProgressInfo}, CancellationToken, Task}, bool)"/>
    /// call is IGNORED (single-flight): it returns a completed task without
    /// running. <see cref="For"/> wires the form's <c>FormClosing</c> to
    /// cancel the run and block closing while work is in flight.
    /// </summary>
    public sealed class OperationRunner
    {
        // Shared runner per form, plus one-time wiring of its FormClosing.
        private static readonly ConditionalWeakTable<Form, OperationRunner> RunnersByForm =
            new ConditionalWeakTable<Form, OperationRunner>();

        /// <summary>Switches operations between synchronous and asynchronous execution.</summary>
        public static Func<bool> AsyncOperationsEnabled = () => true;

        /// <summary>
        /// True when operations should run asynchronously. A null
        /// <see cref="AsyncOperationsEnabled"/> counts as true.
        /// </summary>
        public static bool UseAsyncOperations
        {
            get
            {
                var pred = AsyncOperationsEnabled;
                return pred == null || pred();
            }
        }

        private readonly Form owner;               // the form the progress window is shown over
        private readonly Action<bool> setBusy;     // flips the caller's busy flag + button state
        private CancellationTokenSource cts;
        private bool closable = true;              // whether FormClosing may cancel the running work

        public OperationRunner(Form owner, Action<bool> setBusy)
        {
            this.owner = owner;
            this.setBusy = setBusy;
        }

        /// <summary>Returns the per-form runner (creating it on first use) and wires
        /// the parent to cancel + block close while a background operation runs.</summary>
        public static OperationRunner For(Form Owner, Action<bool> SetBusy = null)
        {
            if (Owner == null) throw new ArgumentNullException(nameof(Owner));
            if (RunnersByForm.TryGetValue(Owner, out var existing))
                return existing;

            // A null callback becomes a no-op.
            var runner = new OperationRunner(Owner, SetBusy ?? (_ => { }));
            RunnersByForm.Add(Owner, runner);

            Owner.FormClosing += (s, e) => runner.CancelAndBlockClose(e);
            return runner;
        }

        public bool Running => cts != null;

        /// <summary>
        /// Runs <paramref name="work"/> while showing a cancellable
        /// <see cref="ProgressForm"/> over the owner.
        ///
        /// Single-flight: if another operation is already running on this owner, this
        /// call returns a completed task without running.
        /// </summary>
        public Task RunAsync(string title, Func<IProgress<ProgressInfo>, CancellationToken, Task> work)
        {
            return RunAsync(title, work, canCancel: true);
        }

        public async Task RunAsync(string title, Func<IProgress<ProgressInfo>, CancellationToken, Task> work, bool canCancel)
        {
            if (Running) return; // single-flight: ignore a second run while one is in progress

            cts = new CancellationTokenSource();
            closable = canCancel; // a non-cancellable run is not cancelled by closing the owner
            setBusy(true);

            ProgressForm form = new ProgressForm(title);
            form.CanCancel = canCancel;
            form.CancelRequested += () => cts.Cancel();
            // Show the progress window non-modally over the owner.
            form.Show(owner);
            form.CentreOver(owner);
            form.PaintNow();                                                // paint before the work starts

            // Progress from the work is shown in the progress window.
            var progress = new Progress<ProgressInfo>(info =>
                form.ReportProgress(info.Message, info.Percent));

            try
            {
                await work(progress, cts.Token);
            }
            catch (OperationCanceledException) { /* expected when user cancels */ }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
            finally
            {
                form.CloseForReal();
                form.Dispose();
                cts.Dispose();
                cts = null;
                closable = true;
                // Only restore the caller's busy state if the owner is still alive.
                if (!owner.IsDisposed)
                    setBusy(false);
            }
        }

        /// <summary>
        /// FormClosing guard: cancel any in-flight run and block the parent's close
        /// so the worker never touches a disposed form. Returns true if the close was cancelled.
        /// </summary>
        public bool CancelAndBlockClose(FormClosingEventArgs e)
        {
            if (Running)
            {
                if (closable) cts.Cancel();
                e.Cancel = true;
                return true;
            }
            return false;
        }
    }
}
