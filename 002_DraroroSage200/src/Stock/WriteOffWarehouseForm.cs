/*
 * Lets the user pick a warehouse, lists its stock holdings and writes off the whole free stock of
 * each checked row under one write-off category and reference. Choosing a warehouse runs
 * Form_Warehouse_Changed, which binds the grid to a filtered WarehouseItems query. OK_Click checks
 * the selection, category and reference and asks for confirmation. It then writes off items one by
 * one through the form's Runner with progress, collecting failures per item. Afterwards it shows a
 * summary, lists any errors in a separate dialog and clears the form for the next batch.
 */
using Sage.Accounting;
using Sage.Accounting.Stock;
using Sage.Common.Controls;
using Sage.Common.Data;
using Sage.MMS.Controls;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Button = Sage.Common.Controls.Button;
using GroupBox = Sage.Common.Controls.GroupBox;
using Panel = Sage.Common.Controls.Panel;
using Label = Sage.Common.Controls.Label;
using Grid = Sage.ObjectStore.Controls.Grid;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;

namespace Draroro.Sage200.Forms.Stock
{
    public class WriteOffWarehouseForm : BaseLicensedForm
    {
        /// <summary>
        /// Columns are added after InitializeComponent because the grid only exists from that
        /// point; each binds by property path on the WarehouseItem rows.
        /// </summary>
        public WriteOffWarehouseForm() : base(LicenseTypeEnum.SiteSpecific)
        {
            InitializeComponent();

            grid.AddTextColumn("Primary Flat Number", "Holder_AddressID_Primary_FlatNumber");
            grid.AddTextColumn("Primary Building Name", "Holder_AddressID_Primary_BuildingName", true);
            grid.AddNumericColumn("Stock Level", "StockLevel");
            grid.AddNumericColumn("Free Stock Available", "Holder_FreeStockAvailable");
        }

