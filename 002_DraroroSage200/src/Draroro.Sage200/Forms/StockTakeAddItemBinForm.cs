using System;
using System.Data;
using System.Windows.Forms;
using Sage.Accounting.Stock;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Asks for a stock item and the bin it is counted in, to add that item and bin to a stock take.
    /// </summary>
    public class StockTakeAddItemBinForm : Sage.MMS.BaseForm
    {
        public StockTakeAddItemBinForm()
        {
            InitializeComponent();
        }

        public StockItem StockItem => stockItemLookup.StockItem;

        /// <summary>
        /// Trimmed, so a bin of only spaces counts as empty and OK rejects it.
        /// </summary>
        public string Bin => textBin.Text.Trim();

        private void OK_Click(object sender, EventArgs e)
        {
            try
            {
                // Rejects both a missing lookup result and one whose Item is null.
                if (StockItem == null || StockItem.Item.IsNull)
                {
                    throw new DataException("Please select a stock item");
                }

                if (Bin.Length == 0)
                {
                    throw new DataException("Please enter a bin");
                }

                // Set only when both checks pass; a DataException shows an alert and keeps the
                // dialog open for correction.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.labelItem = new Sage.Common.Controls.Label();
            this.stockItemLookup = new Sage.MMS.Controls.WarehouseStockItemLookup();
            this.labelBin = new Sage.Common.Controls.Label();
            this.textBin = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.buttonOK = new Sage.Common.Controls.Button();
            this.buttonCancel = new Sage.Common.Controls.Button();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonCancel);
            this.buttonPanel.Controls.Add(this.buttonOK);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.labelItem);
            this.mainPanel.Controls.Add(this.stockItemLookup);
            this.mainPanel.Controls.Add(this.labelBin);
            this.mainPanel.Controls.Add(this.textBin);
            // 
            // labelItem
            // 
            this.labelItem.Location = new System.Drawing.Point(12, 15);
            this.labelItem.Name = "labelItem";
            this.labelItem.Size = new System.Drawing.Size(80, 14);
            this.labelItem.Text = "Stock Item";
            // 
            // stockItemLookup
            // 
            this.stockItemLookup.Location = new System.Drawing.Point(100, 12);
            this.stockItemLookup.Name = "stockItemLookup";
            this.stockItemLookup.Size = new System.Drawing.Size(180, 20);
            this.stockItemLookup.TabIndex = 0;
            // 
            // labelBin
            // 
            this.labelBin.Location = new System.Drawing.Point(12, 43);
            this.labelBin.Name = "labelBin";
            this.labelBin.Size = new System.Drawing.Size(80, 14);
            this.labelBin.Text = "Bin";
            // 
            // textBin
            // 
            this.textBin.Location = new System.Drawing.Point(100, 40);
            this.textBin.Name = "textBin";
            this.textBin.Size = new System.Drawing.Size(180, 20);
            this.textBin.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(65, 26);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.Type = Sage.Common.Controls.ButtonType.Ok;
            this.buttonOK.Click += new System.EventHandler(this.OK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(65, 26);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Type = Sage.Common.Controls.ButtonType.Cancel;
            this.buttonCancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // StockTakeAddItemBinForm
            // 
            this.ClientSize = new System.Drawing.Size(310, 170);
            this.Name = "StockTakeAddItemBinForm";
            this.Text = "Add Item/Bin";
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Sage.Common.Controls.Label labelItem;
        private Sage.MMS.Controls.WarehouseStockItemLookup stockItemLookup;
        private Sage.Common.Controls.Label labelBin;
        private Sage.ObjectStore.Controls.MaskedTextBox textBin;
        private Sage.Common.Controls.Button buttonOK;
        private Sage.Common.Controls.Button buttonCancel;
    }
}
