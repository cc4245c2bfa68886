/*
 * Lists job bag records and lets the user create, edit and delete them, or open scheduling for the
 * selected one. GetData reloads every record into the list and can refocus one record by key.
 * Create, edit and delete each end by calling GetData, so the list is re-read after changes. The
 * form's Load event is wired to btnNew_Click, which only loads the list. A new record is saved
 * blank before its dialog opens and is deleted again if that dialog is not confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sage.Common.Data;

namespace Draroro.Sage200.Forms.Automation
{
    public class JobBagListForm : Draroro.Sage200.Licensing.BaseLicensedForm
    {
        /// <summary>
        /// The most recently fetched collection, bound as the list's data source; each GetData call
        /// replaces it.
        /// </summary>
        private QUAVONEXJobBags jobBags;
        private System.ComponentModel.IContainer components;
        private Sage.Common.Controls.Button btnNew;
        private Sage.Common.Controls.Button btnEdit;
        private Sage.Common.Controls.Button btnDelete;
        private Sage.Common.Controls.Button btnSchedule;
        private Sage.Common.Controls.Button button1;
        private Sage.Common.Controls.GroupBox gbxMain;
        private Sage.ObjectStore.Controls.List lstMain;


        /// <summary>
        /// Despite its name this handler is wired to the form's Load event, not to a button, and
        /// loads the list with no item focused.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            try
            {
                GetData(null);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void GetData(Sage.Common.Data.DbKey Key)
        {
            lstMain.DataSource = null;
            jobBags = QUAVONEXJobBags.FetchAll();
            lstMain.DataSource = jobBags;

            // A null key refreshes the list without moving focus.
            if (Key == null)
            {
                return;
            }

            // Walks the rebound items and focuses the first whose key equals Key; items whose data
            // source is not a job bag are skipped.
            foreach (Sage.Common.Controls.ListItem Item in lstMain.Items)
            {
                var JobBag = Item.DataSource as QUAVONEXJobBag;

                if (JobBag == null)
                {
                    continue;
                }

                if (JobBag.QUAVONEXJobBag == Key)
                {
                    lstMain.FocusedItem = Item;
                    break;
                }
            }
        }

        /// <summary>
        /// Null when no item is focused or the focused item is not a job bag; Edit, Delete and
        /// Schedule return early in that case.
        /// </summary>
        private QUAVONEXJobBag SelectedJobBag { get { return lstMain.FocusedItem == null ? null : lstMain.FocusedItem.DataSource as QUAVONEXJobBag; } }

        private void btnNew_Click_1(object sender, EventArgs e)
        {
            try
            {
                // The record is saved with an empty name and empty addresses before the dialog
                // opens; if the dialog result is not OK, it is deleted with its children and the
                // list reloads without focus.
                var JobBag = new QUAVONEXJobBag();

                JobBag.Name = string.Empty;
                JobBag.EmailAddresses = string.Empty;

                JobBag.Update();

                using (var frmMain = new JobBagForm(JobBag))
                {
                    if (frmMain.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        JobBag.DeleteWithChildren();
                        GetData(null);
                        return;
                    }
                }

                // After OK the list reloads and focuses the new record by its key.
                GetData(JobBag.QUAVONEXJobBag);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            DoEdit();
        }

        private void LstMain_DoubleClick(object sender, EventArgs e)
        {
            DoEdit();
        }

        private void DoEdit()
        {
            try
            {
                var JobBag = SelectedJobBag;

                if (JobBag == null)
                {
                    return;
                }

                // The dialog result is ignored, so the list reloads and refocuses the record
                // whether it was confirmed or cancelled.
                using (var frmMain = new JobBagForm(JobBag))
                {
                    frmMain.ShowDialog();
                }

                GetData(JobBag.QUAVONEXJobBag);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                var JobBag = SelectedJobBag;

                if (JobBag == null)
                {
                    return;
                }

                // The default button is No, so pressing Enter cancels; any answer other than Yes
                // leaves the record untouched.
                if (MessageBox.Show("Are you sure you want to delete this Job Bag - '" + JobBag.Name + "'?" + Environment.NewLine + Environment.NewLine + "This will remove the automation task, and delete any responses from the database. Are you sure you want to continue?", "Delete Job Bag?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }

                JobBag.DeleteWithChildren();

                GetData(null);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void btnSchedule_Click(object sender, EventArgs e)
        {
            try
            {
                var JobBag = SelectedJobBag;

                if (JobBag == null)
                {
                    return;
                }

                // The list is not reloaded after scheduling, since the job bag record itself is
                // not changed here.
                JobBagScheduledTask.CreateOrEdit(JobBag, null);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnNew = new Sage.Common.Controls.Button();
            this.btnEdit = new Sage.Common.Controls.Button();
            this.btnDelete = new Sage.Common.Controls.Button();
            this.btnSchedule = new Sage.Common.Controls.Button();
            this.button1 = new Sage.Common.Controls.Button();
            this.gbxMain = new Sage.Common.Controls.GroupBox();
            this.lstMain = new Sage.ObjectStore.Controls.List();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.gbxMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lstMain)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.btnNew);
            this.buttonPanel.Controls.Add(this.btnEdit);
            this.buttonPanel.Controls.Add(this.btnDelete);
            this.buttonPanel.Controls.Add(this.btnSchedule);
            this.buttonPanel.Controls.Add(this.button1);
            this.buttonPanel.Location = new System.Drawing.Point(0, 383);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(690, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.gbxMain);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.mainPanel.Size = new System.Drawing.Size(690, 371);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(690, 433);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(690, 42);
            // 
            // btnNew
            // 
            this.btnNew.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNew.Location = new System.Drawing.Point(10, 12);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(65, 26);
            this.btnNew.TabIndex = 0;
            this.btnNew.Text = "New";
            this.btnNew.ToolTipText = "New";
            this.btnNew.Type = Sage.Common.Controls.ButtonType.Save;
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click_1);
            // 
            // btnEdit
            // 
            this.btnEdit.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEdit.Location = new System.Drawing.Point(85, 12);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(65, 26);
            this.btnEdit.TabIndex = 1;
            this.btnEdit.Text = "Edit";
            this.btnEdit.ToolTipText = "Edit";
            this.btnEdit.Type = Sage.Common.Controls.ButtonType.Cancel;
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDelete.Location = new System.Drawing.Point(160, 12);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(65, 26);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Delete";
            this.btnDelete.Type = Sage.Common.Controls.ButtonType.Print;
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnSchedule
            // 
            this.btnSchedule.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSchedule.Location = new System.Drawing.Point(235, 12);
            this.btnSchedule.Name = "btnSchedule";
            this.btnSchedule.Size = new System.Drawing.Size(92, 26);
            this.btnSchedule.TabIndex = 3;
            this.btnSchedule.Text = "Schedule";
            this.btnSchedule.ToolTipText = "Open Scheduler";
            this.btnSchedule.UseVisualStyleBackColor = true;
            this.btnSchedule.Click += new System.EventHandler(this.btnSchedule_Click);
            // 
            // button1
            // 
            this.button1.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.MiddleRight;
            this.button1.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.MiddleRight;
            this.button1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(615, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(65, 26);
            this.button1.TabIndex = 4;
            this.button1.Text = "Close";
            this.button1.ToolTipText = "Close";
            this.button1.Type = Sage.Common.Controls.ButtonType.Close;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // gbxMain
            // 
            this.gbxMain.Controls.Add(this.lstMain);
            this.gbxMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxMain.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbxMain.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbxMain.IgnoreTextFormatting = false;
            this.gbxMain.Location = new System.Drawing.Point(10, 0);
            this.gbxMain.Name = "gbxMain";
            this.gbxMain.Size = new System.Drawing.Size(670, 359);
            this.gbxMain.TabIndex = 0;
            this.gbxMain.TabStop = false;
            this.gbxMain.Text = "Job Bags";
            // 
            // lstMain
            // 
            this.lstMain.AllowSort = true;
            this.lstMain.BackColor = System.Drawing.SystemColors.Window;
            this.lstMain.CardWidth = 300;
            this.lstMain.CheckedDisplayMember = null;
            this.lstMain.ChildMember = null;
            this.lstMain.CustomContextMenu = null;
            this.lstMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstMain.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
            this.lstMain.GroupMember = null;
            this.lstMain.ListPresenter = null;
            this.lstMain.Location = new System.Drawing.Point(3, 16);
            this.lstMain.Name = "lstMain";
            this.lstMain.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.lstMain.SelectedForeColor = System.Drawing.Color.Black;
            this.lstMain.ShowExtendedScrollBar = false;
            this.lstMain.Size = new System.Drawing.Size(664, 340);
            this.lstMain.TabIndex = 0;
            this.lstMain.Text = "lstMain";
            this.lstMain.TotalText = "Total";
            this.lstMain.DoubleClick += new System.EventHandler(this.LstMain_DoubleClick);
            // 
            // JobBagListForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(700, 515);
            this.Name = "JobBagListForm";
            this.Text = "Job Bags";
            this.Load += new System.EventHandler(this.btnNew_Click);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.gbxMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstMain)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The columns are added after InitializeComponent because lstMain is created there.
        /// </summary>
        public JobBagListForm() : base(LicenseTypeEnum.SiteSpecific)
        {
            InitializeComponent();

            lstMain.AddTextColumn("Name", "Name", true);
            lstMain.AddTextColumn("Always Email", "AlwaysSendEmail");
            lstMain.AddTextColumn("Email Addresses", "EmailAddresses");
        }
    }
}
