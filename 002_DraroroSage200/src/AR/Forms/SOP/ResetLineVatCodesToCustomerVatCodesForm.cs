/*
 * A Sage 200 form, built on a multiple-orders base form, that gives each processed sales order's
 * standard item lines the customer's default tax code and then recalculates and saves the order.
 * The only working step is the ProcessItem override; the rest is layout.
 */
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Common.Data;
using Sage.MMS.SOP;
using Sage.ObjectStore;
using System.Windows.Forms;
using Sage.Common.Controls;

namespace Draroro.Sage200.Forms.SOP
{
    public class ResetLineVatCodesToCustomerVatCodesForm : BaseMultipleOrdersForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.OpenFileDialog openFileDialog;

        public ResetLineVatCodesToCustomerVatCodesForm()
        {
            this.InitializeComponent();
            this.Text = "Reset Line Vat Codes"; 
        }
        protected override string ConfirmationAction => "removing VAT"; 

        /// <summary>
        /// Finds the order's lines of line type 3, reads a fresh copy of each by its line id, sets
        /// its tax code, posts it and disposes it.
        /// </summary>
        public override void ProcessItem(SOPOrderItem item, SOPOrder order)
        {
            SOPStandardItemLines sopStandardItemsLines = new SOPStandardItemLines(); 
            sopStandardItemsLines.Query.Filters.Add(new Filter("OrderReturn", order.SOPOrderReturn));
            sopStandardItemsLines.Query.Filters.Add(new Filter("LineType", FilterOperator.Equal, (LineTypeEnum)3));
            sopStandardItemsLines.Find();

            foreach (SOPStandardItemLine sopStandardItemLine in sopStandardItemsLines)
            {
                SOPStandardItemLine sopStandardItemLineFromDatabase = new SOPStandardItemLine();
                sopStandardItemLineFromDatabase.Read(sopStandardItemLine.SOPOrderReturnLine);
                sopStandardItemLineFromDatabase.TaxCode = order.Customer.DefaultTaxCode;
                sopStandardItemLineFromDatabase.Post();
                sopStandardItemLineFromDatabase.Dispose();
            }
            // Reloads the lines after the posts so that CalculateValues totals from the new tax
            // codes before Update saves the order.
            order.Lines.Find();
            order.CalculateValues();
            order.Update();
            sopStandardItemsLines.Dispose();
            // Disposes the passed-in order, so callers must not use it after this returns.
            order.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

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
            // availability
            // 
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.invoiceNoLabel, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.invoiceNoLabel, true);
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.sopInvoiceLookup, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.sopInvoiceLookup, true);
            this.nonCustomerListDrivenAvailabilityExtender.SetDetermineAvailability(this.sopOrderLookup, true);
            this.selectionCriteriaAvailabilityExtender.SetDetermineAvailability(this.sopOrderLookup, true);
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
            this.openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            // 
            // ResetLineVatCodesToCustomerVatCodesForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "ResetLineVatCodesToCustomerVatCodesForm";
            this.Text = "Reset Line Vat Codes";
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
