/*
 * Shows the stock transfers whose status is Transit and lets the user act on the focused one. On
 * load, LoadData queries QUAVONEXStockTransfers for Transit rows and binds the result to the list.
 * The Reverse button asks for confirmation, runs the focused transfer's Transfer() through
 * Runner.RunAsync with progress attached, then reloads. The Transfer button opens
 * StockTransferForm for the focused transfer and re-queries when that form returns OK. Each
 * handler passes exceptions to Utils.Alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using System.Threading.Tasks;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms.Stock
{
    public class StockTransferTransitListForm : BaseLicensedForm
    {
        /// <summary>
        /// The bound collection: LoadData replaces it, while btn_Transfer_Click re-queries it in
        /// place.
        /// </summary>
        private QUAVONEXStockTransfers _stockTransferList;
        private IContainer components = null;
        private Sage.Common.Controls.Button btn_openPrintDialog;
        private Sage.Common.Controls.Button button1;
        private Sage.Common.Controls.Button btn_Transfer;
        private Sage.ObjectStore.Controls.List list_transfer;
        private Sage.Common.Controls.GroupBox groupBox1;

        /// <summary>
        /// Passes LicenseTypeEnum.BatchStockTransfer to BaseLicensedForm.
        /// </summary>
        public StockTransferTransitListForm() : base(LicenseTypeEnum.BatchStockTransfer)
        {
            InitializeComponent();

            // Each column maps a caption to a property path. List_Format matches on the caption
            // "Date", so renaming that caption would turn off date formatting.
            list_transfer.AddTextColumn("Number", "TransferNumber", true);
            list_transfer.AddTextColumn("Description", "Reference2");
            list_transfer.AddTextColumn("FromLocation", "SourceLocation.Name");
            list_transfer.AddTextColumn("ToLocation", "DestinationLocation.Name");
            list_transfer.AddTextColumn("Date", "TransferDate");
            list_transfer.AddTextColumn("MANO", "MANumber");

            list_transfer.Format += List_Format;
        }

        private void List_Format(object sender, ListItemFormatEventArgs e)
        {
            if (list_transfer.Columns[e.SubItem].Caption == "Date")
                Utils.FormatListItemDate(e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoadData()
        {
            this.list_transfer.DataSource = null;
            _stockTransferList = new QUAVONEXStockTransfers();
            // Only Transit transfers are fetched, so any transfer that has left that status drops
            // out on the next reload.
            _stockTransferList.Query.Filters.Add(new Filter("TransferStatus", StockTransferStatusEnum.Transit));
            _stockTransferList.Find();
            this.list_transfer.DataSource = _stockTransferList;
        }

        private void StockTransferTransitListForm_Load(object sender, EventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private async void btn_openPrintDialog_Click(object sender, EventArgs e)
        {
            try
            {
                if (list_transfer.FocusedItem != null)
                {
                    QUAVONEXStockTransfer transfer = list_transfer.FocusedItem.DataSource as QUAVONEXStockTransfer;

                    DialogResult result;

                    // Button2 (No) is the default, so pressing Enter declines the transfer.
                    result = MessageBox.Show("Would you like to transfer all the transit items?", "Transfer", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                    if (result == DialogResult.Yes)
                    {
                        await Runner.RunAsync("Transferring...", (progress, ct) =>
                        {
                            // Progress is attached only while Transfer() runs. The finally block
                            // clears it even if Transfer() throws, so the transfer keeps no
                            // reference to this run's progress.
                            transfer.AsyncProgress = progress;
                            try
                            {
                                transfer.Transfer();
                            }
                            finally
                            {
                                transfer.AsyncProgress = null;
                            }

                            return Task.CompletedTask;
                        });
                    }

                    // Runs whether or not the user confirmed, so the list is re-queried in either
                    // case.
                    LoadData();
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void btn_Transfer_Click(object sender, EventArgs e)
        {
            try
            {
                if (list_transfer.FocusedItem != null)
                {
                    using (StockTransferForm form = new StockTransferForm(list_transfer.FocusedItem.DataSource as QUAVONEXStockTransfer, true))
                    {
                        // Find re-runs the query on the collection that is already bound, instead
                        // of building a new one as LoadData does. Nothing is refreshed unless the
                        // dialog returns OK.
                        if (form.ShowDialog() == DialogResult.OK)
                            _stockTransferList.Find();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void InitializeComponent()
        {
            this.btn_Transfer = new Sage.Common.Controls.Button();
            this.button1 = new Sage.Common.Controls.Button();
            this.btn_openPrintDialog = new Sage.Common.Controls.Button();
            this.list_transfer = new Sage.ObjectStore.Controls.List();
            this.groupBox1 = new Sage.Common.Controls.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.list_transfer)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.btn_Transfer);
            this.buttonPanel.Controls.Add(this.btn_openPrintDialog);
            this.buttonPanel.Controls.Add(this.button1);
            this.buttonPanel.Location = new System.Drawing.Point(0, 384);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(627, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.groupBox1);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.mainPanel.Size = new System.Drawing.Size(627, 372);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(627, 434);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(627, 42);
            // 
            // btn_Transfer
            // 
            this.btn_Transfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Transfer.Location = new System.Drawing.Point(10, 12);
            this.btn_Transfer.Name = "btn_Transfer";
            this.btn_Transfer.Size = new System.Drawing.Size(65, 26);
            this.btn_Transfer.TabIndex = 0;
            this.btn_Transfer.Text = "Transfer";
            this.btn_Transfer.UseVisualStyleBackColor = true;
            this.btn_Transfer.Click += new System.EventHandler(this.btn_Transfer_Click);
            // 
            // button1
            // 
            this.button1.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Far;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(552, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(65, 26);
            this.button1.TabIndex = 2;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btn_openPrintDialog
            // 
            this.btn_openPrintDialog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_openPrintDialog.Location = new System.Drawing.Point(85, 12);
            this.btn_openPrintDialog.Name = "btn_openPrintDialog";
            this.btn_openPrintDialog.Size = new System.Drawing.Size(65, 26);
            this.btn_openPrintDialog.TabIndex = 3;
            this.btn_openPrintDialog.Text = "Reverse";
            this.btn_openPrintDialog.UseVisualStyleBackColor = true;

            this.btn_openPrintDialog.Click += new System.EventHandler(this.btn_openPrintDialog_Click);
            // 
            // list_transfer
            // 
            this.list_transfer.AllowSort = true;
            this.list_transfer.BackColor = System.Drawing.SystemColors.Window;
            this.list_transfer.CardWidth = 300;
            this.list_transfer.CheckedDisplayMember = null;
            this.list_transfer.ChildMember = null;
            this.list_transfer.CustomContextMenu = null;
            this.list_transfer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.list_transfer.FaintHighlightColor = System.Drawing.Color.LightGray;
            this.list_transfer.GroupMember = null;
            this.list_transfer.ListPresenter = null;
            this.list_transfer.Location = new System.Drawing.Point(3, 17);
            this.list_transfer.Name = "list1";
            this.list_transfer.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.list_transfer.SelectedForeColor = System.Drawing.Color.Black;
            this.list_transfer.ShowExtendedScrollBar = false;
            this.list_transfer.Size = new System.Drawing.Size(601, 340);
            this.list_transfer.TabIndex = 0;
            this.list_transfer.Text = "list1";
            this.list_transfer.TotalText = "Total: {0}";

            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.list_transfer);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.IgnoreTextFormatting = false;
            this.groupBox1.Location = new System.Drawing.Point(10, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(607, 360);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // StockTransferTransitListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(637, 516);
            this.Name = "StockTransferTransitListForm";
            this.Text = "Stock trantransitsfer";
            this.Load += new System.EventHandler(this.StockTransferTransitListForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.list_transfer)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Disposes the designer container if one exists, then lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
