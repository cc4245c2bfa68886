/*
 * A multi-select, checkbox list of sales orders that runs one overridable per-order action on
 * every checked row. The constructor adds OK, Select All and Unselect All buttons to the inherited
 * top group box and turns on check boxes in the inherited list. OK asks for confirmation using the
 * wording properties that derived forms override. It then copies the checked rows and runs
 * ProcessItem on each inside a progress-reporting operation, collecting failures instead of
 * stopping. Afterwards it shows either a success message or a list of the failed orders, and
 * always clears the coordinator's order items.
 */
using Sage.Accounting.SOP;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Common.Expressions;
using Sage.MMS.OrderProcessing;
using Sage.MMS.SOP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Draroro.Sage200.Models;
using System.Windows.Forms;
using Sage.ObjectStore;
using Button = Sage.Common.Controls.Button;
using CheckBox = Sage.Common.Controls.CheckBox;

namespace Draroro.Sage200.Forms.SOP
{
    public partial class BaseMultipleOrdersForm : Sage.MMS.SOP.SelectOrderForm
    {
        /// <summary>
        /// Created at runtime through the amendable form wrapper rather than by the designer, then
        /// cast back to the Sage button so text and click handlers can be set.
        /// </summary>
        private Button buttonOK;
        private Button buttonSelectAll;
        private Button buttonUnselect;
        private IContainer components;
        private OpenFileDialog openFileDialog;

        /// <summary>
        /// Runs InitializeComponent first so the inherited panels exist before the amendable
        /// wrapper looks up "topGroupBox" and "selectPanel" by name.
        /// </summary>
        public BaseMultipleOrdersForm()
        {
            InitializeComponent();

            var amendableForm = new AmendableForm(this);
            var amendableTopGroupBox = amendableForm.FindControlByName("topGroupBox");
            var amendableSelectPanel = amendableForm.FindControlByName("selectPanel");
            // override BaseSelectForm.GetSelectPanelBottom

            buttonOK = (amendableTopGroupBox.Controls[amendableTopGroupBox.Controls.Add("Sage.Common.Controls.Button", "button_select")]).UnderlyingControl as Button;
            // Registered below as the form's AcceptButton, so pressing Enter on the form starts
            // processing.
            buttonOK.Text = "OK";
            buttonOK.Click += buttonOK_Click;

            buttonSelectAll = (amendableTopGroupBox.Controls[amendableTopGroupBox.Controls.Add("Sage.Common.Controls.Button", "button_selectAll")]).UnderlyingControl as Button;
            buttonSelectAll.Text = "Select All";
            buttonSelectAll.Click += buttonSelectAll_Click;

            buttonUnselect = (amendableTopGroupBox.Controls[amendableTopGroupBox.Controls.Add("Sage.Common.Controls.Button", "button_unselect")]).UnderlyingControl as Button;
            buttonUnselect.Text = "Unselect All";
            buttonUnselect.Click += buttonUncheckAll_Click;

            ((amendableForm.UnderlyingControl as Form)).AcceptButton = buttonOK;

            // Tells the inherited coordinator not to show completed orders.
            coordinator.ShowCompleted = false;

            if (list != null)
            {
                // Multi-select with check boxes is what the three buttons and the OK handler work
                // on, since processing uses CheckedItems rather than the highlighted selection.
                list.AllowMultiSelect = MultiSelect.Multiple;
                list.ShowCheckBoxes = true;
            }
        }

        private void buttonUnselect_Click(object sender, EventArgs e)
        {
            try
            {
                MessageBox.Show("Please note that opening the import file may take some time.", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                List<string> uploadList = new List<string>();

                DialogResult result = openFileDialog.ShowDialog(); // Show the dialog.
                if (result == DialogResult.OK) // Test result.
                {

                    uploadList = File.ReadAllLines(openFileDialog.FileName).ToList();
                    if (uploadList.Count > 0)
                    {
                        var invoices = new SOPOrderItems();
                        invoices.Query.Filters.Add(InFilter.CreateNew(SOPOrderItemFields.InvoiceNumber, InOperator.IncludedIn, uploadList.ToArray()));
                        invoices.Find();
                        list.DataSource = invoices;
                    }
                    
                }

            }
            catch (Exception err)
            {
                Utils.Alert(err);
            }
        }

        /// <summary>
        /// Checks every row currently in the list; does nothing if the list is null, and any
        /// exception is shown through Utils.Alert.
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            try
            {
                if (list != null)
                {
                    foreach (ListItem item in list.Items)
                    {
                        item.Checked = true;
                    }
                }

            }
            catch (Exception err)
            {
                Utils.Alert(err);
            }
        }