        private void Form_Warehouse_Changed(object sender, EventArgs e)
        {
            try
            {
                // Guards against both an empty lookup and a persistent warehouse whose underlying
                // Warehouse is null, so the grid is left as it was in either case.
                if (warehouseLookup.Warehouse != null && !((PersistentWarehouse)warehouseLookup.Warehouse).Warehouse.IsNull)
                {
                    // The old binding is dropped first, so if building the query throws, the grid
                    // stays empty and the error is shown by the alert.
                    grid.DataSource = null;

                    var warehouseItems = new WarehouseItems();
                    warehouseItems.Query.Filters.Add(new Sage.ObjectStore.Filter("Holding_WarehouseID", warehouseLookup.Warehouse));
                    // Nested AND group: a row appears only when both values are non-zero. For
                    // example, stock 5 with free 0 is hidden, but free -2 passes here and is
                    // rejected later by the > 0 check in OK_Click.
                    Filters filters = new Filters();
                    filters.LogicalOperator = LogicalOperator.And;
                    filters.Add(new Sage.ObjectStore.Filter("StockLevel", FilterOperator.NotEqual, 0));
                    filters.Add(new Sage.ObjectStore.Filter("Holder_FreeStockAvailable", FilterOperator.NotEqual, 0));
                    warehouseItems.Query.Filters.Add(filters);
                    grid.DataSource = warehouseItems;

                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Runs after every confirmed write-off run and returns focus to the warehouse lookup.
        /// Form_Warehouse_Changed ignores the null warehouse this sets.
        /// </summary>
        private void ClearForm()
        {
            grid.DataSource = null;
            warehouseLookup.Warehouse = null;
            writeOffCategoryLookup.WriteOffCategory = null;
            txtReference.Clear();
            warehouseLookup.Focus();
        }

        /// <summary>
        /// Enables or disables every button and input panel together, so nothing can be changed
        /// mid-run.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            this.btnOK.Enabled = (!busy);
            this.btnCancel.Enabled = (!busy);
            this.panelFilters.Enabled = (!busy);
            this.panelActions.Enabled = (!busy);
            this.grpPrimaryFilters.Enabled = (!busy);
        }

        private async void OK_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation failures throw DataException and reach the same Utils.Alert path as
                // real errors.
                if (grid.CheckedItems.Count == 0)
                {
                    throw new DataException("Please select one or more Stock Items");
                }

                if (writeOffCategoryLookup.WriteOffCategory == null || ((PersistentWriteOffCategory)writeOffCategoryLookup.WriteOffCategory).WriteOffCategory.IsNull)
                {
                    throw new DataException("Please select a Write-Off Category");
                }

                if (String.IsNullOrEmpty(txtReference.Text))
                {
                    throw new DataException("Please enter a reference");
                }

                // Button2 makes No the default, so pressing Enter does not start the write-off.
                DialogResult result = MessageBox.Show("Are you sure you want to create Stock Write-Off entries for the selected items?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.Yes)
                {
                    var errors = new List<GenericError>();
                    int success = 0;

                    // The checked rows, reference and category are captured at confirmation, so
                    // the loop does not read the grid or controls while it runs.
                    var checkedItems = new List<ListItem>();
                    foreach (ListItem listItem in grid.CheckedItems)
                    {
                        checkedItems.Add(listItem);
                    }

                    string reference = txtReference.Text;
                    var writeOffCategory = writeOffCategoryLookup.WriteOffCategory;

                    await this.Runner.RunAsync("Writing off items", (progress, ct) =>
                    {
                        int position = 0;
                        using (var progressScope = new ProgressScope(progress))
                        {
                            progressScope.Show(checkedItems.Count, "Writing off items...");

                            foreach (var listItem in checkedItems)
                            {
                                // Cancellation is checked once per item, before that item is
                                // touched, so a write-off already started is finished.
                                ct.ThrowIfCancelled(errors, position, checkedItems.Count);

                                progressScope.Increment();
                                progressScope.Pump();

                                position++;

                                var warehouseItem = listItem.DataSource as WarehouseItem;
                                try
                                {
                                    // The write-off quantity is the full free stock. For example,
                                    // free 12 writes off 12, while free 0 or -3 becomes an error
                                    // entry with the "Zero" message.
                                    if (warehouseItem.Holding.FreeStockAvailable > 0)
                                    {
                                        Helpers.Stock.StockWriteOff(
                                            warehouseItem,
                                            warehouseItem.Holding.FreeStockAvailable,
                                            reference,
                                            "",
                                            writeOffCategory);
                                        success++;
                                    }
                                    else
                                    {
                                        throw new ApplicationException("Free Stock Available is Zero");
                                    }
                                }
                                catch (ApplicationException ex)
                                {

                                    // Only ApplicationException is recorded per item, keyed by
                                    // item code. Any other exception leaves the loop and goes to
                                    // the outer catch. That skips the remaining items, the summary
                                    // and ClearForm, while items already written stay written.
                                    errors.Add(new GenericError(warehouseItem.Item.Code, ex.Message));
                                }

                            }
                        }
                        // The work inside the lambda is synchronous, so an already-completed task
                        // is returned.
                        return Task.CompletedTask;
                    });

                    // success counts only the items whose StockWriteOff call returned without
                    // throwing.
                    if (errors.Count > 0)
                    {
                        MessageBox.Show($"Successfully wrote-off {success} Stock Item(s) for the selected Warehouse and with the specified reference!" + Environment.NewLine + "Errors were encountered on listed Sales Orders", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        using (var formErrors = new GenericErrorListForm(errors))
                        {
                            formErrors.ShowDialog();
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Successfully wrote-off {success} Stock Item(s) for the selected Warehouse and with the specified reference!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    ClearForm();
                }


            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Acts on every grid row, not only the visible or selected ones.
        /// </summary>
        private void CheckAll_Click(object sender, EventArgs e)
        {
            foreach (ListItem listItem in grid.Items)
            {
                listItem.Checked = true;
            }
        }

        private void InvertSelection_Click(object sender, EventArgs e)
        {
            foreach (ListItem listItem in grid.Items)
            {
                // Flips each row, so checked rows become unchecked and the rest become checked.
                listItem.Checked = !listItem.Checked;
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the form when it is shown modally.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires WarehouseChanged and the three button Click handlers. The
        /// category lookup starts with a new WriteOffCategory instance and is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            Sage.Accounting.Stock.WriteOffCategory writeOffCategory1 = new Sage.Accounting.Stock.WriteOffCategory();
            this.grpPrimaryFilters = new Sage.Common.Controls.GroupBox();
            this.grid = new Sage.ObjectStore.Controls.Grid();
            this.panelFilters = new Sage.Common.Controls.Panel();
            this.warehouseLookup = new Sage.MMS.Controls.WarehousesLookup();
            this.label2 = new Sage.Common.Controls.Label();
            this.panelActions = new Sage.Common.Controls.ControlPanel();
            this.btnCheckAll = new Sage.Common.Controls.Button();
            this.btnInvertSelection = new Sage.Common.Controls.Button();
            this.btnOK = new Sage.Common.Controls.Button();
            this.btnCancel = new Sage.Common.Controls.Button();
            this.writeOffCategoryLookup = new Sage.MMS.Controls.WriteOffCategoriesLookup();
            this.lblWriteOffCategory = new Sage.Common.Controls.Label();
            this.lblReference = new Sage.Common.Controls.Label();
            this.txtReference = new Sage.ObjectStore.Controls.MaskedTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.grpPrimaryFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.panelFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warehouseLookup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActions)).BeginInit();
            this.panelActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.writeOffCategoryLookup)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.btnCancel);
            this.buttonPanel.Controls.Add(this.btnOK);
            this.buttonPanel.Location = new System.Drawing.Point(0, 353);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(803, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.grpPrimaryFilters);
            this.mainPanel.Size = new System.Drawing.Size(803, 341);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(803, 403);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(803, 42);
            // 
            // grpPrimaryFilters
            // 
            this.grpPrimaryFilters.Controls.Add(this.grid);
            this.grpPrimaryFilters.Controls.Add(this.panelFilters);
            this.grpPrimaryFilters.Controls.Add(this.panelActions);
            this.grpPrimaryFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpPrimaryFilters.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpPrimaryFilters.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpPrimaryFilters.IgnoreTextFormatting = false;
            this.grpPrimaryFilters.Location = new System.Drawing.Point(10, 0);
            this.grpPrimaryFilters.Name = "grpPrimaryFilters";
            this.grpPrimaryFilters.Size = new System.Drawing.Size(783, 330);
            this.grpPrimaryFilters.TabIndex = 0;
            this.grpPrimaryFilters.TabStop = false;
            // 
            // grid
            // 
            this.grid.AllowSort = true;
            this.grid.AllowTabNavigation = true;
            this.grid.BackColor = System.Drawing.SystemColors.Window;
            this.grid.CardWidth = 300;
            this.grid.CheckedDisplayMember = null;
            this.grid.ChildMember = null;
            this.grid.CustomContextMenu = null;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
            this.grid.FixedSize = true;
            this.grid.GroupMember = null;
            this.grid.IsEmptyOnAnySubItem = false;
            this.grid.ListPresenter = null;
            this.grid.Location = new System.Drawing.Point(3, 78);
            this.grid.Name = "grid";
            this.grid.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.grid.SelectedForeColor = System.Drawing.Color.Black;
            this.grid.ShowCheckBoxes = true;
            this.grid.ShowContextMenuAdvancedOptions = false;
            this.grid.ShowExtendedScrollBar = false;
            this.grid.Size = new System.Drawing.Size(777, 218);
            this.grid.TabIndex = 3;
            this.grid.Text = "grid";
            this.grid.TotalText = "Total";
            // 
            // panelFilters
            // 
            this.panelFilters.Controls.Add(this.txtReference);
            this.panelFilters.Controls.Add(this.lblReference);
            this.panelFilters.Controls.Add(this.lblWriteOffCategory);
            this.panelFilters.Controls.Add(this.writeOffCategoryLookup);
            this.panelFilters.Controls.Add(this.warehouseLookup);
            this.panelFilters.Controls.Add(this.label2);
            this.panelFilters.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilters.Location = new System.Drawing.Point(3, 16);
            this.panelFilters.Name = "panelFilters";
            this.panelFilters.Size = new System.Drawing.Size(777, 62);
            this.panelFilters.TabIndex = 2;
            // 
            // warehouseLookup
            // 
            this.warehouseLookup.AllowSinglePartialMatch = true;
            this.warehouseLookup.BackColor = System.Drawing.SystemColors.Window;
            this.warehouseLookup.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.warehouseLookup.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.warehouseLookup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warehouseLookup.Location = new System.Drawing.Point(94, 17);
            this.warehouseLookup.MaxLength = 32767;
            this.warehouseLookup.Name = "warehouseLookup";
            this.warehouseLookup.Size = new System.Drawing.Size(125, 20);
            this.warehouseLookup.TabIndex = 0;
            this.warehouseLookup.Tooltip = "";
            this.warehouseLookup.Value = null;
            this.warehouseLookup.WarehouseChanged += new System.EventHandler(this.Form_Warehouse_Changed);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.IgnoreTextFormatting = false;
            this.label2.Location = new System.Drawing.Point(22, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 14);
            this.label2.TabIndex = 0;
            this.label2.Text = "Warehouse";
            this.label2.ToolTip = "";
            // 
            // panelActions
            // 
            this.panelActions.Controls.Add(this.btnCheckAll);
            this.panelActions.Controls.Add(this.btnInvertSelection);
            this.panelActions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelActions.Location = new System.Drawing.Point(3, 296);
            this.panelActions.Name = "panelActions";
            this.panelActions.Orientation = Sage.Common.Controls.ControlPanelOrientation.Horizontal;
            this.panelActions.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panelActions.Size = new System.Drawing.Size(777, 31);
            this.panelActions.TabIndex = 0;
            // 
            // btnCheckAll
            // 
            this.btnCheckAll.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckAll.Location = new System.Drawing.Point(0, 5);
            this.btnCheckAll.Name = "btnCheckAll";
            this.btnCheckAll.Size = new System.Drawing.Size(65, 26);
            this.btnCheckAll.TabIndex = 0;
            this.btnCheckAll.Text = "Check All";
            this.btnCheckAll.UseVisualStyleBackColor = true;
            this.btnCheckAll.Click += new System.EventHandler(this.CheckAll_Click);
            // 
            // btnInvertSelection
            // 
            this.btnInvertSelection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInvertSelection.Location = new System.Drawing.Point(75, 5);
            this.btnInvertSelection.Name = "btnInvertSelection";
            this.btnInvertSelection.Size = new System.Drawing.Size(65, 26);
            this.btnInvertSelection.TabIndex = 1;
            this.btnInvertSelection.Text = "Invert";
            this.btnInvertSelection.UseVisualStyleBackColor = true;
            this.btnInvertSelection.Click += new System.EventHandler(this.InvertSelection_Click);
            // 
            // btnOK
            // 
            this.btnOK.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOK.Location = new System.Drawing.Point(10, 12);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(65, 26);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.Type = Sage.Common.Controls.ButtonType.Ok;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.btnCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(728, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(65, 26);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Type = Sage.Common.Controls.ButtonType.Close;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // writeOffCategoryLookup
            // 
            this.writeOffCategoryLookup.AllowSinglePartialMatch = true;
            this.writeOffCategoryLookup.BackColor = System.Drawing.SystemColors.Window;
            this.writeOffCategoryLookup.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.writeOffCategoryLookup.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.writeOffCategoryLookup.DisplayMember = "Name";
            this.writeOffCategoryLookup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.writeOffCategoryLookup.Location = new System.Drawing.Point(331, 17);
            this.writeOffCategoryLookup.MaxLength = 64;
            this.writeOffCategoryLookup.Name = "writeOffCategoryLookup";
            this.writeOffCategoryLookup.ReadOnly = true;
            this.writeOffCategoryLookup.ShowHeader = false;
            this.writeOffCategoryLookup.Size = new System.Drawing.Size(192, 20);
            this.writeOffCategoryLookup.TabIndex = 1;
            this.writeOffCategoryLookup.Tooltip = "";
            this.writeOffCategoryLookup.Value = null;
            this.writeOffCategoryLookup.WriteOffCategory = writeOffCategory1;
            // 
            // lblWriteOffCategory
            // 
            this.lblWriteOffCategory.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWriteOffCategory.IgnoreTextFormatting = false;
            this.lblWriteOffCategory.Location = new System.Drawing.Point(271, 20);
            this.lblWriteOffCategory.Name = "lblWriteOffCategory";
            this.lblWriteOffCategory.Size = new System.Drawing.Size(54, 14);
            this.lblWriteOffCategory.TabIndex = 4;
            this.lblWriteOffCategory.Text = "Category";
            this.lblWriteOffCategory.ToolTip = "";
            // 
            // lblReference
            // 
            this.lblReference.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReference.IgnoreTextFormatting = false;
            this.lblReference.Location = new System.Drawing.Point(575, 20);
            this.lblReference.Name = "lblReference";
            this.lblReference.Size = new System.Drawing.Size(61, 14);
            this.lblReference.TabIndex = 5;
            this.lblReference.Text = "Reference";
            this.lblReference.ToolTip = "";
            // 
            // txtReference
            // 
            this.txtReference.BackColor = System.Drawing.SystemColors.Window;
            this.txtReference.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtReference.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtReference.Location = new System.Drawing.Point(642, 17);
            this.txtReference.Name = "txtReference";
            this.txtReference.Size = new System.Drawing.Size(100, 20);
            this.txtReference.TabIndex = 2;
            // 
            // WriteOffWarehouseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(813, 485);
            this.Name = "WriteOffWarehouseForm";
            this.Text = "Write Off Warehouse Stock";
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.grpPrimaryFilters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.panelFilters.ResumeLayout(false);
            this.panelFilters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warehouseLookup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActions)).EndInit();
            this.panelActions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.writeOffCategoryLookup)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Never assigned in InitializeComponent, so the null check in Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button btnCancel;
        private Button btnOK;
        private GroupBox grpPrimaryFilters;
        private Panel panelFilters;
        private WarehousesLookup warehouseLookup;
        private Label label2;
        private ControlPanel panelActions;
        private Button btnInvertSelection;
        private Button btnCheckAll;
        private Grid grid;
        private MaskedTextBox txtReference;
        private Label lblWriteOffCategory;
        private Label lblReference;
        private WriteOffCategoriesLookup writeOffCategoryLookup;
    }
}
