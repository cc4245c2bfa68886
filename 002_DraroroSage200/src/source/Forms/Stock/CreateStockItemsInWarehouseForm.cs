/*
 * Shows a dialog that applies minimum stock, maximum stock and reorder values to a chosen set of
 * stock items in one warehouse. The set comes from one of three sources: all items, one product
 * group, or product codes read from a CSV file. The work is done by
 * CreateWarehouseItemsCoordinator. Choosing a warehouse seeds the three value boxes with zero and
 * marks the dependent controls available. The input-method radio buttons enable only the inputs
 * that match the chosen source. Run validates the inputs, loads the items, asks for confirmation,
 * awaits the coordinator, then either lists the errors or shows the summary and resets the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sage.Accounting.Stock;
using Sage.Common.Controls;
using Sage.MMS.Controls;
using Sage.ObjectStore.Controls;
using Draroro.Sage200.Coordinators.Stock;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Microsoft.WindowsAPICodePack.Dialogs;
using Button = Sage.Common.Controls.Button;
using GroupBox = Sage.Common.Controls.GroupBox;
using Label = Sage.Common.Controls.Label;
using RadioButton = Sage.Common.Controls.RadioButton;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;

namespace Draroro.Sage200.Forms.Stock
{
    public class CreateStockItemsInWarehouseForm : BaseLicensedForm
    {
        private System.ComponentModel.IContainer components;
        private Button buttonRun;
        private Button buttonClose;
        private GroupBox groupBoxSelection;
        private Label labelWarehouse;
        private WarehousesLookup warehousesLookup;
        private Label labelWarehouseHelp;
        private RadioButton radioButtonAll;
        private RadioButton radioButtonProductGroup;
        private ProductGroupsLookup productGroupsLookup;
        private RadioButton radioButtonFile;
        private MaskedTextBox textBoxFile;
        private Button buttonBrowse;
        private Label labelFileHelp;
        private GroupBox groupBoxValues;
        private Label labelMinStock;
        private NumberTextBox numberTextBoxMinStock;
        private Label labelMaxStock;
        private NumberTextBox numberTextBoxMaxStock;
        private Label labelReorderLevel;
        private NumberTextBox numberTextBoxReorderLevel;

        public CreateStockItemsInWarehouseForm() : base(LicenseTypeEnum.SiteSpecific)
        {
            this.InitializeComponent();

            // Run and the three value boxes are registered with the availability extender, so the
            // IndicateAvailable call on warehouse selection and the IndicateUnavailable call in
            // Reset switch them together.
            this.availabilityExtender.SetDetermineAvailability(this.buttonRun, true);
            this.availabilityExtender.SetDetermineAvailability(this.numberTextBoxMinStock, true);
            this.availabilityExtender.SetDetermineAvailability(this.numberTextBoxMaxStock, true);
            this.availabilityExtender.SetDetermineAvailability(this.numberTextBoxReorderLevel, true);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Passing true turns off both buttons and both group boxes, so no input can change and no
        /// second run can start until false is passed.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            this.buttonRun.Enabled = !busy;
            this.buttonClose.Enabled = !busy;
            this.groupBoxSelection.Enabled = !busy;
            this.groupBoxValues.Enabled = !busy;
        }

        private async void buttonRun_Click(object sender, EventArgs e)
        {
            // The handler is async void, so a click during the awaited run would otherwise
            // re-enter it and start a second coordinator.
            if (this.OperationRunning)
                return;

            try
            {
                // Both a null lookup value and a warehouse whose inner record IsNull count as no
                // selection. The ApplicationException falls to the catch below and is shown
                // through Utils.Alert.
                if (this.warehousesLookup.Warehouse == null || this.warehousesLookup.Warehouse.Warehouse.IsNull)
                    throw new ApplicationException("You must specify a warehouse");

                Warehouse warehouse = this.warehousesLookup.Warehouse;
                // The values are read once at click time. The argument order is reorder, then
                // minimum, then maximum, which differs from the on-screen order.
                CreateWarehouseItemsCoordinator coordinator = new CreateWarehouseItemsCoordinator(warehouse.Warehouse, this.numberTextBoxReorderLevel.AsDecimal(), this.numberTextBoxMinStock.AsDecimal(), this.numberTextBoxMaxStock.AsDecimal());
                // Holds a description of the chosen source and its item count, and is used only in
                // the confirmation prompt.
                string inputMethod = "";
                if (this.radioButtonProductGroup.Checked)
                {
                    if (this.productGroupsLookup.ProductGroup == null || this.productGroupsLookup.ProductGroup.ProductGroup.IsNull)
                        throw new ApplicationException("You must select a product group");

                    coordinator.LoadProductGroup(this.productGroupsLookup.ProductGroup);
                    // For example, a group with code ABC that yields 12 items gives "12 Items
                    // selected for product in group ABC".
                    inputMethod = string.Format("{0} Items selected for product in group {1}", coordinator.Items.Count, this.productGroupsLookup.ProductGroup.Code);
                }
                else if (this.radioButtonFile.Checked)
                {
                    if (string.IsNullOrEmpty(this.textBoxFile.Text))
                        throw new ApplicationException("You must select an input file");
                    coordinator.LoadFile(this.textBoxFile.Text);
                    // Any load error ends the handler before confirmation, so nothing is applied
                    // from a partly valid file. The error list is shown modally first.
                    if (coordinator.Errors.Count > 0)
                    {
                        MessageBox.Show(string.Format("{0} Errors found in import file. Please refer to the following list.", coordinator.Errors.Count), "Stock Recalculation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        using (GenericErrorListForm listForm = new GenericErrorListForm(
                            "Calculation Error List", coordinator.Errors))
                        {
                            listForm.ShowDialog();
                        }
                        return;
                    }
                    else
                        inputMethod = string.Format("{0} Items loaded from input file", coordinator.Items.Count);
                }
                else
                {
                    // This branch is reached whenever neither of the other radio buttons is
                    // checked, which includes the initial state where All is checked.
                    coordinator.LoadAllItems();
                    inputMethod = string.Format("Run for all {0} Products in system", coordinator.Items.Count);
                }

                // MessageBoxDefaultButton.Button2 makes No the default, so pressing Enter cancels.
                // Answering No leaves all inputs as they were.
                if (MessageBox.Show("Are you sure you want to run this process?\r\n" + inputMethod + "\r\nIn Warehouse " + warehouse.Name + "", "Stock Recalculation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    await coordinator.RunAsync(this.Runner);

                    List<GenericError> errors = coordinator.Errors;
                    if (errors.Count > 0)
                    {
                        // Summary is prefixed with no separator, so any spacing between it and the
                        // trailing text must come from Summary itself.
                        MessageBox.Show(coordinator.Summary + "There were errors.  Please see the following list.", "Stock Recalculation", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        using (GenericErrorListForm listForm = new GenericErrorListForm(
                            "Calculation Error List", errors))
                        {
                            listForm.ShowDialog();
                        }
                    }
                    else
                    {
                        MessageBox.Show(coordinator.Summary + "Calculation completed.", "Stock Recalculation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // The form is reset only on full success. After errors the inputs stay in
                        // place so the run can be corrected and repeated.
                        this.Reset();
                    }
                    coordinator = null;

                }
            }
            catch (Exception exc)
            {
                // Every exception, validation failures included, is reported here and not
                // rethrown, because an async void handler has no caller to receive it.
                Utils.Alert(exc);
            }
        }

        /// <summary>
        /// Clears the values, the file path and the warehouse. The selected radio button and the
        /// product group lookup are left unchanged.
        /// </summary>
        private void Reset()
        {
            this.numberTextBoxMinStock.Clear();
            this.numberTextBoxMaxStock.Clear();
            this.numberTextBoxReorderLevel.Clear();
            this.textBoxFile.Clear();
            this.warehousesLookup.Warehouse = null;
            this.availabilityExtender.IndicateUnavailable();
        }

        private void warehousesLookup_WarehouseSelected(object sender, WarehouseLookupItemSelectedEventArgs e)
        {
            Warehouse warehouse = e.SelectedWarehouse;

            // A null selection leaves both the values and the availability state as they were.
            if (warehouse != null)
            {
                this.availabilityExtender.IndicateAvailable();

                // Each new selection overwrites any values entered earlier with zero.
                this.numberTextBoxMinStock.Text = "0";
                this.numberTextBoxMaxStock.Text = "0";
                this.numberTextBoxReorderLevel.Text = "0";
            }
        }

        /// <summary>
        /// Shared by all three radio buttons. It fires for both the button being unchecked and the
        /// one being checked, and it reads only Checked states, so the final enabling is consistent
        /// either way.
        /// </summary>
        private void radioButtonCreateMethod_CheckedChanged(object sender, EventArgs e)
        {
            this.productGroupsLookup.Enabled = this.radioButtonProductGroup.Checked;
            this.textBoxFile.Enabled = this.radioButtonFile.Checked;
            this.buttonBrowse.Enabled = this.radioButtonFile.Checked;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            CommonFileDialogFilter fileDialogFilter = new CommonFileDialogFilter() ;
            fileDialogFilter.Extensions.Add( "csv" );
            fileDialogFilter.DisplayName = "Import File (*.csv)";
            fileDialogFilter.ShowExtensions = true;

            // On platforms where the common dialog is unsupported, clicking does nothing, but a
            // path can still be typed into the enabled text box.
            if (CommonFileDialog.IsPlatformSupported)
            {
                var dialog = new CommonOpenFileDialog();
                dialog.EnsureReadOnly = true;
                dialog.IsFolderPicker = false;
                dialog.AllowNonFileSystemItems = false;
                dialog.Multiselect = false;

                dialog.Filters.Add(fileDialogFilter);

                dialog.Title = "Browse for a file";

                // Only a confirmed choice replaces the path, so cancelling keeps any path already
                // entered.
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    this.textBoxFile.Text = dialog.FileName;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the controls and wires their event handlers. The product group
        /// lookup, file box and browse button start disabled to match All being checked by default.
        /// </summary>
        private void InitializeComponent()
        {
            Sage.Accounting.Stock.ProductGroup productGroup = new Sage.Accounting.Stock.ProductGroup();
            this.buttonRun = new Button();
            this.buttonClose = new Button();
            this.groupBoxSelection = new GroupBox();
            this.labelWarehouse = new Label();
            this.warehousesLookup = new WarehousesLookup();
            this.labelWarehouseHelp = new Label();
            this.radioButtonAll = new RadioButton();
            this.radioButtonProductGroup = new RadioButton();
            this.productGroupsLookup = new ProductGroupsLookup();
            this.radioButtonFile = new RadioButton();
            this.textBoxFile = new MaskedTextBox();
            this.buttonBrowse = new Button();
            this.labelFileHelp = new Label();
            this.groupBoxValues = new GroupBox();
            this.labelMinStock = new Label();
            this.numberTextBoxMinStock = new NumberTextBox();
            this.labelMaxStock = new Label();
            this.numberTextBoxMaxStock = new NumberTextBox();
            this.labelReorderLevel = new Label();
            this.numberTextBoxReorderLevel = new NumberTextBox();
            this.buttonPanel.BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.groupBoxSelection.SuspendLayout();
            this.warehousesLookup.BeginInit();
            this.productGroupsLookup.BeginInit();
            this.groupBoxValues.SuspendLayout();
            this.SuspendLayout();
            this.buttonPanel.Controls.Add(this.buttonRun);
            this.buttonPanel.Controls.Add(this.buttonClose);
            this.buttonPanel.Location = new Point(0, 228);
            this.buttonPanel.Padding = new Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new Size(554, 50);
            this.mainPanel.Controls.Add(this.groupBoxValues);
            this.mainPanel.Controls.Add(this.groupBoxSelection);
            this.mainPanel.Padding = new Padding(10, 0, 10, 12);
            this.mainPanel.Size = new Size(554, 216);
            this.panelContent.Location = new Point(5, 77);
            this.panelContent.Size = new Size(554, 278);
            this.discoverabilityPanel.Size = new Size(554, 42);
            this.buttonRun.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonRun.Location = new Point(10, 12);
            this.buttonRun.Name = "buttonRun";
            this.buttonRun.Size = new Size(65, 26);
            this.buttonRun.TabIndex = 0;
            this.buttonRun.Text = "&Run";
            this.buttonRun.UseVisualStyleBackColor = true;
            this.buttonRun.Click += new EventHandler( this.buttonRun_Click );
            this.buttonClose.Dock = DockStyle.Right;
            this.buttonClose.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonClose.Location = new Point(479, 12);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(65, 26);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "&Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler( this.buttonClose_Click );
            this.groupBoxSelection.Controls.Add(this.labelWarehouse);
            this.groupBoxSelection.Controls.Add(this.warehousesLookup);
            this.groupBoxSelection.Controls.Add(this.labelWarehouseHelp);
            this.groupBoxSelection.Controls.Add(this.radioButtonAll);
            this.groupBoxSelection.Controls.Add(this.radioButtonProductGroup);
            this.groupBoxSelection.Controls.Add(this.productGroupsLookup);
            this.groupBoxSelection.Controls.Add(this.radioButtonFile);
            this.groupBoxSelection.Controls.Add(this.textBoxFile);
            this.groupBoxSelection.Controls.Add(this.buttonBrowse);
            this.groupBoxSelection.Controls.Add(this.labelFileHelp);
            this.groupBoxSelection.Dock = DockStyle.Top;
            this.groupBoxSelection.FlatStyle = FlatStyle.System;
            this.groupBoxSelection.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.groupBoxSelection.IgnoreTextFormatting = false;
            this.groupBoxSelection.Location = new Point(10, 0);
            this.groupBoxSelection.Name = "groupBoxSelection";
            this.groupBoxSelection.Size = new Size(534, 178);
            this.groupBoxSelection.TabIndex = 0;
            this.groupBoxSelection.TabStop = false;
            this.groupBoxSelection.Text = "Selection";


            this.labelWarehouse.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelWarehouse.IgnoreTextFormatting = false;
            this.labelWarehouse.Location = new Point(32, 26);
            this.labelWarehouse.Name = "labelWarehouse";
            this.labelWarehouse.Size = new Size(66, 14);
            this.labelWarehouse.TabIndex = 7;
            this.labelWarehouse.Text = "Warehouse";
            this.labelWarehouse.ToolTip = "";
            warehousesLookup.AllowSinglePartialMatch = true;
            warehousesLookup.BackColor = SystemColors.Window;
            warehousesLookup.BorderStyle = BorderStyle.Fixed3D;
            warehousesLookup.CharacterCasing = CharacterCasing.Normal;
            warehousesLookup.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            warehousesLookup.Location = new Point(120, 22);
            warehousesLookup.MaxLength = 32767;
            warehousesLookup.Name = "warehousesLookup";
            warehousesLookup.Size = new Size(200, 20);
            warehousesLookup.TabIndex = 0;
            warehousesLookup.Tooltip = "";
            warehousesLookup.Value = null;
            this.warehousesLookup.WarehouseSelected += new WarehouseSelectedEventHandler( this.warehousesLookup_WarehouseSelected );
            this.labelWarehouseHelp.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelWarehouseHelp.IgnoreTextFormatting = false;
            this.labelWarehouseHelp.Location = new Point(32, 53);
            this.labelWarehouseHelp.Name = "labelWarehouseHelp";
            this.labelWarehouseHelp.Size = new Size(65, 14);
            this.labelWarehouseHelp.TabIndex = 8;
            this.labelWarehouseHelp.Text = "Select Input Method";
            this.labelWarehouseHelp.ToolTip = "";
            this.radioButtonAll.AutoSize = true;
            this.radioButtonAll.Checked = true;
            this.radioButtonAll.FlatStyle = FlatStyle.System;
            this.radioButtonAll.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.radioButtonAll.Location = new Point(120, 51);
            this.radioButtonAll.Name = "radioButtonAll";
            this.radioButtonAll.Size = new Size(43, 19);
            this.radioButtonAll.TabIndex = 1;
            this.radioButtonAll.TabStop = true;
            this.radioButtonAll.Text = "All";
            this.radioButtonAll.UseVisualStyleBackColor = true;
            this.radioButtonAll.Value = null;
            this.radioButtonAll.CheckedChanged += new EventHandler( this.radioButtonCreateMethod_CheckedChanged );
            this.radioButtonProductGroup.AutoSize = true;
            this.radioButtonProductGroup.FlatStyle = FlatStyle.System;
            this.radioButtonProductGroup.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.radioButtonProductGroup.Location = new Point(120, 77);
            this.radioButtonProductGroup.Name = "radioButtonProductGroup";
            this.radioButtonProductGroup.Size = new Size(99, 19);
            this.radioButtonProductGroup.TabIndex = 2;
            this.radioButtonProductGroup.Text = "Product Group";
            this.radioButtonProductGroup.UseVisualStyleBackColor = true;
            this.radioButtonProductGroup.Value = null;
            this.radioButtonProductGroup.CheckedChanged += new EventHandler( this.radioButtonCreateMethod_CheckedChanged );
            productGroupsLookup.AllowSinglePartialMatch = true;
            productGroupsLookup.BackColor = SystemColors.Window;
            productGroupsLookup.BorderStyle = BorderStyle.Fixed3D;
            productGroupsLookup.CharacterCasing = CharacterCasing.Normal;
            productGroupsLookup.DisplayMember = "Code";
            productGroupsLookup.Enabled = false;
            productGroupsLookup.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            productGroupsLookup.Location = new Point(230, 76);
            productGroupsLookup.MaxLength = 20;
            productGroupsLookup.Name = "productGroupsLookup";
            productGroup.OpLockValue = "";
            productGroupsLookup.ProductGroup = productGroup;
            productGroupsLookup.Size = new Size(200, 20);
            productGroupsLookup.TabIndex = 3;
            productGroupsLookup.TabStop = false;
            productGroupsLookup.Tooltip = "";
            this.radioButtonFile.AutoSize = true;
            this.radioButtonFile.FlatStyle = FlatStyle.System;
            this.radioButtonFile.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.radioButtonFile.Location = new Point(120, 103);
            this.radioButtonFile.Name = "radioButtonFile";
            this.radioButtonFile.Size = new Size(77, 19);
            this.radioButtonFile.TabIndex = 4;
            this.radioButtonFile.Text = "From File";
            this.radioButtonFile.UseVisualStyleBackColor = true;
            this.radioButtonFile.Value = null;
            this.radioButtonFile.CheckedChanged += new EventHandler( this.radioButtonCreateMethod_CheckedChanged );
            this.textBoxFile.BackColor = SystemColors.Window;
            this.textBoxFile.Enabled = false;
            this.textBoxFile.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.textBoxFile.ForeColor = SystemColors.WindowText;
            this.textBoxFile.Location = new Point(230, 102);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new Size(266, 20);
            this.textBoxFile.TabIndex = 5;
            this.buttonBrowse.Enabled = false;
            this.buttonBrowse.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonBrowse.Location = new Point(502, 101);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(23, 23);
            this.buttonBrowse.TabIndex = 6;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler( this.buttonBrowse_Click );
            this.labelFileHelp.AutoSize = false;
            this.labelFileHelp.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelFileHelp.ForeColor = SystemColors.GrayText;
            this.labelFileHelp.IgnoreTextFormatting = true;
            this.labelFileHelp.Location = new Point(227, 128);
            this.labelFileHelp.Name = "labelFileHelp";
            this.labelFileHelp.Size = new Size(298, 42);
            this.labelFileHelp.TabIndex = 9;
            this.labelFileHelp.Text = "CSV format, one product code entry per row starting on row 1.  File should not have headers.";
            this.labelFileHelp.ToolTip = "";
            this.groupBoxValues.Controls.Add(this.labelMinStock);
            this.groupBoxValues.Controls.Add(this.numberTextBoxMinStock);
            this.groupBoxValues.Controls.Add(this.labelMaxStock);
            this.groupBoxValues.Controls.Add(this.numberTextBoxMaxStock);
            this.groupBoxValues.Controls.Add(this.labelReorderLevel);
            this.groupBoxValues.Controls.Add(this.numberTextBoxReorderLevel);
            this.groupBoxValues.Dock = DockStyle.Fill;
            this.groupBoxValues.FlatStyle = FlatStyle.System;
            this.groupBoxValues.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.groupBoxValues.IgnoreTextFormatting = false;
            this.groupBoxValues.Location = new Point(10, 178);
            this.groupBoxValues.Name = "groupBoxValues";
            this.groupBoxValues.Size = new Size(534, 26);
            this.groupBoxValues.TabIndex = 1;
            this.groupBoxValues.TabStop = false;
            this.groupBoxValues.Text = "Values";

            this.labelMinStock.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelMinStock.IgnoreTextFormatting = false;
            this.labelMinStock.Location = new Point(32, 26);
            this.labelMinStock.Name = "labelMinStock";
            this.labelMinStock.Size = new Size(49, 14);
            this.labelMinStock.TabIndex = 3;
            this.labelMinStock.Text = "Min Stock";
            this.labelMinStock.ToolTip = "";
            numberTextBoxMinStock.BackColor = SystemColors.Window;
            numberTextBoxMinStock.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            numberTextBoxMinStock.ForeColor = SystemColors.WindowText;
            numberTextBoxMinStock.Location = new Point(87, 22);
            numberTextBoxMinStock.Name = "numberTextBoxMinStock";
            numberTextBoxMinStock.Size = new Size(80, 20);
            numberTextBoxMinStock.TabIndex = 0;
            this.labelMaxStock.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelMaxStock.IgnoreTextFormatting = false;
            this.labelMaxStock.Location = new Point(196, 26);
            this.labelMaxStock.Name = "labelMaxStock";
            this.labelMaxStock.Size = new Size(50, 14);
            this.labelMaxStock.TabIndex = 4;
            this.labelMaxStock.Text = "Max Stock";
            this.labelMaxStock.ToolTip = "";
            numberTextBoxMaxStock.BackColor = SystemColors.Window;
            numberTextBoxMaxStock.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            numberTextBoxMaxStock.ForeColor = SystemColors.WindowText;
            numberTextBoxMaxStock.Location = new Point(252, 22);
            numberTextBoxMaxStock.Name = "numberTextBoxMaxStock";
            numberTextBoxMaxStock.Size = new Size(80, 20);
            numberTextBoxMaxStock.TabIndex = 1;
            this.labelReorderLevel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelReorderLevel.IgnoreTextFormatting = false;
            this.labelReorderLevel.Location = new Point(356, 26);
            this.labelReorderLevel.Name = "labelReorderLevel";
            this.labelReorderLevel.Size = new Size(54, 14);
            this.labelReorderLevel.TabIndex = 5;
            this.labelReorderLevel.Text = "Reorder Qty";
            this.labelReorderLevel.ToolTip = "";
            numberTextBoxReorderLevel.BackColor = SystemColors.Window;
            numberTextBoxReorderLevel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            numberTextBoxReorderLevel.ForeColor = SystemColors.WindowText;
            numberTextBoxReorderLevel.Location = new Point(416, 22);
            numberTextBoxReorderLevel.Name = "numberTextBoxReorderLevel";
            numberTextBoxReorderLevel.Size = new Size(80, 20);
            numberTextBoxReorderLevel.TabIndex = 2;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(564, 360);
            this.Name = "CreateStockItemsInWarehouseForm";
            this.Text = "Create/Amend Warehouse Item";
            this.buttonPanel.EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.groupBoxSelection.ResumeLayout(false);
            this.groupBoxSelection.PerformLayout();
            this.warehousesLookup.EndInit();
            this.productGroupsLookup.EndInit();
            this.groupBoxValues.ResumeLayout(false);
            this.groupBoxValues.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
