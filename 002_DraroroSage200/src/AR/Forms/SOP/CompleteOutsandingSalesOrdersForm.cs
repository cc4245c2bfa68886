/*
 * Lets the user choose a completion date and completes the sales orders a coordinator finds for
 * it. OK checks the date, counts eligible orders through the coordinator's static FetchOrders and
 * asks for confirmation. It then runs a coordinator instance asynchronously through the base
 * form's Runner. Afterwards it shows the collected errors in a list form, or a success message,
 * and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Sage.Common;
using Sage.Common.Controls;
using Draroro;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Draroro.Sage200.Forms;
using Sage.Accounting.SOP;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms.SOP
{
    public class CompleteOutsandingSalesOrdersForm : BaseLicensedForm
    {
        private System.ComponentModel.IContainer components;
        private Sage.Common.Controls.Button btnCancel;
        private Sage.Common.Controls.Button btnOk;
        private Sage.Common.Controls.GroupBox grpBox;
        private Sage.Common.Controls.Label label;
        private Sage.Common.Controls.DatePicker datePicker;
        private Sage.Common.Controls.Label labelCompletionDate;

        public CompleteOutsandingSalesOrdersForm()
          : base(LicenseTypeEnum.SiteSpecific)
        {
            this.InitializeComponent();
            // Defaults to twelve months back, which already lies before the six-month limit
            // checked on OK.
            this.datePicker.Date = Clock.Today.AddMonths(-12);
        }

        private void btnCancel_Click(object sender, EventArgs e) => this.DialogResult = DialogResult.Cancel;

        /// <summary>
        /// While busy is true, OK, Cancel and the date are locked so nothing can be changed or
        /// restarted mid-run; false unlocks them.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            this.btnCancel.Enabled = !busy;
            this.btnOk.Enabled = !busy;
            this.datePicker.Enabled = !busy;
        }

        /// <summary>
        /// Validation DataExceptions and any coordinator failure all end in Utils.Alert, leaving
        /// the form open.
        /// </summary>
        private async void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // MinValue equals the designer's initial DateTime(0) value, meaning no date was
                // picked.
                if (this.datePicker.Date == DateTime.MinValue)
                    throw new DataException("Please select a completion date");
                // The date must be earlier than six months ago: on 15 June, 14 December of the
                // prior year passes but 15 December fails.
                if (this.datePicker.Date >= DateTime.Today.AddMonths(-6))
                    throw new DataException("You cannot complete outstanding sales orders in open countract financial year");
                // This fetch only counts orders for the prompt; the run below is a separate
                // coordinator for the same date.
                int orderCount = CompleteOutstandingOrdersCoordinator.FetchOrders(this.datePicker.Date).Count;
                if (orderCount == 0)
                {
                    MessageBox.Show(string.Format("No eligible orders found for {0}", (object)this.datePicker.Date), "Confirm", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (MessageBox.Show(string.Format("{0} orders were found for completion in {1}, OK to complete", (object)orderCount, (object)this.datePicker.Date), "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    CompleteOutstandingOrdersCoordinator coordinator = new CompleteOutstandingOrdersCoordinator(this.datePicker.Date);
                    await coordinator.RunAsync(this.Runner);
                    List<GenericError> errors = coordinator.Errors;
                    if (errors.Count > 0)
                    {
                        using (GenericErrorListForm errorListForm = new GenericErrorListForm(errors))
                            errorListForm.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("Upgrade completed successfully!", "Confirm", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // Set whether or not errors occurred, so the dialog closes after any completed
                    // run.
                    this.DialogResult = DialogResult.OK;
                    coordinator = (CompleteOutstandingOrdersCoordinator)null;
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The date picker's zero value is replaced by the constructor after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompleteOutsandingSalesOrdersForm));
            this.btnOk = new Sage.Common.Controls.Button();
            this.btnCancel = new Sage.Common.Controls.Button();
            this.grpBox = new Sage.Common.Controls.GroupBox();
            this.label = new Sage.Common.Controls.Label();
            this.datePicker = new Sage.Common.Controls.DatePicker();
            this.labelCompletionDate = new Sage.Common.Controls.Label();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.grpBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add((Control)this.btnCancel);
            this.buttonPanel.Controls.Add((Control)this.btnOk);
            this.buttonPanel.Location = new System.Drawing.Point(0, 156);
            this.buttonPanel.Size = new System.Drawing.Size(390, 48);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add((Control)this.grpBox);
            this.mainPanel.Size = new System.Drawing.Size(390, 144);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(390, 204);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(390, 42);
            // 
            // btnOk
            // 
            this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.Location = new System.Drawing.Point(10, 11);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(65, 26);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "&OK";
            this.btnOk.Type = ButtonType.Default;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Alignment = ButtonAlignmentInContainer.Right;
            this.btnCancel.ControlAlignment = ControlAlignmentInContainer.Right;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(315, 11);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(65, 26);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Type = ButtonType.Cancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grpBox
            // 
            this.grpBox.Controls.Add((Control)this.label);
            this.grpBox.Controls.Add((Control)this.datePicker);
            this.grpBox.Controls.Add((Control)this.labelCompletionDate);
            this.grpBox.Dock = DockStyle.Fill;
            this.grpBox.FlatStyle = FlatStyle.System;
            this.grpBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpBox.IgnoreTextFormatting = false;
            this.grpBox.Location = new System.Drawing.Point(10, 0);
            this.grpBox.Name = "grpBox";
            this.grpBox.Size = new System.Drawing.Size(370, 133);
            this.grpBox.TabIndex = 0;
            this.grpBox.TabStop = false;
            // 
            // label
            // 
            this.label.AutoSize = false;
            this.label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label.IgnoreTextFormatting = true;
            this.label.Location = new System.Drawing.Point(33, 68);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(297, 99);
            this.label.TabIndex = 4;
            this.label.Text = resources.GetString("label.Text");
            this.label.ToolTip = "";
            // 
            // datePicker
            // 
            this.datePicker.BackColor = System.Drawing.SystemColors.Window;
            this.datePicker.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.datePicker.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            this.datePicker.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.datePicker.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.datePicker.Location = new System.Drawing.Point(230, 33);
            this.datePicker.MaxLength = 10;
            this.datePicker.Name = "datePicker";
            this.datePicker.Size = new System.Drawing.Size(100, 20);
            this.datePicker.TabIndex = 3;
            this.datePicker.Tooltip = "";
            this.datePicker.Value = new System.DateTime(0);
            // 
            // labelCompletionDate
            // 
            this.labelCompletionDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCompletionDate.IgnoreTextFormatting = false;
            this.labelCompletionDate.Location = new System.Drawing.Point(33, 36);
            this.labelCompletionDate.Name = "labelCompletionDate";
            this.labelCompletionDate.Size = new System.Drawing.Size(191, 14);
            this.labelCompletionDate.TabIndex = 0;
            this.labelCompletionDate.Text = "Completion Date:";
            this.labelCompletionDate.ToolTip = "";
            // 
            // CompleteOutsandingSalesOrdersForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(400, 286);
            this.Name = "CompleteOutsandingSalesOrdersForm";
            this.Text = "Complete Outsanding Sales Orders";
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.grpBox.ResumeLayout(false);
            this.grpBox.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
