/*
 * Dialog that lets a user turn the analysis code hierarchy setting on or off. The constructor
 * fetches the stored setting and copies its flag into the checkbox. OK writes the checkbox back
 * and saves, then closes the dialog; Cancel closes it without saving.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Sage.Common.Controls;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms.SystemManager
{
    public class AnalysisCodeOptionsForm : BaseLicensedForm
    {
        /// <summary>
        /// Fetched once in the constructor and reused by the OK handler, so OK saves the same
        /// object that was loaded.
        /// </summary>
        private QUAVONEXSetting tltdsetting;
        private IContainer components;
        private Sage.Common.Controls.Button buttonOK;
        private Sage.Common.Controls.Button buttonCancel;
        private Sage.Common.Controls.GroupBox groupBox1;
        private Sage.Common.Controls.CheckBox checkBoxEnableHierarchy;
        private Sage.Common.Controls.Label labelDescription;

        public AnalysisCodeOptionsForm()
        {
            InitializeComponent();

            // Load setting from db
            tltdsetting = QUAVONEXSettings.Fetch();

            checkBoxEnableHierarchy.Checked = tltdsetting.EnableAnalysisCodeHierarchy;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                tltdsetting.EnableAnalysisCodeHierarchy = checkBoxEnableHierarchy.Checked;
                tltdsetting.Update();

                // Set only after Update succeeds. If Update throws, the error is shown and the
                // dialog stays open.
                DialogResult = DialogResult.OK;
            }
            catch (Exception err)
            {
                Utils.Alert(err);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonOK = new Sage.Common.Controls.Button();
            this.buttonCancel = new Sage.Common.Controls.Button();
            this.groupBox1 = new Sage.Common.Controls.GroupBox();
            this.checkBoxEnableHierarchy = new Sage.Common.Controls.CheckBox();
            this.labelDescription = new Sage.Common.Controls.Label();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonOK);
            this.buttonPanel.Controls.Add(this.buttonCancel);
            this.buttonPanel.Location = new System.Drawing.Point(0, 151);
            this.buttonPanel.Size = new System.Drawing.Size(554, 48);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.groupBox1);
            this.mainPanel.Size = new System.Drawing.Size(554, 139);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(554, 199);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(554, 42);
            // 
            // buttonOK
            // 
            this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(10, 11);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(65, 26);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.ToolTipText = "Click to select the selected item";
            this.buttonOK.Type = Sage.Common.Controls.ButtonType.OKButton;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Far;
            this.buttonCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Far;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(479, 11);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(65, 26);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.ToolTipText = "Click to cancel";
            this.buttonCancel.Type = Sage.Common.Controls.ButtonType.CancelButton;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxEnableHierarchy);
            this.groupBox1.Controls.Add(this.labelDescription);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.IgnoreTextFormatting = false;
            this.groupBox1.Location = new System.Drawing.Point(10, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(534, 128);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Analysis Codes";
            // 
            // checkBoxEnableHierarchy
            // 
            this.checkBoxEnableHierarchy.AutoSize = true;
            this.checkBoxEnableHierarchy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxEnableHierarchy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxEnableHierarchy.Location = new System.Drawing.Point(35, 29);
            this.checkBoxEnableHierarchy.Name = "checkBoxEnableHierarchy";
            this.checkBoxEnableHierarchy.Size = new System.Drawing.Size(248, 19);
            this.checkBoxEnableHierarchy.TabIndex = 0;
            this.checkBoxEnableHierarchy.Text = "Use Analysis code hierarchy on transactions";
            this.checkBoxEnableHierarchy.UseVisualStyleBackColor = true;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = false;
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelDescription.IgnoreTextFormatting = true;
            this.labelDescription.Location = new System.Drawing.Point(35, 53);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(480, 66);
            this.labelDescription.TabIndex = 1;
            this.labelDescription.Text = "Enable this setting to restrict selection of analysis code entries on transactions" +
    " to a valid path in the hierarchy.\r\n\r\nTop level analysis codes do not have to ha" +
    "ve an entry on the transactions and can be left blank.  ";
            this.labelDescription.ToolTip = "";
            // 
            // AnalysisCodeOptionsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(564, 281);
            this.Name = "AnalysisCodeOptionsForm";
            this.Text = "Analysis Code Hierarchy Options";
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
