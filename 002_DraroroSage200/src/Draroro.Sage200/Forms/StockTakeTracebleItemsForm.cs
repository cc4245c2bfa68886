using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Sage.Accounting.Stock;
using Sage.Accounting.Stock.Views;
using Sage.ObjectStore;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// The serial/batch numbers counted on one stock take count sheet line: those the bin holds (expected quantity
    /// their free stock) and any found, with the actual quantity counted of each. Saving keeps them as the line's
    /// QUAVONEXStockTakeTraceItems, which Manage Stock Take posts.
    /// </summary>
    public class StockTakeTracebleItemsForm : Sage.MMS.BaseForm
    {
        private readonly StocktakeCountSheetView countSheetItem;
        /// <summary>
        /// Saved rows come first, then new ones; this list is both the grid's data source and
        /// everything Save writes.
        /// </summary>
        private readonly List<QUAVONEXStockTakeTraceItem> items = new List<QUAVONEXStockTakeTraceItem>();

        public StockTakeTracebleItemsForm(StocktakeCountSheetView CountSheetItem)
        {
            InitializeComponent();
            countSheetItem = CountSheetItem;

            listItems.AddTextColumn("Identification No", "IdentificationNo", true);
            listItems.AddNumericColumn("Expected", "Expected");
            listItems.AddNumericColumn("Actual", "Actual");
        }

        private void Form_Load(object sender, EventArgs e)
        {
            try
            {
                // Saved rows are loaded first, so reopening the line keeps the actual quantities
                // entered before.
                QUAVONEXStockTakeTraceItems saved = new QUAVONEXStockTakeTraceItems();
                saved.Query.Filters.Add(new Filter("StocktakeCountSheetItem", countSheetItem.StocktakeCountSheetItemDbKey));
                saved.Find();
                foreach (QUAVONEXStockTakeTraceItem item in saved)
                {
                    items.Add(item);
                }

                foreach (TraceableBinItem held in countSheetItem.BinItem.TraceableBinItems)
                {
                    // A held serial/batch already saved is not added again; rows are matched by
                    // TraceableItemDbKey, not by number.
                    if (!items.Any(i => i.TraceableItemDbKey == held.TraceableItemDbKey))
                    {
                        QUAVONEXStockTakeTraceItem item = new QUAVONEXStockTakeTraceItem();
                        item.StocktakeCountSheetItemDbKey = countSheetItem.StocktakeCountSheetItemDbKey;
                        item.TraceableItemDbKey = held.TraceableItemDbKey;
                        item.IdentificationNo = held.TraceableItem.IdentificationNo;
                        item.Expected = held.FreeStockAvailable;
                        // Actual starts equal to Expected, so an uncounted row shows no
                        // difference: free stock 5 gives Expected 5 and Actual 5.
                        item.Actual = held.FreeStockAvailable;
                        items.Add(item);
                    }
                }

                listItems.DataSource = items;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void Set_Click(object sender, EventArgs e)
        {
            try
            {
                string number = textIdentificationNo.Text.Trim();
                if (number.Length == 0)
                {
                    throw new DataException("Please enter an identification number");
                }

                // Matches the trimmed number exactly, so a number in a different case makes a
                // second row.
                QUAVONEXStockTakeTraceItem item = items.FirstOrDefault(i => i.IdentificationNo == number);
                if (item == null)
                {
                    // A number the bin does not hold gets a new row with only the line key and
                    // number set, and no TraceableItemDbKey.
                    item = new QUAVONEXStockTakeTraceItem();
                    item.StocktakeCountSheetItemDbKey = countSheetItem.StocktakeCountSheetItemDbKey;
                    item.IdentificationNo = number;
                    items.Add(item);
                }

                item.Actual = numberActual.AsDecimal();
                listItems.DataSource = items;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            try
            {
                // All rows are written in one transaction; Commit is reached only if every Update
                // succeeds, otherwise an alert shows and the dialog stays open.
                using (PersistentObjectTransaction txn = new PersistentObjectTransaction())
                {
                    foreach (QUAVONEXStockTakeTraceItem item in items)
                    {
                        item.Update();
                    }

                    txn.Commit();
                }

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
            this.listItems = new Sage.ObjectStore.Controls.List();
            this.labelIdentificationNo = new Sage.Common.Controls.Label();
            this.textIdentificationNo = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.labelActual = new Sage.Common.Controls.Label();
            this.numberActual = new Sage.ObjectStore.Controls.NumberTextBox();
            this.buttonSet = new Sage.Common.Controls.Button();
            this.buttonSave = new Sage.Common.Controls.Button();
            this.buttonCancel = new Sage.Common.Controls.Button();
            this.panelEntry = new Sage.Common.Controls.Panel();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelEntry.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonCancel);
            this.buttonPanel.Controls.Add(this.buttonSave);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.listItems);
            this.mainPanel.Controls.Add(this.panelEntry);
            // 
            // listItems
            // 
            this.listItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listItems.Name = "listItems";
            this.listItems.TabIndex = 0;
            // 
            // panelEntry
            // 
            this.panelEntry.Controls.Add(this.labelIdentificationNo);
            this.panelEntry.Controls.Add(this.textIdentificationNo);
            this.panelEntry.Controls.Add(this.labelActual);
            this.panelEntry.Controls.Add(this.numberActual);
            this.panelEntry.Controls.Add(this.buttonSet);
            this.panelEntry.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelEntry.Name = "panelEntry";
            this.panelEntry.Size = new System.Drawing.Size(460, 40);
            // 
            // labelIdentificationNo
            // 
            this.labelIdentificationNo.Location = new System.Drawing.Point(10, 12);
            this.labelIdentificationNo.Name = "labelIdentificationNo";
            this.labelIdentificationNo.Size = new System.Drawing.Size(90, 14);
            this.labelIdentificationNo.Text = "Identification No";
            // 
            // textIdentificationNo
            // 
            this.textIdentificationNo.Location = new System.Drawing.Point(105, 9);
            this.textIdentificationNo.Name = "textIdentificationNo";
            this.textIdentificationNo.Size = new System.Drawing.Size(120, 20);
            this.textIdentificationNo.TabIndex = 1;
            // 
            // labelActual
            // 
            this.labelActual.Location = new System.Drawing.Point(235, 12);
            this.labelActual.Name = "labelActual";
            this.labelActual.Size = new System.Drawing.Size(40, 14);
            this.labelActual.Text = "Actual";
            // 
            // numberActual
            // 
            this.numberActual.Location = new System.Drawing.Point(280, 9);
            this.numberActual.Name = "numberActual";
            this.numberActual.Size = new System.Drawing.Size(80, 20);
            this.numberActual.TabIndex = 2;
            // 
            // buttonSet
            // 
            this.buttonSet.Location = new System.Drawing.Point(370, 7);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(65, 26);
            this.buttonSet.TabIndex = 3;
            this.buttonSet.Text = "Set";
            this.buttonSet.Click += new System.EventHandler(this.Set_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(65, 26);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.Type = Sage.Common.Controls.ButtonType.Save;
            this.buttonSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(65, 26);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Type = Sage.Common.Controls.ButtonType.Cancel;
            this.buttonCancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // StockTakeTracebleItemsForm
            // 
            this.ClientSize = new System.Drawing.Size(480, 360);
            this.Name = "StockTakeTracebleItemsForm";
            this.Text = "Traceable Items";
            this.Load += new System.EventHandler(this.Form_Load);
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelEntry.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Sage.ObjectStore.Controls.List listItems;
        private Sage.Common.Controls.Panel panelEntry;
        private Sage.Common.Controls.Label labelIdentificationNo;
        private Sage.ObjectStore.Controls.MaskedTextBox textIdentificationNo;
        private Sage.Common.Controls.Label labelActual;
        private Sage.ObjectStore.Controls.NumberTextBox numberActual;
        private Sage.Common.Controls.Button buttonSet;
        private Sage.Common.Controls.Button buttonSave;
        private Sage.Common.Controls.Button buttonCancel;
    }
}
