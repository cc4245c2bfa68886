/*
 * Adds two tick boxes to the shared multiple-orders screen and cancels each selected order
 * according to them. The boxes are created at run time in the base form's select panel.
 * ProcessItem is called for each order and either cancels only the lines or reverses despatches
 * and then cancels the whole order.
 */
using Sage.Accounting.SOP;
using Sage.Common.Amendability;
using Sage.ObjectStore;
using System.Drawing;
using CheckBox = Sage.Common.Controls.CheckBox;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Cancels the selected SOP orders. Their despatches that are not yet invoiced are reversed first unless
    /// "do not reverse" is ticked; with "cancel undespatched" ticked only what is not despatched is cancelled.
    /// </summary>
    public class CancelMultipleOrdersForm : BaseMultipleOrdersForm
    {
        private CheckBox _cbCancelUndespatched;
        private CheckBox _cbNoReverse;

        public CancelMultipleOrdersForm()
        {
            Name = "CancelMultipleOrdersForm";
            Text = "Cancel Orders";
            // The boxes are added through the amendable wrapper of the select panel. Controls.Add
            // returns the index of the new control, and that index is used to fetch it.
            AmendableControl selectPanelControl = new AmendableForm(this).FindControlByName("selectPanel");
            _cbCancelUndespatched = selectPanelControl.Controls[selectPanelControl.Controls.Add("Sage.Common.Controls.CheckBox", "_cbCancelUndespatched")].UnderlyingControl as CheckBox;
            _cbCancelUndespatched.Text = "Cancel undespatched quantities only";
            // Placed below the show-all-orders button and as wide as the span from the invoice
            // label to that button.
            _cbCancelUndespatched.Location = new Point(invoiceNoLabel.Left, showAllOrdersButton.Bottom + 6);
            _cbCancelUndespatched.Size = new Size(showAllOrdersButton.Right - invoiceNoLabel.Left, 18);
            _cbNoReverse = selectPanelControl.Controls[selectPanelControl.Controls.Add("Sage.Common.Controls.CheckBox", "_cbNoReverse")].UnderlyingControl as CheckBox;
            _cbNoReverse.Text = "Do not reverse despatches";
            _cbNoReverse.Location = new Point(invoiceNoLabel.Left, _cbCancelUndespatched.Bottom + 2);
            _cbNoReverse.Size = _cbCancelUndespatched.Size;
            // Brings both boxes to the top of the panel's z-order so that existing controls do not
            // cover them.
            _cbCancelUndespatched.BringToFront();
            _cbNoReverse.BringToFront();
        }

        protected override string ConfirmationAction => "cancel";

        /// <summary>
        /// There is no warning in undespatched-only mode, because the order itself stays open
        /// there.
        /// </summary>
        protected override string ConfirmationWarning => _cbCancelUndespatched.Checked ? null : "Cancelled orders cannot be reinstated.";

        public override void ProcessItem(SOPOrderItem item, SOPOrder order)
        {
            // This branch returns before the reversal step, so "Do not reverse despatches" has no
            // effect when "Cancel undespatched" is ticked.
            if (_cbCancelUndespatched.Checked)
            {
                foreach (SOPOrderReturnLine line in order.Lines)
                {
                    line.CancelLine();
                }
                // Lines are read again so that the totals are calculated from the cancelled line
                // state before posting.
                order.Lines.Find();
                order.CalculateValues();
                order.Post();
                return;
            }

            if (!_cbNoReverse.Checked)
            {
                var despatches = new SOPDespatchReceipts();
                // Despatches are matched by the order's key.
                despatches.Query.Filters.Add(new Filter("SOPOrderReturnDbKey", order.SOPOrderReturn));
                despatches.Find();
                foreach (SOPDespatchReceipt despatch in despatches)
                {
                    Helpers.SOP.Undespatch(despatch, true);
                }
            }

            // The cancel runs after the reversals, or straight away when reversing is switched
            // off.
            order.Cancel();
        }
    }
}
