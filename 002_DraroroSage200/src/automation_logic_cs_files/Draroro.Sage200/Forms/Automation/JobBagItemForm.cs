/*
 * A modal dialog for editing one job bag item. The constructor copies the item's assembly file and
 * class name into read-only boxes, and its parameters and enabled flag into editable controls. On
 * OK, the edited values are written back onto the same item object and Update is called. Any
 * exception is shown through Utils.Alert and DialogResult is left unset.
 */
using System;
using Draroro.Sage200.Licensing;
using Sage.Common.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200;

namespace Draroro.Sage200.Forms.Automation
{
    public class JobBagItemForm : BaseLicensedForm
    {
        private readonly QUAVONEXJobBagItem item;

        private IContainer components;

        private Sage.Common.Controls.Button okButton;

        private Sage.Common.Controls.Button cancelButton;

        private Sage.Common.Controls.GroupBox detailsGroupBox;

        private Sage.Common.Controls.Label assemblyLabel;

        private Sage.ObjectStore.Controls.MaskedTextBox assemblyTextBox;

        private Sage.Common.Controls.Label classLabel;

        private Sage.ObjectStore.Controls.MaskedTextBox classTextBox;

        private Sage.Common.Controls.Label parametersLabel;

        private Sage.ObjectStore.Controls.MaskedTextBox parametersTextBox;

        private Sage.Common.Controls.CheckBox enabledCheckBox;

        private Sage.Common.Controls.Label hintLabel;

