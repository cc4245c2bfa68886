/*
 * A settings dialog for stock transfers, built on a licensed base form with the batch stock
 * transfer license type. When the form loads, it fetches the settings record into _settings and
 * shows its fields. On OK, SaveSettings copies the control values back onto that same record and
 * persists it. Saving therefore depends on Load having filled _settings. The warehouse lookup is
 * editable only while the use-transfer-location box is ticked.
 */
using System;
using System.Windows.Forms;
using Sage.Accounting.Stock;
using Sage.Common.Controls;
using Sage.MMS.Controls;
using Sage.ObjectStore.Controls;
using Draroro.Sage200;
using Draroro.Sage200.Licensing;
using Button=Sage.Common.Controls.Button;
using CheckBox=Sage.ObjectStore.Controls.CheckBox;
using GroupBox=Sage.Common.Controls.GroupBox;
using Label=Sage.Common.Controls.Label;

namespace Draroro.Sage200.Forms.Stock
{
    public class StockTransferSettingsForm : BaseLicensedForm
    {
        /// <summary>
        /// Holds the record fetched in Load, so SaveSettings updates that object rather than
        /// fetching again.
        /// </summary>
        private QUAVONEXSetting _settings;
        private System.ComponentModel.IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox group1;
        private Label label1;
        private NumberTextBox nextTransferNumber;
        private WarehousesLookup transferLocation;
        private Label label2;
        private CheckBox useTransLocCheckBox;
        private CheckBox createBinsOnTheFlyCheckBox;

        public StockTransferSettingsForm() : base(LicenseTypeEnum.BatchStockTransfer)
        {
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SaveSettings()
        {
            // Every field is set on the record before Update, so all four values are persisted in
            // the one call.
            _settings.NextTransferNumber = nextTransferNumber.AsInt();
            _settings.TransferLocation = transferLocation.Warehouse;
            _settings.UseTransferLocation = useTransLocCheckBox.Checked;
            _settings.CreateTransferBinsOnTheFly = createBinsOnTheFlyCheckBox.Checked;
            _settings.Update();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Close runs only if SaveSettings did not throw, so a failed save leaves the
                // dialog open with the entered values.
                SaveSettings();
                Close();
            }
            catch (Exception x)
            {
                Utils.Alert(x);
            }
        }

        private void StockTransferSettingsForm_Load(object sender, EventArgs e)
        {
            try
            {
                _settings = QUAVONEXSettings.Fetch();
                nextTransferNumber.Text = _settings.NextTransferNumber.ToString();
                useTransLocCheckBox.Checked = _settings.UseTransferLocation;
                createBinsOnTheFlyCheckBox.Checked = _settings.CreateTransferBinsOnTheFly;
                transferLocation.Warehouse = _settings.TransferLocation;
                // Setting Checked raises CheckedChanged only when the value changes, so this line
                // also covers an unticked flag, which raises no event.
                transferLocation.Enabled = _settings.UseTransferLocation;
            }
            catch (Exception x)
            {
                Utils.Alert(x);
            }
        }

