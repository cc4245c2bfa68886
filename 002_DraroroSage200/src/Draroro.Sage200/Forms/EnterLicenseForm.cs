/*
 * A dialog that takes a license code typed or pasted into a multiline box. Validate writes the
 * text into the license returned by QUAVONEXLicenses.Fetch, saves it with Update and closes with
 * OK. An empty box or any exception is shown through Utils.Alert, and the dialog stays open.
 * Cancel closes with Cancel.
 */
using Sage.Common.Controls;
using Sage.ObjectStore.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.Properties;
using GroupBox = Sage.Common.Controls.GroupBox;
using Button = Sage.Common.Controls.Button;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;

namespace Draroro.Sage200.Forms
{
    public class EnterLicenseForm : Sage.MMS.BaseForm
    {
        #region Constructor / Destructor

        public EnterLicenseForm()
        {
            InitializeComponent();
            this.Icon = Resources.Draroro_32x32;
        }
        #endregion

        #region Constants / Properties / Variables

        IContainer components;

        GroupBox groupBox1;
        MaskedTextBox licenseBox;
        Button btnOk;
        Button btnCancel;

        #endregion

        #region Events

        void BtnCancelClick(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        void BtnOkClick(object sender, EventArgs e)
        {
            try
            {
                // Empty input throws, so the catch below reports it the same way as a failed fetch
                // or save.
                if (string.IsNullOrEmpty(licenseBox.Text))
                {
                    throw new DataException("Please enter license to validate");
                }
                else
                {
                    QUAVONEXLicense license = QUAVONEXLicenses.Fetch();

                    license.License = licenseBox.Text;

                    // DialogResult is set only after Update returns, so a failing save leaves the
                    // form open.
                    license.Update();
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                }

            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// buttonPanel, mainPanel and panelContent come from BaseForm, and their layout stays
        /// suspended until all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            licenseBox = new MaskedTextBox();
            btnOk = new Button();
            btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)buttonPanel).BeginInit();
            buttonPanel.SuspendLayout();
            mainPanel.SuspendLayout();
            panelContent.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();

            buttonPanel.Controls.Add(btnCancel);
            buttonPanel.Controls.Add(btnOk);
            buttonPanel.Location = new Point(0, 118);
            buttonPanel.Size = new Size(540, 46);

            mainPanel.Controls.Add(groupBox1);
            mainPanel.Size = new Size(540, 107);

            panelContent.Location = new Point(5, 77);
            panelContent.Size = new Size(540, 164);

            discoverabilityPanel.Size = new Size(540, 42);

            groupBox1.Controls.Add(licenseBox);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.FlatStyle = FlatStyle.System;
            groupBox1.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            groupBox1.IgnoreTextFormatting = false;
            groupBox1.Location = new Point(10, 0);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(520, 97);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            // 
            // licenseBox
            // 
            licenseBox.BackColor = SystemColors.Window;
            licenseBox.Dock = DockStyle.Fill;
            licenseBox.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            licenseBox.ForeColor = SystemColors.WindowText;
            licenseBox.Location = new Point(3, 17);
            licenseBox.Multiline = true;
            licenseBox.Name = "licenseBox";
            licenseBox.ScrollBars = ScrollBars.Vertical;
            licenseBox.Size = new Size(514, 77);
            licenseBox.TabIndex = 0;
            // 
            // btnOk
            // 
            btnOk.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnOk.Location = new Point(10, 10);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(65, 26);
            btnOk.TabIndex = 0;
            btnOk.Text = "&Validate";
            btnOk.ToolTipText = "Click to validate entered license code";
            btnOk.Type = ButtonType.Normal;
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(BtnOkClick);
            // 
            // btnCancel
            // 
            btnCancel.Alignment = ButtonAlignmentInContainer.Right;
            btnCancel.ControlAlignment = ControlAlignmentInContainer.Right;
            btnCancel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnCancel.Location = new Point(465, 10);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(65, 26);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "&Cancel";
            btnCancel.Type = ButtonType.Cancel;
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(BtnCancelClick);
            // 
            // EnterLicenseForm
            // 
            AutoScaleDimensions = new SizeF(6F, 14F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(550, 246);
            Name = "EnterLicenseForm";
            Text = "Draroro Technologies License Manager";
            ((System.ComponentModel.ISupportInitialize)buttonPanel).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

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
        #endregion
    }
}