        public JobBagItemForm(QUAVONEXJobBagItem Item) : base(LicenseTypeEnum.SiteSpecific)
        {
            InitializeComponent();
            // Kept so that OK changes this same instance, which the caller also holds.
            this.item = Item;
            this.assemblyTextBox.Text = this.item.AssemblyFile;
            this.assemblyTextBox.ReadOnly = true;
            this.classTextBox.Text = this.item.ClassName;
            this.classTextBox.ReadOnly = true;
            this.parametersTextBox.Text = this.item.Parameters;
            this.enabledCheckBox.Checked = this.item.Enabled;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string parameters = this.parametersTextBox.Text.Trim();
                // If CommandLine.Split throws, the catch runs before the item is touched, so
                // nothing is assigned or updated.
                string[] arguments = CommandLine.Split(parameters);
                this.item.Parameters = parameters;
                this.item.Enabled = this.enabledCheckBox.Checked;
                this.item.Update();
                // Set only after Update returns without throwing.
                base.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // components is never created in this class, so the null check is needed.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the new controls into panels inherited from the base form, with layout suspended
        /// until every property is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new Sage.Common.Controls.Button();
            this.cancelButton = new Sage.Common.Controls.Button();
            this.detailsGroupBox = new Sage.Common.Controls.GroupBox();
            this.assemblyLabel = new Sage.Common.Controls.Label();
            this.assemblyTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.classLabel = new Sage.Common.Controls.Label();
            this.classTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.parametersLabel = new Sage.Common.Controls.Label();
            this.parametersTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.enabledCheckBox = new Sage.Common.Controls.CheckBox();
            this.hintLabel = new Sage.Common.Controls.Label();
            ((ISupportInitialize)this.buttonPanel).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.detailsGroupBox.SuspendLayout();
            base.SuspendLayout();
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Location = new Point(0, 154);
            this.buttonPanel.Size = new Size(583, 48);
            this.mainPanel.Controls.Add(this.detailsGroupBox);
            this.mainPanel.Padding = new Padding(10, 0, 10, 0);
            this.mainPanel.Size = new Size(583, 142);
            this.panelContent.Location = new Point(5, 77);
            this.panelContent.Size = new Size(583, 202);
            this.discoverabilityPanel.Size = new Size(583, 42);
            this.okButton.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.okButton.Location = new Point(10, 11);
            this.okButton.Name = ma.egt(71846);
            this.okButton.Size = new Size(65, 26);
            this.okButton.TabIndex = 0;
            this.okButton.Text = ma.egt(71859);
            this.okButton.ToolTipText = ma.egt(71861);
            this.okButton.Type = ButtonType.Ok;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += OkButton_Click;
            this.cancelButton.Alignment = ButtonAlignmentInContainer.Right;
            this.cancelButton.ControlAlignment = ControlAlignmentInContainer.Right;
            this.cancelButton.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cancelButton.Location = new Point(508, 11);
            this.cancelButton.Name = ma.egt(71759);
            this.cancelButton.Size = new Size(65, 26);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = ma.egt(71771);
            this.cancelButton.ToolTipText = ma.egt(71772);
            this.cancelButton.Type = ButtonType.Cancel;
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += CancelButton_Click;
            this.detailsGroupBox.Controls.Add(this.assemblyLabel);
            this.detailsGroupBox.Controls.Add(this.assemblyTextBox);
            this.detailsGroupBox.Controls.Add(this.classLabel);
            this.detailsGroupBox.Controls.Add(this.classTextBox);
            this.detailsGroupBox.Controls.Add(this.parametersLabel);
            this.detailsGroupBox.Controls.Add(this.parametersTextBox);
            this.detailsGroupBox.Controls.Add(this.enabledCheckBox);
            this.detailsGroupBox.Controls.Add(this.hintLabel);
            this.detailsGroupBox.Dock = DockStyle.Fill;
            this.detailsGroupBox.FlatStyle = FlatStyle.System;
            this.detailsGroupBox.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.detailsGroupBox.IgnoreTextFormatting = false;
            this.detailsGroupBox.Location = new Point(10, 0);
            this.detailsGroupBox.Name = ma.egt(71795);
            this.detailsGroupBox.Size = new Size(563, 142);
            this.detailsGroupBox.TabIndex = 0;
            this.detailsGroupBox.TabStop = false;
            this.detailsGroupBox.Text = ma.egt(71802);
            this.assemblyLabel.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.assemblyLabel.IgnoreTextFormatting = false;
            this.assemblyLabel.Location = new Point(23, 31);
            this.assemblyLabel.Name = ma.egt(71806);
            this.assemblyLabel.Size = new Size(58, 14);
            this.assemblyLabel.TabIndex = 0;
            this.assemblyLabel.Text = ma.egt(71688);
            this.assemblyLabel.ToolTip = "";
            this.assemblyTextBox.BackColor = SystemColors.Window;
            this.assemblyTextBox.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.assemblyTextBox.ForeColor = SystemColors.WindowText;
            this.assemblyTextBox.Location = new Point(94, 28);
            this.assemblyTextBox.Name = ma.egt(71702);
            this.assemblyTextBox.ReadOnly = true;
            this.assemblyTextBox.Size = new Size(440, 20);
            this.assemblyTextBox.TabIndex = 1;
            this.assemblyTextBox.TabStop = false;
            this.classLabel.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.classLabel.IgnoreTextFormatting = false;
            this.classLabel.Location = new Point(23, 57);
            this.classLabel.Name = ma.egt(71720);
            this.classLabel.Size = new Size(51, 14);
            this.classLabel.TabIndex = 2;
            this.classLabel.Text = ma.egt(71738);
            this.classLabel.ToolTip = "";
            this.classTextBox.BackColor = SystemColors.Window;
            this.classTextBox.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.classTextBox.ForeColor = SystemColors.WindowText;
            this.classTextBox.Location = new Point(94, 54);
            this.classTextBox.Name = ma.egt(72640);
            this.classTextBox.ReadOnly = true;
            this.classTextBox.Size = new Size(440, 20);
            this.classTextBox.TabIndex = 3;
            this.classTextBox.TabStop = false;
            this.parametersLabel.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.parametersLabel.IgnoreTextFormatting = false;
            this.parametersLabel.Location = new Point(23, 83);
            this.parametersLabel.Name = ma.egt(72666);
            this.parametersLabel.Size = new Size(65, 14);
            this.parametersLabel.TabIndex = 4;
            this.parametersLabel.Text = ma.egt(72685);
            this.parametersLabel.ToolTip = "";
            this.parametersTextBox.BackColor = SystemColors.Window;
            this.parametersTextBox.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.parametersTextBox.ForeColor = SystemColors.WindowText;
            this.parametersTextBox.Location = new Point(94, 80);
            this.parametersTextBox.MaxLength = 1024;
            this.parametersTextBox.Name = ma.egt(72697);
            this.parametersTextBox.Size = new Size(440, 20);
            this.parametersTextBox.TabIndex = 5;
            this.enabledCheckBox.AutoSize = true;
            this.enabledCheckBox.FlatStyle = FlatStyle.System;
            this.enabledCheckBox.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.enabledCheckBox.Location = new Point(94, 106);
            this.enabledCheckBox.Name = ma.egt(72601);
            this.enabledCheckBox.Size = new Size(70, 19);
            this.enabledCheckBox.TabIndex = 6;
            this.enabledCheckBox.Text = ma.egt(72626);
            this.enabledCheckBox.UseVisualStyleBackColor = true;
            this.hintLabel.AutoSize = false;
            this.hintLabel.Font = new Font(ma.egt(71836), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.hintLabel.ForeColor = SystemColors.GrayText;
            this.hintLabel.IgnoreTextFormatting = true;
            this.hintLabel.Location = new Point(94, 130);
            this.hintLabel.Name = ma.egt(72638);
            this.hintLabel.Size = new Size(440, 34);
            this.hintLabel.TabIndex = 7;
            this.hintLabel.Text = ma.egt(72535);
            this.hintLabel.ToolTip = "";
            base.AutoScaleMode = AutoScaleMode.None;
            base.ClientSize = new Size(593, 284);
            base.Name = ma.egt(72423);
            base.Text = ma.egt(72432);
            ((ISupportInitialize)this.buttonPanel).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.detailsGroupBox.ResumeLayout(false);
            this.detailsGroupBox.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