        /// <summary>
        /// The reverse of the Select All handler, unchecking every row, and wired to the Unselect
        /// All button.
        /// </summary>
        private void buttonUncheckAll_Click(object sender, EventArgs e)
        {
            try
            {
                if (list != null)
                {
                    foreach (ListItem item in list.Items)
                    {
                        item.Checked = false;
                    }
                }
            }
            catch (Exception err)
            {
                Utils.Alert(err);
            }
        }

        /// <summary>
        /// Does this form's job on one checked order.
        /// </summary>
        public virtual void ProcessItem(SOPOrderItem item, SOPOrder order)
        {
        }

        /// <summary>
        /// Verb placed into the confirmation sentence; derived forms override it so the prompt
        /// names their action.
        /// </summary>
        protected virtual string ConfirmationAction
        {
            get
            {
                return "Process";
            }
        }

        /// <summary>
        /// Optional extra warning for the confirmation prompt; the base returns null, so no warning
        /// line is added.
        /// </summary>
        protected virtual string ConfirmationWarning
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the prompt from the count, e.g. count 1 gives "You have chosen to Process 1
        /// order." and count 3 gives "...3 orders.". The default button is No (Button2), so an
        /// accidental Enter cancels the run.
        /// </summary>
        private bool Confirm(int count)
        {
            var message = new StringBuilder(string.Format("You have chosen to {0} {1} order{2}.\r\n\r\n",
                    ConfirmationAction, count, count == 1 ? "" : "s"));

            // Skipped when the warning is null or empty, so the message then goes straight to the
            // closing question.
            if (!string.IsNullOrEmpty(ConfirmationWarning))
            {
                message.Append("Warning: ")
                       .Append(ConfirmationWarning);
            }

            message.Append("\r\n\r\nDo you wish to continue?");

            return System.Windows.Forms.MessageBox.Show(message.ToString(), "Draroro", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2)
                == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>
        /// Passed to OperationRunner as the busy callback, so the OK button and the list cannot be
        /// used while a batch is in progress.
        /// </summary>
        private void SetBusy(bool busy)
        {
            buttonOK.Enabled = !busy;
            this.list.Enabled = !busy;
        }

        private async void buttonOK_Click(object sender, EventArgs e)
        {
            // Confirmation is only asked when something is checked; with nothing checked, control
            // falls through to the exception below, which Utils.Alert reports.
            if (list != null && list.CheckedItems.Count > 0 && !Confirm(list.CheckedItems.Count))
                return;

            try
            {
                if (list.CheckedItems.Count == 0)
                    throw new System.Data.DataException("You have not selected any items to process.");


                var errors = new List<GenericError>();
                var checkedItems = new List<ListItem>();

                // Snapshots the checked rows before the run starts, so checking or unchecking rows
                // during processing does not change the batch.
                foreach (ListItem item in list.CheckedItems)
                {
                    checkedItems.Add(item);
                }

                await OperationRunner.For(this, SetBusy)
                    .RunAsync("Processing", (progress, ct) =>
                    {
                        var i = 0;
                        using (var ps = new ProgressScope(progress))
                        {
                            ps.Show(checkedItems.Count, "Processing Batch Redeem ");

                            foreach (ListItem item in checkedItems)
                            {
                                // Called before each order with the errors so far, the number
                                // already done and the total.
                                ct.ThrowIfCancelled(errors, i, checkedItems.Count);

                                ps.Increment();
                                ps.Pump();
                                i += 1;

                                // Each list row is bound to an SOPOrderItem, and the full SOPOrder
                                // is read through its SOPOrderReturn before it is handed to
                                // ProcessItem.
                                var orderItem = item.DataSource as SOPOrderItem;
                                var order = new SOPOrder();
                                order.Read(orderItem.SOPOrderReturn);

                                // Failures are caught per order and recorded with the order's
                                // DocumentNo and the exception message, so one bad order does not
                                // stop the rest.
                                try
                                {
                                    ProcessItem(orderItem, order);
                                    // Refreshes the row after a successful ProcessItem so the list
                                    // shows the order's new state.
                                    item.Refresh();
                                }
                                catch (Exception ex)
                                {
                                    errors.Add(new GenericError(order.DocumentNo, ex.Message));
                                }
                                finally
                                {
                                    // Disposes the order on every path, success or failure.
                                    order.Dispose();
                                }

                            }
                        }
                        return Task.CompletedTask; // no results. It's a batch task 
                    });

                // Any collected failure switches to the modal error list form; otherwise one
                // success message is shown.
                if (errors.Count > 0)
                {
                    MessageBox.Show("Some Invoice Orders was not processed as expected. A list of Invoice Orders will be presented to you in the next window. Please kindly make a note and/or export the result for troubleshooting.", "Some Orders were not processed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    using (var errorListForm = new GenericErrorListForm(errors)) { errorListForm.ShowDialog(); }
                }
                else
                {
                    MessageBox.Show("All Invoice Orders was processed successfully.", "Some Orders were not processed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception err)
            {
                Utils.Alert(err);
            }
            finally
            {
                // Runs after success, failure or an alerted exception, but not after the user
                // declines the confirmation, because that return happens before the try.
                coordinator.OrderItems.Clear();
            }
        }

        /// <summary>
        /// Overrides the base layout with a fixed bottom position for the select panel.
        /// </summary>
        protected override int GetSelectPanelBottom()
        {
            return 100;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout that resizes the inherited panels and list for the extra button row. It
        /// also marks the lookups and labels for both availability extenders and limits the file
        /// dialog to CSV or all files.
        /// </summary>
        private void InitializeComponent()
        {
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.sopInvoiceLookup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sopOrderLookup)).BeginInit();
            this.selectPanel.SuspendLayout();
            this.ordersPanel.SuspendLayout();
            this.listGroupBox.SuspendLayout();
            this.listPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.list)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // invoiceNoLabel
            // 
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.invoiceNoLabel, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.invoiceNoLabel, true);
            // 
            // sopInvoiceLookup
            // 
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.sopInvoiceLookup, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.sopInvoiceLookup, true);
            // 
            // sopOrderLookup
            // 
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.sopOrderLookup, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.sopOrderLookup, true);
            // 
            // showAllOrdersButton
            // 
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.showAllOrdersButton, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.showAllOrdersButton, true);
            // 
            // ordersPanel
            // 
            this.ordersPanel.Size = new System.Drawing.Size(770, 189);
            // 
            // listGroupBox
            // 
            this.listGroupBox.Size = new System.Drawing.Size(770, 189);
            // 
            // listPanel
            // 
            this.listPanel.Size = new System.Drawing.Size(754, 159);
            // 
            // list
            // 
            this.list.Size = new System.Drawing.Size(754, 159);
            // 
            // topGroupBox
            // 
            this.topGroupBox.Size = new System.Drawing.Size(770, 112);
            // 
            // buttonPanel
            // 
            this.buttonPanel.Location = new System.Drawing.Point(0, 322);
            this.buttonPanel.Size = new System.Drawing.Size(790, 46);
            // 
            // mainPanel
            // 
            this.mainPanel.Size = new System.Drawing.Size(790, 311);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(790, 368);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(790, 42);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "CSV Files|*.csv|All|*.*";
            // 
            // BaseMultipleOrdersForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "BaseReverseAllocationForm";
            this.Text = "BaseReverseAllocationForm";
            ((System.ComponentModel.ISupportInitialize)(this.sopInvoiceLookup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sopOrderLookup)).EndInit();
            this.selectPanel.ResumeLayout(false);
            this.selectPanel.PerformLayout();
            this.ordersPanel.ResumeLayout(false);
            this.listGroupBox.ResumeLayout(false);
            this.listPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.list)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
