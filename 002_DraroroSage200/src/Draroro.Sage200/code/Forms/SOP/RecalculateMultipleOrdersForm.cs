/*
 * A Sage 200 SOP form that, for each order handled by the base multiple-orders form, rereads every
 * non-comment line, recalculates it, updates it and posts it, then recalculates and saves the
 * order totals. When the added checkbox is ticked, standard item lines are first repriced to the
 * customer's price band unit price. The constructor inserts that checkbox into the inherited
 * select panel. It also builds one stock item query whose item code filter UpdateUnitPrice
 * rewrites before each lookup.
 */
using static Sage.Accounting.Application;
using Sage.Accounting.Exceptions;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Amendability;
using Sage.Common.Data;
using Sage.ObjectStore;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Recalculates the lines of the selected SOP orders and, when the option is
    /// ticked, resets standard item lines to the customer's price band unit price.
    /// </summary>
    public class RecalculateMultipleOrdersForm : BaseMultipleOrdersForm
    {
        private Sage.ObjectStore.Controls.CheckBox includeInvoicedCheckBox;
        private StockItems stockItems;
        private Filter itemCodeFilter;
        private IContainer components;
        private OpenFileDialog openFileDialog;

        public RecalculateMultipleOrdersForm()
        {
            InitializeComponent();
            Text = "Recalculate Orders";
            AmendableControl selectPanelControl = new AmendableForm(this).FindControlByName("selectPanel");
            // The checkbox is added at runtime through AmendableForm to the panel named
            // "selectPanel". Add returns an index, which is used to fetch the new underlying
            // control.
            includeInvoicedCheckBox = selectPanelControl.Controls[selectPanelControl.Controls.Add("includeInvoicedCheckBox", "Sage.ObjectStore.Controls.CheckBox")].UnderlyingControl as Sage.ObjectStore.Controls.CheckBox;
            includeInvoicedCheckBox.Text = "Include fully invoiced orders";
            // The checkbox sits 6 pixels below showAllOrdersButton, starting at invoiceNoLabel's
            // left edge and reaching the button's right edge.
            includeInvoicedCheckBox.Location = new Point(invoiceNoLabel.Left, showAllOrdersButton.Bottom + 6);
            includeInvoicedCheckBox.Width = showAllOrdersButton.Right - invoiceNoLabel.Left;
            stockItems = new StockItems();
            // The filter starts with a null value; UpdateUnitPrice sets it to each line's item
            // code before calling Find, so the query is built only once.
            itemCodeFilter = new Filter("ItemCode", null);
            stockItems.Query.Filters.Add(itemCodeFilter);
        }
        protected override string ConfirmationAction
        {
            get
            {
                return ("Recalculate lines");
            }
        }
        protected override string ConfirmationWarning
        {
            get
            {
                // Warning text is returned only when the checkbox is ticked.
                if (includeInvoicedCheckBox.Checked == false)
                    return null;
                return "This operation will also recalculate fully invoiced orders.\n\nThis cannot be undone.";
            }
        }
        public override void ProcessItem(SOPOrderItem item, SOPOrder order)
        {
            var includeInvoiced = includeInvoicedCheckBox.Checked;
            var orderLines = new SOPStandardItemLines();
            orderLines.Query.Filters.Add(new Filter("SOPOrderReturn", order.SOPOrderReturn));
            // Comment lines are excluded, so only lines carrying quantities and prices are
            // processed.
            orderLines.Query.Filters.Add(new Filter("LineType", FilterOperator.NotEqual, LineTypeEnum.EnumLineTypeComment));
            orderLines.Find();
            foreach (SOPStandardItemLine line in orderLines)
            {
                // Each line is reread into its own object by line id, and that object is disposed
                // once it has been posted.
                SOPStandardItemLine newLine = new SOPStandardItemLine();
                newLine.Read(line.SOPOrderReturnLine);
                // Only standard lines are repriced; other non-comment line types are just
                // recalculated.
                if (includeInvoiced && newLine.LineType == LineTypeEnum.EnumLineTypeStandard)
                {
                    UpdateUnitPrice(order, newLine);
                }
                newLine.RecalculateValues();
                newLine.Update();
                newLine.Post();
                newLine.Dispose();
            }
            // The lines are refetched so that CalculateValues works from the values just posted.
            order.Lines.Find();
            order.CalculateValues();
            order.Update();
        }
        private void UpdateUnitPrice(SOPOrder order, SOPStandardItemLine line)
        {
            itemCodeFilter.Value = line.ItemCode;
            stockItems.Find();
            StockItem stockItem = stockItems.First;
            // A missing stock item throws, which stops the remaining lines of this order.
            if (stockItem == null)
                throw new ApplicationException("Stock item " + line.ItemCode + " could not be found");
            var unitPrice = Draroro.Sage200.Helpers.SOP.FetchPriceBandUnitPrice(order.Customer, stockItem, line.LineQuantity);
            // When the price is unchanged, the method returns before anything is logged or set.
            if (unitPrice == line.UnitSellingPrice)
                return;
            // These two warning types are allowed for this line only while the price is set; the
            // finally block removes them even if the setter throws.
            AllowableWarnings.Add(line, typeof(Ex20319Exception));
            AllowableWarnings.Add(line, typeof(Ex20320Exception));
            try
            {
                // The log entry has the form "document, item, quantity, old price => new price",
                // for example "1001, ABC, 5, 10.00 => 9.50".
                Log.Info($"{order.DocumentNo}, {line.ItemCode}, {line.LineQuantity}, {line.UnitSellingPrice} => {unitPrice}");
                line.UnitSellingPrice = unitPrice;
            }
            finally
            {
                AllowableWarnings.Delete(line, typeof(Ex20319Exception));
                AllowableWarnings.Delete(line, typeof(Ex20320Exception));
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components is never assigned in InitializeComponent, hence the null-conditional
                // call.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            openFileDialog = new OpenFileDialog();
            ((ISupportInitialize)sopInvoiceLookup).BeginInit();
            ((ISupportInitialize)sopOrderLookup).BeginInit();
            selectPanel.SuspendLayout();
            ordersPanel.SuspendLayout();
            listGroupBox.SuspendLayout();
            listPanel.SuspendLayout();
            ((ISupportInitialize)list).BeginInit();
            ((ISupportInitialize)buttonPanel).BeginInit();
            mainPanel.SuspendLayout();
            panelContent.SuspendLayout();
            SuspendLayout();
            mainPanel.Size = new Size(790, 311);
            panelContent.Location = new Point(5, 77);
            panelContent.Size = new Size(790, 368);
            openFileDialog.Filter = "All files (*.*)|*.*";
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(800, 450);
            Name = "RecalculateMultipleOrdersForm";
            ((ISupportInitialize)sopInvoiceLookup).EndInit();
            ((ISupportInitialize)sopOrderLookup).EndInit();
            selectPanel.ResumeLayout(false);
            selectPanel.PerformLayout();
            ordersPanel.ResumeLayout(false);
            listGroupBox.ResumeLayout(false);
            listPanel.ResumeLayout(false);
            ((ISupportInitialize)list).EndInit();
            ((ISupportInitialize)buttonPanel).EndInit();
            mainPanel.ResumeLayout(false);
            panelContent.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
