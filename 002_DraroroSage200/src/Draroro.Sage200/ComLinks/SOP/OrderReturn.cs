/*
 * Intercepts the archive button on a Sage form so that work runs before the button's own action.
 * On a click it asks for confirmation and finds the order/return views dated before the picked
 * date. It then publishes one non-cancellable archiving notification per view while progress is
 * shown. Once every notification has gone out, it clicks the button again with a flag set, so the
 * form's own archive action runs.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sage.Common.Amendability;
using Sage.Common.Data;
using Sage.Common.Messaging;
using Sage.ObjectStore;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Models.Messaging.Archiving;
using Draroro.Sage200.Views;


namespace Draroro.Sage200.Customisations.SOP
{
    public class ArchiveHistory
    {
        public ArchiveHistory(AmendableForm Form)
        {
            this._BtnArchive = Form.FindControlByName("BtnArchive").UnderlyingControl as Sage.Common.Controls.Button;
            this._DtpDate = Form.FindControlByName("Date").UnderlyingControl as Sage.ObjectStore.Controls.DatePicker;
            this._Form = Form.UnderlyingControl as Form;
            this._BtnArchive.BeforeClick += Btn_Click;
        }

        /// <summary>
        /// The first click is always cancelled, and the real action is replayed through
        /// PerformClick. e.Cancel must be set before the first await, because the button reads it
        /// as soon as the handler yields.
        /// </summary>
        private async void Btn_Click(object sender, CancelEventArgs e)
        {
            // Lets the replayed click through so its own handler does not ask again.
            if (this._Proceed)
                return;

            e.Cancel = true;

            try
            {
                if(MessageBox.Show(Strings.ConfirmArchiveHistory, Strings.ConfirmProcess, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;

                bool cleanedUp = false;
                ArchiveSOPOrderReturnViews views = new ArchiveSOPOrderReturnViews();

                // Strictly less than the picked date, so a document dated on the picked day itself
                // is not included.
                views.Query.Filters.Add(new Filter("DocumentDate", FilterOperator.LessThan, _DtpDate.Date));
                views.Find();

                // The flag becomes true only when the loop runs to the end. A cancelled or failed
                // loop leaves it false, so the button's action is not replayed.
                await OperationRunner.For(this._Form).RunAsync(Strings.Archiving, (progress, ct) =>
                {
                    using (var progressScope = new ProgressScope(progress))
                    {
                        progressScope.Show(views.Count, Strings.Archiving);

                        foreach (ArchiveSOPOrderReturnView view in views)
                        {
                            ct.ThrowIfCancellationRequested();
                            progressScope.Increment();
                            progressScope.Pump();
                            // Each view raises its own message, keyed by its SOPOrderReturnID,
                            // before any archiving by the form.
                            NotifySubscribersNonCancellable.CreateNew().Publish(MessageSource.SOPOrderReturnArchiving, view.SOPOrderReturnID, null);
                        }
                    }

                    cleanedUp = true;
                    return Task.CompletedTask;
                });

                if (!cleanedUp)
                    return;

                this._Proceed = true;

                try
                {
                    this._BtnArchive.PerformClick();
                }
                finally
                {
                    // The flag is reset even if the replayed click throws, so the next user click
                    // is confirmed again.
                    this._Proceed = false;
                }

            }
            catch (Exception exception)
            {
                // Every failure is caught here, including errors from the dialog, the find and the
                // replayed click, because nothing can escape an async void handler without ending
                // the process.
                Utils.Alert(exception);
            }
        }

        private Sage.ObjectStore.Controls.DatePicker _DtpDate;
        private Sage.Common.Controls.Button _BtnArchive;
        private Form _Form;
        private bool _Proceed;
    }
}
