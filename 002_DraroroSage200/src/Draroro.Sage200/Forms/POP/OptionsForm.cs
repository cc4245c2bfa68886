/*
 * Edits one setting, the POP landed-costs flag, through a checkbox bound to a settings object
 * fetched at construction. OK saves that object with Update and sets DialogResult.OK, while Cancel
 * sets DialogResult.Cancel without saving.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Sage.Common.Controls;
using Sage.ObjectStore.Controls;

using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms.POP
{
	public class OptionsForm : BaseLicensedForm
	{
		private QUAVONEXSetting Options = null;

		private System.ComponentModel.IContainer components = null;
		private Sage.Common.Controls.Button btnCancel;
		private Sage.Common.Controls.Button btnOK;
		private Sage.Common.Controls.GroupBox OptionsGroupBox;
		private Sage.ObjectStore.Controls.CheckBox OptionCheckBox;

		public OptionsForm() : base(LicenseTypeEnum.SiteSpecific)
		{
			InitializeComponent();
			Options = QUAVONEXSettings.Fetch();

			// This must run after Fetch because the binding needs the fetched object. The binding
			// pushes the checkbox state into POPEnableLandedCosts, so the OK handler saves by
			// calling Update without reading the control.
			this.OptionCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.Options, "POPEnableLandedCosts"));
		}

		private void OKToolStripButton_Click(object sender, EventArgs e)
		{
			try
			{
				// If Update throws, Utils.Alert shows the error and DialogResult is not set, so
				// this handler does not dismiss the form.
				Options.Update();
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		private void CancelToolStripButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnOK = new Sage.Common.Controls.Button();
			this.btnCancel = new Sage.Common.Controls.Button();
			this.OptionsGroupBox = new Sage.Common.Controls.GroupBox();
			this.OptionCheckBox = new Sage.ObjectStore.Controls.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
			this.buttonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.panelContent.SuspendLayout();
			this.OptionsGroupBox.SuspendLayout();
			this.SuspendLayout();
			//
			// buttonPanel
			//
			this.buttonPanel.Controls.Add(this.btnCancel);
			this.buttonPanel.Controls.Add(this.btnOK);
			this.buttonPanel.Location = new System.Drawing.Point(0, 231);
			this.buttonPanel.Size = new System.Drawing.Size(362, 48);
			//
			// mainPanel
			//
			this.mainPanel.Controls.Add(this.OptionsGroupBox);
			this.mainPanel.Size = new System.Drawing.Size(362, 219);
			//
			// panelContent
			//
			this.panelContent.Location = new System.Drawing.Point(5, 77);
			this.panelContent.Size = new System.Drawing.Size(362, 279);
			//
			// discoverabilityPanel
			//
			this.discoverabilityPanel.Size = new System.Drawing.Size(362, 42);
			//
			// btnOK
			//
			this.btnOK.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(10, 11);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(65, 26);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "";
			this.btnOK.ToolTipText = "";
			this.btnOK.Type = Sage.Common.Controls.ButtonType.OK;
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.OKToolStripButton_Click);
			//
			// btnCancel
			//
			this.btnCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
			this.btnCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
			this.btnCancel.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(287, 11);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(65, 26);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "";
			this.btnCancel.ToolTipText = null;
			this.btnCancel.Type = Sage.Common.Controls.ButtonType.Cancel;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.CancelToolStripButton_Click);
			//
			// OptionsGroupBox
			//
			this.OptionsGroupBox.Controls.Add(this.OptionCheckBox);
			this.OptionsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.OptionsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OptionsGroupBox.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OptionsGroupBox.IgnoreTextFormatting = false;
			this.OptionsGroupBox.Location = new System.Drawing.Point(10, 0);
			this.OptionsGroupBox.Name = "OptionsGroupBox";
			this.OptionsGroupBox.Size = new System.Drawing.Size(342, 208);
			this.OptionsGroupBox.TabIndex = 0;
			this.OptionsGroupBox.TabStop = false;
			this.OptionsGroupBox.Text = "";
			//
			// OptionCheckBox
			//
			this.OptionCheckBox.AutoSize = true;
			this.OptionCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OptionCheckBox.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OptionCheckBox.Location = new System.Drawing.Point(31, 30);
			this.OptionCheckBox.Name = "OptionCheckBox";
			this.OptionCheckBox.Size = new System.Drawing.Size(262, 19);
			this.OptionCheckBox.TabIndex = 0;
			this.OptionCheckBox.Text = "";
			this.OptionCheckBox.UseVisualStyleBackColor = true;
			//
			// OptionsForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(372, 361);
			this.Name = "OptionsForm";
			this.Text = "";
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
			this.buttonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.panelContent.ResumeLayout(false);
			this.OptionsGroupBox.ResumeLayout(false);
			this.OptionsGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}

	}
}
