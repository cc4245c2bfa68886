/*
 * Runs a dialog for editing and posting a stock transfer between two warehouses, built on a
 * licensed base form. On load, the header controls are filled from the transfer object, and the
 * grid binds directly to the transfer's line collection, so edits in the grid change those lines
 * in place. Choosing a stock item or activating a row runs SetBins. SetBins narrows the source and
 * destination bin lookups to that item's bins in each warehouse and fills in a bin when exactly
 * one exists. Save copies the header controls back and writes the header and lines in one
 * transaction. Post saves, validates, asks for confirmation, runs the transfer through the base
 * form's runner and then closes.
 */
using System;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using Sage.Common.Controls;
using Sage.Accounting.Stock;
using Sage.MMS.Controls;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.Licensing;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Draroro.Sage200.Forms.Stock
{
    public class StockTransferForm : BaseLicensedForm
    {
        #region Variables

        /// <summary>
        /// Set only by the two-argument constructor. The warehouse selection handlers check it so
        /// that a read-only form never re-enables the grid.
        /// </summary>
        bool m_ReadOnly = false;

        /// <summary>
        /// Settings fetched once per form. Save takes the next transfer number and the transfer
        /// location from them.
        /// </summary>
        QUAVONEXSetting m_Setting;
        /// <summary>
        /// The transfer being edited. Load, Save and Post all read or write it, and only the
        /// constructors that take a transfer set it, so the parameterless constructor alone leaves
        /// Load with nothing to show.
        /// </summary>
        QUAVONEXStockTransfer m_Transfer;
        /// <summary>
        /// The transfer's own line collection. The grid binds to it and Save updates each member,
        /// so removing a line here drops it before it is persisted.
        /// </summary>
        QUAVONEXStockTransferItems m_Lines;

        /// <summary>
        /// The column fields are kept so that the warehouse selection handler can reattach the
        /// stock item lookup as the editor of its column.
        /// </summary>
        GridColumn colFromBinItem;
        GridColumn colToBinItem;
        GridColumn colStockItem;

        /// <summary>
        /// Lookups added to the grid as in-cell editors; SetBins and the warehouse handlers change
        /// their scope for each row.
        /// </summary>
        Sage.MMS.Controls.WarehouseStockItemLookup stockItemLookup;
        Sage.MMS.Controls.BinItemLookup fromBinItemLookup;
        Sage.MMS.Controls.BinItemLookup toBinItemLookup;

        #endregion
        #region Private controls

        private Sage.Common.Controls.Button btnPost;
        private Sage.Common.Controls.Button btnValidate;
        private Sage.Common.Controls.Button btnCancel;
        private Sage.Common.Controls.Panel headerPanel;
        private Sage.Common.Controls.GroupBox headerGroupBox;
        private Sage.Common.Controls.Panel grdPanel;
        private Sage.Common.Controls.GroupBox grdGroupBox;
        private Sage.ObjectStore.Controls.Grid grdTransferItems;
        private Sage.Common.Controls.ButtonPanel grdButtonPanel;
        private Sage.Common.Controls.Button btnRemoveLine;
        private Sage.Common.Controls.Label lblTransferNumber;
        private Sage.ObjectStore.Controls.MaskedTextBox edtTransferNumber;
        private Sage.Common.Controls.Label label2;
        private Sage.Common.Controls.Label TransferDate;
        private WarehousesLookup srcTransferWarehouse;
        private WarehousesLookup toTransferWarehouse;
        private Sage.ObjectStore.Controls.MaskedTextBox edtReference;
        private Sage.Common.Controls.Label label3;
        private Sage.ObjectStore.Controls.CheckBox chkUseTransferLocation;
        private Sage.Common.Controls.Label label1;
        private Sage.ObjectStore.Controls.DatePicker TransferDateDatePicker;
        #endregion
        
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The base constructor is given the batch stock transfer license type. The grid columns
        /// are then built in display order: stock item, description, source bin, source on-hand,
        /// destination bin and quantity, with the three lookups attached as editors of their
        /// columns.
        /// </summary>
        public StockTransferForm() : base(LicenseTypeEnum.BatchStockTransfer)
        {
            InitializeComponent();

            this.stockItemLookup = new WarehouseStockItemLookup();
            this.fromBinItemLookup = new BinItemLookup();
            this.toBinItemLookup = new BinItemLookup();

            // Locations
            this.grdTransferItems.Controls.Add(this.stockItemLookup);
            this.grdTransferItems.Controls.Add(this.fromBinItemLookup);
            this.grdTransferItems.Controls.Add(this.toBinItemLookup);

            // Grid Columns
            this.colStockItem = this.grdTransferItems.AddTextColumn("Stock Item", "StockItem");
            this.colStockItem.Control = this.stockItemLookup;
            this.colStockItem.ValueMember = "StockItemCode";
            this.colStockItem.ControlMember = "StockItemCode";
                      
            this.grdTransferItems.AddTextColumn("Description", "Description", true, false);

            this.colFromBinItem = this.grdTransferItems.AddTextColumn("Source Bin", "SourceBinItem");
            this.colFromBinItem.Control = this.fromBinItemLookup;
            this.colFromBinItem.ValueMember = "BinNumber";
            this.colFromBinItem.ControlMember = "FCaption";

            this.grdTransferItems.AddNumericColumn("Source On Hand", "SourceOnHand");

            this.colToBinItem = this.grdTransferItems.AddTextColumn("Destination Bin", "DestinationBinItem");
            this.colToBinItem.Control = this.toBinItemLookup;
            this.colToBinItem.ValueMember = "BinNumber";
            this.colToBinItem.ControlMember = "FCaption";

            this.grdTransferItems.AddNumericColumn("Quantity", "Quantity", false, true);

            // Setup Stock Item Information
            this.stockItemLookup.StockItemSelected += new StockItemCodeSelectedEventHandler(StockItem_ItemSelected);

            //lets control the availablity of a few controls
            availabilityExtender.SetDetermineAvailability(this.srcTransferWarehouse, true);
            // Hands the header inputs, grid panel and Remove button to the availability extender;
            // the read-only constructor later calls IndicateDisabled on that extender.
            availabilityExtender.SetDetermineAvailability(this.toTransferWarehouse, true);
            availabilityExtender.SetDetermineAvailability(this.TransferDateDatePicker, true);
            availabilityExtender.SetDetermineAvailability(this.edtReference, true);
            availabilityExtender.SetDetermineAvailability(this.chkUseTransferLocation, true);
            availabilityExtender.SetDetermineAvailability(this.grdPanel, true);
            availabilityExtender.SetDetermineAvailability(this.btnRemoveLine, true);

            // Both bin lookups get selection and Leave handlers. Only the Leave handlers contain
            // code, and they touch the focused row.
            this.fromBinItemLookup.BinItemSelected += new BinItemSelectedEventHandler(fromBinItemLookup_BinItemSelected);
            this.fromBinItemLookup.Leave += new EventHandler(fromBinItemLookup_Leave);

            this.toBinItemLookup.BinItemSelected += new BinItemSelectedEventHandler(toBinItemLookup_BinItemSelected);
            this.toBinItemLookup.Leave += new EventHandler(toBinItemLookup_Leave);
        }

        private void toBinItemLookup_Leave(object sender, EventArgs e)
        {
            try
            {
                // The DataSource value is read and then discarded; only the access matters here,
                // and any exception it throws is shown to the user instead of escaping the focus
                // event.
                if (grdTransferItems.FocusedItem != null)
                {
                    //Patch for focus leave
                    var dataSource = grdTransferItems.FocusedItem.DataSource;
                }
            }
            catch(Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Mirrors toBinItemLookup_Leave for the source bin editor, with the same guarded read of
        /// the focused row.
        /// </summary>
        private void fromBinItemLookup_Leave(object sender, EventArgs e)
        {
            try
            {
                if (grdTransferItems.FocusedItem != null)
                {
                    //Patch for focus leave
                    var dataSource = grdTransferItems.FocusedItem.DataSource;
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void toBinItemLookup_BinItemSelected(object sender, BinItemSelectedEventArgs e)
        {
            
        }

        private void fromBinItemLookup_BinItemSelected(object sender, BinItemSelectedEventArgs e)
        {
                       
        }

        /// <summary>
        /// A newly picked stock item refreshes both bin lookups for the row that currently has
        /// focus.
        /// </summary>
        private void StockItem_ItemSelected(object sender, StockItemLookupItemSelectedEventArgs e)
        {
            SetBins(e.SelectedStockItem);
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the controls and columns exist before the
        /// transfer and its lines are stored.
        /// </summary>
        public StockTransferForm(QUAVONEXStockTransfer StockTransfer) : this()
        {
            m_Setting = QUAVONEXSettings.Fetch();

            m_Transfer = StockTransfer;
            m_Lines = m_Transfer.QUAVONEXStockTransferItems;
        }

        /// <summary>
        /// Chains through the transfer constructor, then locks the form. The Save and Post buttons
        /// and the number box are disabled on top of the extender's indication.
        /// </summary>
        public StockTransferForm(QUAVONEXStockTransfer StockTransfer, Boolean ReadOnly) : this(StockTransfer)
        {
            m_ReadOnly = ReadOnly;
            if (m_ReadOnly)
            {
                this.availabilityExtender.IndicateDisabled();
                this.edtTransferNumber.Enabled = false;
                this.btnPost.Enabled = false;
                this.btnValidate.Enabled = false;
            }
        }

        /// <summary>
        /// In a modal WinForms dialog, setting DialogResult closes the form; nothing is saved.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Copies every header control into the transfer, then persists it. TransferLocation always
        /// comes from settings, whatever the checkbox says; the checkbox only sets
        /// UseTransferLocation.
        /// </summary>
        private void Save()
        {
            // A number made only of spaces trims to empty, so it also draws a fresh number; a
            // transfer that already has a number keeps it on every later save.
            if (m_Transfer.TransferNumber.Trim() == "")
            {
                m_Transfer.TransferNumber = m_Setting.GetNextTransferNumber();
            }

            m_Transfer.SourceLocation = srcTransferWarehouse.Warehouse;
            m_Transfer.DestinationLocation = toTransferWarehouse.Warehouse;
            m_Transfer.TransferLocation = m_Setting.TransferLocation;
            m_Transfer.UseTransferLocation = chkUseTransferLocation.Checked;
         
            m_Transfer.Reference2 = edtReference.Text;
            m_Transfer.TransferDate = TransferDateDatePicker.Date;

            // The header is updated before the lines and each line is pointed back at it first.
            // Commit is reached only if every Update succeeds; an exception skips it and
            // propagates to the caller's alert.
            using (var ot = new PersistentObjectTransaction())
            {
                m_Transfer.Update();

                foreach (QUAVONEXStockTransferItem i in m_Lines)
                {
                    i.QUAVONEXStockTransfer = m_Transfer;
                    i.Update();
                }

                ot.Commit();
            }
        }

        /// <summary>
        /// Wired to the button labelled Save. DialogResult is set only after Save returns, so a
        /// failed save shows an alert and the form stays open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                Save();
                this.DialogResult = DialogResult.OK;
            }
            catch(Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Fills the header controls from the transfer, with "(New)" standing in for a blank
        /// number. It then scopes the stock item lookup to the source warehouse and binds the grid
        /// last.
        /// </summary>
        private void StockTransferForm_Load(object sender, EventArgs e)
        {

            try
            {
                //Setup the form
                if (m_Transfer.TransferNumber.Trim() == "")
                {
                    edtTransferNumber.Text = "(New)";
                }
                else
                {
                    this.edtTransferNumber.Text = m_Transfer.TransferNumber;
                }

                this.srcTransferWarehouse.Warehouse = m_Transfer.SourceLocation;
                this.toTransferWarehouse.Warehouse = m_Transfer.DestinationLocation;
                this.chkUseTransferLocation.Checked = m_Transfer.UseTransferLocation;
                this.TransferDateDatePicker.Date = m_Transfer.TransferDate;
                this.edtReference.Text = m_Transfer.Reference2;

                // The grid is editable only when both warehouse lookups hold a non-null warehouse;
                // for example, a new transfer with only a source chosen loads with the grid
                // disabled.
                this.grdTransferItems.Enabled = (srcTransferWarehouse.Warehouse.Warehouse.IsNull == false) && (toTransferWarehouse.Warehouse.Warehouse.IsNull == false);

                //Setup the scope of the stock item lookup
                this.stockItemLookup.Warehouse = this.srcTransferWarehouse.Warehouse;

                this.grdTransferItems.DataSource = m_Lines;
            }
            catch(Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// A new source warehouse changes which stock items may be picked, so the lookup is
        /// rescoped and put back on its column before the grid's enabled state is recomputed.
        /// </summary>
        private void srcTransferWarehouse_WarehouseSelected(object sender, WarehouseLookupItemSelectedEventArgs e)
        {
            this.stockItemLookup.Warehouse = this.srcTransferWarehouse.Warehouse;
            this.colStockItem.Control = this.stockItemLookup;

            if (!m_ReadOnly)
            {
                this.grdTransferItems.Enabled = (srcTransferWarehouse.Warehouse.Warehouse.IsNull == false) && (toTransferWarehouse.Warehouse.Warehouse.IsNull == false);
            }
        }

        /// <summary>
        /// Only the grid's enabled state depends on the destination; the stock item lookup stays
        /// scoped to the source.
        /// </summary>
        private void toTransferWarehouse_WarehouseSelected(object sender, WarehouseLookupItemSelectedEventArgs e)
        {
            if (m_ReadOnly == false)
            {
                this.grdTransferItems.Enabled = (srcTransferWarehouse.Warehouse.Warehouse.IsNull == false) && (toTransferWarehouse.Warehouse.Warehouse.IsNull == false);
            }
        }

        /// <summary>
        /// A negative index means no row was activated. For a real row, the bin lookups are
        /// refreshed to match that line's stock item.
        /// </summary>
        private void grdTransferItems_ItemActivate(object sender, ListItemEventArgs e)
        {
            try
            {
                if (e.Item >= 0)
                {
                    QUAVONEXStockTransferItem line = this.grdTransferItems.Items[e.Item].DataSource as QUAVONEXStockTransferItem;
                    SetBins(line.StockItem);
                }
            }
            catch(Exception ex)
            {
                Utils.Alert(ex);
            }
            
        }

        /// <summary>
        /// Works on the focused row, which must exist, and fills each bin lookup from the first
        /// warehouse item found for the stock item. One WarehouseItems query is reused: its
        /// warehouse filter value is set to the source, Find runs, then it is switched to the
        /// destination and Find runs again.
        /// </summary>
        private void SetBins(StockItem s)
        {
            QUAVONEXStockTransferItem curr = grdTransferItems.FocusedItem.DataSource as QUAVONEXStockTransferItem;

            //set the default bin
            Filter warehouseFilter = new Filter("Warehouse", null);
            WarehouseItems warehouseItems = new WarehouseItems();
            warehouseItems.Query.Filters.Add(new Filter("StockItem", s));
            warehouseItems.Query.Filters.Add(warehouseFilter);
            // The filter object is already in the query, so changing its Value here changes what
            // the next Find returns.
            warehouseFilter.Value = srcTransferWarehouse.Warehouse;
            warehouseItems.Find();
            WarehouseItem warehouseItem = warehouseItems.First;

            BinItems binItems = new BinItems();
            binItems.Query.Filters.Add(new Filter("WarehouseItem", warehouseItem));
            binItems.Find();
            // The lookup's current bin is cleared before its list is replaced, so it never holds a
            // bin from the previous item's list.
            this.fromBinItemLookup.BinItem = null;

            //set the scope of the bin item list
            this.fromBinItemLookup.DataSource = binItems;

            //set the default from bin item
            if (curr != null)
            {
                // A bin is filled in only when the line has none yet and the warehouse holds the
                // item in exactly one bin. With one bin, that bin is set; with three bins, or with
                // a bin already chosen, the line keeps its current value.
                if (curr.SourceBinItemDbKey.IsNull && (binItems.Count == 1))
                {
                    curr.SourceBinItem = binItems.First;
                }

                else
                {
                    curr.SourceBinItem = curr.SourceBinItem;
                }
            }
            
            //set the default bin
            warehouseFilter.Value = toTransferWarehouse.Warehouse;

            // Same query as above, now filtered by the destination warehouse; First gives that
            // warehouse's record for the item.
            warehouseItems.Find();
            warehouseItem = warehouseItems.First;

            binItems = new BinItems();
            binItems.Query.Filters.Add(new Filter("WarehouseItem", warehouseItem));
            this.toBinItemLookup.BinItem = null;

            binItems.Find();
            this.toBinItemLookup.DataSource = binItems;

            //set the default to bin item
            if (curr != null)
            {
                // Same default rule as for the source: an empty destination bin is filled only
                // when exactly one bin is found.
                if (curr.DestinationBinItemDbKey.IsNull && (binItems.Count == 1))
                {
                    curr.DestinationBinItem = binItems.First;
                }

                else
                {
                    curr.DestinationBinItem = curr.DestinationBinItem;
                }
            }
        }


        /// <summary>
        /// Save runs before Validate, so validation sees the values just written. Choosing No still
        /// closes the form, leaving the saved but unposted transfer. Any exception from saving,
        /// validating or posting shows an alert and keeps the form open.
        /// </summary>
        private async void btnPost_Click(object sender, EventArgs e)
        {

            try
            {

                Save();
                m_Transfer.Validate();

                if (MessageBox.Show("YOU WILL NOT BE ABLE TO EDIT THIS DATA YOU WILL ONLY BE ABLE TO VIEW IT\n\nARE YOU SURE YOU WANT TO POST?",
                    "Sage 200: Transfer Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {

                    await this.Runner.RunAsync("Transferring", new Func<IProgress<ProgressInfo>, CancellationToken, Task>(PostTransfer), false);
                }

                this.Close();

            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
        /// <summary>
        /// Routes progress reports to the transfer for the duration of the call and clears them in
        /// finally, even when Transfer throws. The work runs synchronously and an already-completed
        /// task is returned.
        /// </summary>
        private Task PostTransfer(IProgress<ProgressInfo> progress, CancellationToken ct)
        {
            m_Transfer.AsyncProgress = progress;
            try
            {
                m_Transfer.Transfer();
            }
            finally
            {
                m_Transfer.AsyncProgress = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Needs a focused row and a Yes answer, which is not the default button. A line whose key
        /// is null exists only in the collection and is simply removed from it; a line with a key
        /// is removed through its own Delete call, outside Save's transaction.
        /// </summary>
        private void btnRemoveLine_Click(object sender, EventArgs e)
        {
            try
            {
                ListItem delItem = this.grdTransferItems.FocusedItem as ListItem;
                if(delItem != null)
                { 
                    QUAVONEXStockTransferItem d = this.grdTransferItems.FocusedItem.DataSource as QUAVONEXStockTransferItem;

                    if (MessageBox.Show("Are you sure you wish to remove this line?", "Sage 200: Delete Confirmation",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        if (d.QUAVONEXStockTransferItem.IsNull)
                        {
                            m_Lines.Remove(d);
                        }

                        else
                        {
                            d.Delete();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose rather than a finalizer,
            // then lets the base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Components Designer

        /// <summary>
        /// Builds the layout. buttonPanel, mainPanel, panelContent and discoverabilityPanel come
        /// from the base form and are only resized and filled here. The button named btnValidate
        /// shows "Save" and calls btnSave_Click, and btnCancel shows "Close". The Load,
        /// ItemActivate and WarehouseSelected handlers are wired here rather than in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnValidate = new Sage.Common.Controls.Button();
            this.btnPost = new Sage.Common.Controls.Button();
            this.btnCancel = new Sage.Common.Controls.Button();
            this.headerPanel = new Sage.Common.Controls.Panel();
            this.headerGroupBox = new Sage.Common.Controls.GroupBox();
            this.TransferDate = new Sage.Common.Controls.Label();
            this.TransferDateDatePicker = new Sage.ObjectStore.Controls.DatePicker();
            this.chkUseTransferLocation = new Sage.ObjectStore.Controls.CheckBox();
            this.label2 = new Sage.Common.Controls.Label();
            this.edtReference = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.label3 = new Sage.Common.Controls.Label();
            this.label1 = new Sage.Common.Controls.Label();
            this.toTransferWarehouse = new Sage.MMS.Controls.WarehousesLookup();
            this.srcTransferWarehouse = new Sage.MMS.Controls.WarehousesLookup();
            this.edtTransferNumber = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.lblTransferNumber = new Sage.Common.Controls.Label();
            this.grdPanel = new Sage.Common.Controls.Panel();
            this.grdGroupBox = new Sage.Common.Controls.GroupBox();
            this.grdTransferItems = new Sage.ObjectStore.Controls.Grid();
            this.grdButtonPanel = new Sage.Common.Controls.ButtonPanel();
            this.btnRemoveLine = new Sage.Common.Controls.Button();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.headerPanel.SuspendLayout();
            this.headerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.srcTransferWarehouse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toTransferWarehouse)).BeginInit();
            this.grdPanel.SuspendLayout();
            this.grdGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdTransferItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdButtonPanel)).BeginInit();
            this.grdButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.btnValidate);
            this.buttonPanel.Controls.Add(this.btnPost);
            this.buttonPanel.Controls.Add(this.btnCancel);
            this.buttonPanel.Location = new System.Drawing.Point(0, 386);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(749, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.grdPanel);
            this.mainPanel.Controls.Add(this.headerPanel);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.mainPanel.Size = new System.Drawing.Size(749, 374);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(749, 436);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(749, 42);
            // 
            // btnValidate
            // 
            this.btnValidate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnValidate.Location = new System.Drawing.Point(10, 12);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(65, 26);
            this.btnValidate.TabIndex = 0;
            this.btnValidate.Text = "&Save";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnPost
            // 
            this.btnPost.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnPost.Location = new System.Drawing.Point(85, 12);
            this.btnPost.Name = "btnPost";
            this.btnPost.Size = new System.Drawing.Size(65, 26);
            this.btnPost.TabIndex = 1;
            this.btnPost.Text = "&Post";
            this.btnPost.UseVisualStyleBackColor = true;
            this.btnPost.Click += new System.EventHandler(this.btnPost_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.BottomRight;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnCancel.Location = new System.Drawing.Point(674, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(65, 26);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.headerGroupBox);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(10, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(729, 117);
            this.headerPanel.TabIndex = 0;
            // 
            // headerGroupBox
            // 
            this.headerGroupBox.Controls.Add(this.TransferDate);
            this.headerGroupBox.Controls.Add(this.TransferDateDatePicker);
            this.headerGroupBox.Controls.Add(this.chkUseTransferLocation);
            this.headerGroupBox.Controls.Add(this.label2);
            this.headerGroupBox.Controls.Add(this.edtReference);
            this.headerGroupBox.Controls.Add(this.label3);
            this.headerGroupBox.Controls.Add(this.label1);
            this.headerGroupBox.Controls.Add(this.toTransferWarehouse);
            this.headerGroupBox.Controls.Add(this.srcTransferWarehouse);
            this.headerGroupBox.Controls.Add(this.edtTransferNumber);
            this.headerGroupBox.Controls.Add(this.lblTransferNumber);
            this.headerGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.headerGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.headerGroupBox.IgnoreTextFormatting = false;
            this.headerGroupBox.Location = new System.Drawing.Point(0, 0);
            this.headerGroupBox.Name = "headerGroupBox";
            this.headerGroupBox.Size = new System.Drawing.Size(729, 117);
            this.headerGroupBox.TabIndex = 0;
            this.headerGroupBox.TabStop = false;
            // 
            // TransferDate
            // 
            this.TransferDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TransferDate.IgnoreTextFormatting = false;
            this.TransferDate.Location = new System.Drawing.Point(363, 27);
            this.TransferDate.Name = "TransferDate";
            this.TransferDate.Size = new System.Drawing.Size(34, 13);
            this.TransferDate.TabIndex = 12;
            this.TransferDate.Text = "Date: ";
            this.TransferDate.ToolTip = "";
            // 
            // TransferDateDatePicker
            // 
            this.TransferDateDatePicker.BackColor = System.Drawing.SystemColors.Window;
            this.TransferDateDatePicker.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TransferDateDatePicker.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.TransferDateDatePicker.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.TransferDateDatePicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TransferDateDatePicker.Location = new System.Drawing.Point(403, 22);
            this.TransferDateDatePicker.MaxLength = 10;
            this.TransferDateDatePicker.Name = "TransferDateDatePicker";
            this.TransferDateDatePicker.Size = new System.Drawing.Size(100, 21);
            this.TransferDateDatePicker.TabIndex = 3;
            this.TransferDateDatePicker.Tooltip = "";
            this.TransferDateDatePicker.Value = new System.DateTime(((long)(0)));
            // 
            // chkUseTransferLocation
            // 
            this.chkUseTransferLocation.AutoSize = true;
            this.chkUseTransferLocation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkUseTransferLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.chkUseTransferLocation.Location = new System.Drawing.Point(590, 25);
            this.chkUseTransferLocation.Name = "chkUseTransferLocation";
            this.chkUseTransferLocation.Size = new System.Drawing.Size(129, 18);
            this.chkUseTransferLocation.TabIndex = 11;
            this.chkUseTransferLocation.Text = "Use Transfer Location";
            this.chkUseTransferLocation.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label2.IgnoreTextFormatting = false;
            this.label2.Location = new System.Drawing.Point(327, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Reference #: ";
            this.label2.ToolTip = "";
            // 
            // edtReference
            // 
            this.edtReference.BackColor = System.Drawing.SystemColors.Window;
            this.edtReference.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.edtReference.ForeColor = System.Drawing.SystemColors.WindowText;
            this.edtReference.Location = new System.Drawing.Point(403, 51);
            this.edtReference.Name = "edtReference";
            this.edtReference.Size = new System.Drawing.Size(100, 21);
            this.edtReference.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label3.IgnoreTextFormatting = false;
            this.label3.Location = new System.Drawing.Point(41, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "To Location: ";
            this.label3.ToolTip = "";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.IgnoreTextFormatting = false;
            this.label1.Location = new System.Drawing.Point(62, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "From: ";
            this.label1.ToolTip = "";
            // 
            // toTransferWarehouse
            // 
            this.toTransferWarehouse.AllowSinglePartialMatch = true;
            this.toTransferWarehouse.BackColor = System.Drawing.SystemColors.Window;
            this.toTransferWarehouse.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.toTransferWarehouse.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.toTransferWarehouse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.toTransferWarehouse.Location = new System.Drawing.Point(112, 80);
            this.toTransferWarehouse.MaxLength = 32767;
            this.toTransferWarehouse.Name = "toTransferWarehouse";
            this.toTransferWarehouse.Size = new System.Drawing.Size(100, 21);
            this.toTransferWarehouse.TabIndex = 4;
            this.toTransferWarehouse.Tooltip = "";
            this.toTransferWarehouse.Value = null;
            this.toTransferWarehouse.WarehouseSelected += new Sage.MMS.Controls.WarehouseSelectedEventHandler(this.toTransferWarehouse_WarehouseSelected);
            // 
            // srcTransferWarehouse
            // 
            this.srcTransferWarehouse.AllowSinglePartialMatch = true;
            this.srcTransferWarehouse.BackColor = System.Drawing.SystemColors.Window;
            this.srcTransferWarehouse.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.srcTransferWarehouse.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.srcTransferWarehouse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.srcTransferWarehouse.Location = new System.Drawing.Point(112, 51);
            this.srcTransferWarehouse.MaxLength = 32767;
            this.srcTransferWarehouse.Name = "srcTransferWarehouse";
            this.srcTransferWarehouse.Size = new System.Drawing.Size(100, 21);
            this.srcTransferWarehouse.TabIndex = 3;
            this.srcTransferWarehouse.Tooltip = "";
            this.srcTransferWarehouse.Value = null;
            this.srcTransferWarehouse.WarehouseSelected += new Sage.MMS.Controls.WarehouseSelectedEventHandler(this.srcTransferWarehouse_WarehouseSelected);
            // 
            // edtTransferNumber
            // 
            this.edtTransferNumber.BackColor = System.Drawing.SystemColors.Window;
            this.edtTransferNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.edtTransferNumber.ForeColor = System.Drawing.SystemColors.WindowText;
            this.edtTransferNumber.Location = new System.Drawing.Point(112, 22);
            this.edtTransferNumber.Name = "edtTransferNumber";
            this.edtTransferNumber.ReadOnly = true;
            this.edtTransferNumber.Size = new System.Drawing.Size(100, 21);
            this.edtTransferNumber.TabIndex = 2;
            // 
            // lblTransferNumber
            // 
            this.lblTransferNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblTransferNumber.IgnoreTextFormatting = false;
            this.lblTransferNumber.Location = new System.Drawing.Point(31, 26);
            this.lblTransferNumber.Name = "lblTransferNumber";
            this.lblTransferNumber.Size = new System.Drawing.Size(75, 13);
            this.lblTransferNumber.TabIndex = 1;
            this.lblTransferNumber.Text = "Transfer No: ";
            this.lblTransferNumber.ToolTip = "";
            // 
            // grdPanel
            // 
            this.grdPanel.Controls.Add(this.grdGroupBox);
            this.grdPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdPanel.Location = new System.Drawing.Point(10, 117);
            this.grdPanel.Name = "grdPanel";
            this.grdPanel.Size = new System.Drawing.Size(729, 245);
            this.grdPanel.TabIndex = 1;
            // 
            // grdGroupBox
            // 
            this.grdGroupBox.Controls.Add(this.grdTransferItems);
            this.grdGroupBox.Controls.Add(this.grdButtonPanel);
            this.grdGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grdGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.grdGroupBox.IgnoreTextFormatting = false;
            this.grdGroupBox.Location = new System.Drawing.Point(0, 0);
            this.grdGroupBox.Name = "grdGroupBox";
            this.grdGroupBox.Size = new System.Drawing.Size(729, 245);
            this.grdGroupBox.TabIndex = 0;
            this.grdGroupBox.TabStop = false;
            // 
            // grdTransferItems
            // 
            this.grdTransferItems.AllowSort = true;
            this.grdTransferItems.AllowTabNavigation = true;
            this.grdTransferItems.BackColor = System.Drawing.SystemColors.Window;
            this.grdTransferItems.CardWidth = 300;
            this.grdTransferItems.CheckedDisplayMember = null;
            this.grdTransferItems.ChildMember = null;
            this.grdTransferItems.CustomContextMenu = null;
            this.grdTransferItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdTransferItems.FaintHighlightColor = System.Drawing.Color.LightGray;
            this.grdTransferItems.GroupMember = null;
            this.grdTransferItems.IsEmptyOnAnySubItem = false;
            this.grdTransferItems.ListPresenter = null;
            this.grdTransferItems.Location = new System.Drawing.Point(3, 17);
            this.grdTransferItems.Name = "grdTransferItems";
            this.grdTransferItems.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.grdTransferItems.SelectedForeColor = System.Drawing.Color.Black;
            this.grdTransferItems.ShowContextMenuAdvancedOptions = false;
            this.grdTransferItems.ShowExtendedScrollBar = false;
            this.grdTransferItems.Size = new System.Drawing.Size(723, 194);
            this.grdTransferItems.TabIndex = 4;
            this.grdTransferItems.Text = "grdItems";
            this.grdTransferItems.TotalText = "Totals";
            this.grdTransferItems.ItemActivate += new Sage.Common.Controls.ItemActivateEventHandler(this.grdTransferItems_ItemActivate);
            // 
            // grdButtonPanel
            // 
            this.grdButtonPanel.Controls.Add(this.btnRemoveLine);
            this.grdButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grdButtonPanel.Location = new System.Drawing.Point(3, 211);
            this.grdButtonPanel.Name = "grdButtonPanel";
            this.grdButtonPanel.Orientation = Sage.Common.Controls.ButtonPanelOrientation.Horizontal;
            this.grdButtonPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.grdButtonPanel.Size = new System.Drawing.Size(723, 31);
            this.grdButtonPanel.TabIndex = 3;
            // 
            // btnRemoveLine
            // 
            this.btnRemoveLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnRemoveLine.Location = new System.Drawing.Point(0, 5);
            this.btnRemoveLine.Name = "btnRemoveLine";
            this.btnRemoveLine.Size = new System.Drawing.Size(65, 26);
            this.btnRemoveLine.TabIndex = 0;
            this.btnRemoveLine.Text = "Remove";
            this.btnRemoveLine.UseVisualStyleBackColor = true;
            this.btnRemoveLine.Click += new System.EventHandler(this.btnRemoveLine_Click);
            // 
            // StockTransferForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(759, 518);
            this.Name = "StockTransferForm";
            this.Text = "Stock Transfer";
            this.Load += new System.EventHandler(this.StockTransferForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.headerPanel.ResumeLayout(false);
            this.headerGroupBox.ResumeLayout(false);
            this.headerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.srcTransferWarehouse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toTransferWarehouse)).EndInit();
            this.grdPanel.ResumeLayout(false);
            this.grdGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdTransferItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdButtonPanel)).EndInit();
            this.grdButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