        /// <summary>
        /// This only toggles editing; SaveSettings writes the lookup's warehouse whether or not it
        /// is enabled.
        /// </summary>
        private void useTransLocCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            transferLocation.Enabled = useTransLocCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The OK, Cancel, checkbox and form Load handlers are wired here, so renaming a handler
        /// means updating this method.
        /// </summary>
        private void InitializeComponent()
        {
            buttonOK = new Button();
            buttonCancel = new Button();
            group1 = new GroupBox();
            createBinsOnTheFlyCheckBox = new CheckBox();
            transferLocation = new WarehousesLookup();
            label2 = new Label();
            useTransLocCheckBox = new CheckBox();
            label1 = new Label();
            nextTransferNumber = new NumberTextBox();
            ((System.ComponentModel.ISupportInitialize)buttonPanel).BeginInit();
            buttonPanel.SuspendLayout();
            mainPanel.SuspendLayout();
            panelContent.SuspendLayout();
            group1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)transferLocation).BeginInit();
            SuspendLayout();
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(buttonCancel);
            buttonPanel.Controls.Add(buttonOK);
            buttonPanel.Location = new System.Drawing.Point(0, 179);
            buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            buttonPanel.Size = new System.Drawing.Size(299, 50);
            // 
            // mainPanel
            // 
            mainPanel.Controls.Add(group1);
            mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            mainPanel.Size = new System.Drawing.Size(299, 167);
            // 
            // panelContent
            // 
            panelContent.Location = new System.Drawing.Point(5, 35);
            panelContent.Size = new System.Drawing.Size(299, 229);
            // 
            // buttonOK
            // 
            buttonOK.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            buttonOK.Location = new System.Drawing.Point(10, 12);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(65, 26);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.MiddleRight;
            buttonCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            buttonCancel.Location = new System.Drawing.Point(224, 12);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(65, 26);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // group1
            // 
            group1.Controls.Add(createBinsOnTheFlyCheckBox);
            group1.Controls.Add(transferLocation);
            group1.Controls.Add(label2);
            group1.Controls.Add(useTransLocCheckBox);
            group1.Controls.Add(label1);
            group1.Controls.Add(nextTransferNumber);
            group1.Dock = System.Windows.Forms.DockStyle.Fill;
            group1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            group1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            group1.IgnoreTextFormatting = false;
            group1.Location = new System.Drawing.Point(10, 0);
            group1.Name = "group1";
            group1.Size = new System.Drawing.Size(279, 155);
            group1.TabIndex = 0;
            group1.TabStop = false;
            // 
            // createBinsOnTheFlyCheckBox
            // 
            createBinsOnTheFlyCheckBox.AutoSize = true;
            createBinsOnTheFlyCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            createBinsOnTheFlyCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            createBinsOnTheFlyCheckBox.Location = new System.Drawing.Point(41, 58);
            createBinsOnTheFlyCheckBox.Name = "createBinsOnTheFlyCheckBox";
            createBinsOnTheFlyCheckBox.Size = new System.Drawing.Size(162, 18);
            createBinsOnTheFlyCheckBox.TabIndex = 4;
            createBinsOnTheFlyCheckBox.Text = "Create missing Bin Locations";
            createBinsOnTheFlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // transferLocation
            // 
            transferLocation.AllowSinglePartialMatch = true;
            transferLocation.BackColor = System.Drawing.SystemColors.Window;
            transferLocation.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            transferLocation.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            transferLocation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            transferLocation.Location = new System.Drawing.Point(138, 120);
            transferLocation.MaxLength = 32767;
            transferLocation.Name = "transferLocation";
            transferLocation.Size = new System.Drawing.Size(100, 21);
            transferLocation.TabIndex = 3;
            transferLocation.Tooltip = "";
            transferLocation.Value = null;
            // 
            // label2
            // 
            label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label2.IgnoreTextFormatting = false;
            label2.Location = new System.Drawing.Point(45, 124);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(87, 13);
            label2.TabIndex = 3;
            label2.Text = "Transfer Location:";
            label2.ToolTip = "";
            // 
            // useTransLocCheckBox
            // 
            useTransLocCheckBox.AutoSize = true;
            useTransLocCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            useTransLocCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            useTransLocCheckBox.Location = new System.Drawing.Point(41, 84);
            useTransLocCheckBox.Name = "useTransLocCheckBox";
            useTransLocCheckBox.Size = new System.Drawing.Size(129, 18);
            useTransLocCheckBox.TabIndex = 2;
            useTransLocCheckBox.Text = "Use Transfer Location";
            useTransLocCheckBox.UseVisualStyleBackColor = true;
            useTransLocCheckBox.CheckedChanged += useTransLocCheckBox_CheckedChanged;
            // 
            // label1
            // 
            label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label1.IgnoreTextFormatting = false;
            label1.Location = new System.Drawing.Point(38, 26);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(94, 13);
            label1.TabIndex = 1;
            label1.Text = "Next Transfer No:";
            label1.ToolTip = "";
            // 
            // nextTransferNumber
            // 
            nextTransferNumber.BackColor = System.Drawing.SystemColors.Window;
            nextTransferNumber.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            nextTransferNumber.ForeColor = System.Drawing.SystemColors.WindowText;
            nextTransferNumber.Location = new System.Drawing.Point(138, 22);
            nextTransferNumber.Name = "nextTransferNumber";
            nextTransferNumber.Size = new System.Drawing.Size(100, 21);
            nextTransferNumber.TabIndex = 0;
            // 
            // StockTransferSettingsForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(309, 269);
            Name = "StockTransferSettingsForm";
            Text = "Stock Transfer Settings";
            Load += StockTransferSettingsForm_Load;
            ((System.ComponentModel.ISupportInitialize)buttonPanel).EndInit();
            buttonPanel.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
            panelContent.ResumeLayout(false);
            group1.ResumeLayout(false);
            group1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)transferLocation).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
