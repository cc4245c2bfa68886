/*
 * Shows admin companies in a checkbox list and updates the database of each checked company
 * through the coordinator, with progress shown and failures collected. The constructor binds the
 * companies it is given and keeps OK enabled only while at least one is checked. On OK, the
 * checked companies are updated one at a time inside Runner.RunAsync, and the coordinator reports
 * through the progress scope's callbacks. A company whose update throws is recorded as an error
 * and the loop moves to the next. A summary is then shown, and the dialog returns OK if any update
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Forms.Addons
{
    public class UpdateDatabasesForm : BaseLicensedForm
    {
        private readonly AddonUpdateCoordinator _coordinator;
        /// <summary>
        /// Filled during OK with each company whose UpdateDatabase call did not throw, so the
        /// caller can read it after the dialog closes.
        /// </summary>
        public List<AdminCompany> Updated { get; } = new List<AdminCompany>();

        public UpdateDatabasesForm(AddonUpdateCoordinator coordinator, List<AdminCompany> companies) : base(LicenseTypeEnum.SiteSpecific)
        {
            _coordinator = coordinator;
            InitializeComponent();

            listCompanies.AddTextColumn("Database", "Database").Width = 220;
            listCompanies.AddTextColumn("Name", "Name").Width = 150;
            listCompanies.AddTextColumn("Server", "Server", true);

            listCompanies.DataSource = companies;
            // Every check change re-runs RefreshButtons; the direct call after it sets OK's
            // starting state.
            listCompanies.CheckedIndexChanged += (_, __) => RefreshButtons();
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            buttonOK.Enabled = listCompanies.CheckedItems.Count > 0;
        }

        protected override void SetBusy(bool busy)
        {
            // When not busy, OK follows the same rule as RefreshButtons: it is enabled only while
            // at least one item is checked.
            buttonOK.Enabled = !busy && (listCompanies.CheckedItems.Count > 0);
            buttonCancel.Enabled = !busy;
            groupCompanies.Enabled = !busy;
        }

        private async void ButtonOk_Click(object sender, EventArgs e)
        {
            try
            {
                var chosen = new List<AdminCompany>();
                foreach (Sage.Common.Controls.ListItem item in listCompanies.CheckedItems)
                {
                    if (item.DataSource is AdminCompany c) chosen.Add(c);
                }
                // Checked items whose DataSource is not an AdminCompany are skipped, so chosen can
                // be empty even with boxes checked; the outer catch shows this through
                // Utils.Alert.
                if (chosen.Count == 0) throw new System.Data.DataException("No companies selected.");

                var errors = new List<GenericError>();
                // Keeps the last non-empty version returned, so results "1.2", "" and "1.3" leave
                // "1.3" for the success message.
                string version = "";
                int done = 0;

                await Runner.RunAsync("Updating databases", (progress, ct) =>
                {
                    using (var pg = new ProgressScope(progress))
                    {
                        pg.Show(chosen.Count, "Starting...");
                        // The coordinator is shared, so its Status and Pump delegates are replaced
                        // on each OK to point at this run's progress scope.
                        _coordinator.Status = msg => { pg.Update(msg); pg.Pump(); };
                        _coordinator.Pump = pg.Pump;

                        foreach (var c in chosen)
                        {
                            // Checked before each company, so a cancel request takes effect
                            // between companies, not during one.
                            ct.ThrowIfCancelled(errors, done, chosen.Count);
                            pg.Increment();
                            pg.Pump();
                            try
                            {
                                var v = _coordinator.UpdateDatabase(c);
                                if (!string.IsNullOrEmpty(v)) version = v;
                                Updated.Add(c);
                            }
                            catch (Exception ex)
                            {
                                errors.Add(new GenericError(c.Name, ex.Message));
                            }
                            // Counts attempted companies, failed ones included, and is passed to
                            // the cancellation check.
                            done++;
                        }
                    }
                    return Task.CompletedTask;
                });

                if (errors.Any())
                {
                    // With 3 chosen and 1 failure, this shows "2 of 3 updated. See errors.", then
                    // lists the failures.
                    MessageBox.Show(string.Format("{0} of {1} updated. See errors.", Updated.Count, chosen.Count), "Update",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    using (var f = new GenericErrorListForm("Update", errors)) f.ShowDialog(this);
                }
                else
                {
                    string vv = string.IsNullOrEmpty(version) ? "" : " using version " + version;
                    MessageBox.Show(string.Format("{0} updated{1}.", Updated.Count, vv), "Update",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // If every update failed, DialogResult is left unset, so the form stays open for
                // another try or Cancel.
                if (Updated.Count > 0) DialogResult = DialogResult.OK;
            }
            catch (Exception ex) { Utils.Alert(ex); }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void ButtonAll_Click(object sender, EventArgs e)
        {
            // Checks every row, not only the visible ones.
            foreach (Sage.Common.Controls.ListItem item in listCompanies.Items) item.Checked = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// OK starts disabled until a check is made; AcceptButton and CancelButton link Enter and
        /// Esc to the OK and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new Sage.Common.Controls.Button();
            this.buttonCancel = new Sage.Common.Controls.Button();
            this.groupCompanies = new Sage.Common.Controls.GroupBox();
            this.listCompanies = new Sage.ObjectStore.Controls.List();
            this.panelListButtons = new Sage.Common.Controls.ControlPanel();
            this.buttonAll = new Sage.Common.Controls.Button();
            ((ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.groupCompanies.SuspendLayout();
            ((ISupportInitialize)(this.listCompanies)).BeginInit();
            ((ISupportInitialize)(this.panelListButtons)).BeginInit();
            this.panelListButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonOK);
            this.buttonPanel.Controls.Add(this.buttonCancel);
            this.buttonPanel.Location = new Point(0, 290);
            this.buttonPanel.Size = new Size(640, 48);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.groupCompanies);
            this.mainPanel.Size = new Size(640, 278);
            // 
            // panelContent
            // 
            this.panelContent.Location = new Point(5, 77);
            this.panelContent.Size = new Size(640, 338);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new Size(640, 42);
            // 
            // buttonOK
            // 
            this.buttonOK.Enabled = false;
            this.buttonOK.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new Point(10, 11);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(65, 26);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.Type = Sage.Common.Controls.ButtonType.Ok;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.ButtonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.buttonCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new Point(565, 11);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(65, 26);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.ToolTipText = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // groupCompanies
            // 
            this.groupCompanies.Controls.Add(this.listCompanies);
            this.groupCompanies.Controls.Add(this.panelListButtons);
            this.groupCompanies.Dock = DockStyle.Fill;
            this.groupCompanies.FlatStyle = FlatStyle.System;
            this.groupCompanies.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.groupCompanies.IgnoreTextFormatting = false;
            this.groupCompanies.Location = new Point(10, 0);
            this.groupCompanies.Name = "groupCompanies";
            this.groupCompanies.Size = new Size(620, 267);
            this.groupCompanies.TabIndex = 0;
            this.groupCompanies.TabStop = false;
            this.groupCompanies.Text = "Companies";
            // 
            // listCompanies
            // 
            this.listCompanies.AllowSort = true;
            this.listCompanies.BackColor = SystemColors.Window;
            this.listCompanies.CardWidth = 300;
            this.listCompanies.CheckedDisplayMember = null;
            this.listCompanies.ChildMember = null;
            this.listCompanies.CustomContextMenu = null;
            this.listCompanies.Dock = DockStyle.Fill;
            this.listCompanies.FaintHighlightColor = Color.FromArgb(207, 233, 207);
            this.listCompanies.GroupMember = null;
            this.listCompanies.ListPresenter = null;
            this.listCompanies.Location = new Point(3, 16);
            this.listCompanies.Name = "listCompanies";
            this.listCompanies.SelectedBackColor = Color.FromArgb(64, 159, 139);
            this.listCompanies.SelectedForeColor = Color.Black;
            this.listCompanies.ShowCheckBoxes = true;
            this.listCompanies.ShowExtendedScrollBar = false;
            this.listCompanies.Size = new Size(614, 217);
            this.listCompanies.TabIndex = 0;
            this.listCompanies.Text = "listCompanies";
            this.listCompanies.TotalText = "Total";
            // 
            // panelListButtons
            // 
            this.panelListButtons.Controls.Add(this.buttonAll);
            this.panelListButtons.Dock = DockStyle.Bottom;
            this.panelListButtons.Location = new Point(3, 233);
            this.panelListButtons.Name = "panelListButtons";
            this.panelListButtons.Orientation = Sage.Common.Controls.ControlPanelOrientation.Horizontal;
            this.panelListButtons.Padding = new Padding(0, 5, 0, 0);
            this.panelListButtons.Size = new Size(614, 31);
            this.panelListButtons.TabIndex = 2;
            // 
            // buttonAll
            // 
            this.buttonAll.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonAll.Location = new Point(0, 5);
            this.buttonAll.Name = "buttonAll";
            this.buttonAll.Size = new Size(65, 26);
            this.buttonAll.TabIndex = 0;
            this.buttonAll.Text = "Select All";
            this.buttonAll.UseVisualStyleBackColor = true;
            this.buttonAll.Click += new EventHandler(this.ButtonAll_Click);
            // 
            // UpdateDatabasesForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(650, 420);
            this.Name = "UpdateDatabasesForm";
            this.Text = "Update Databases";
            ((ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.groupCompanies.ResumeLayout(false);
            ((ISupportInitialize)(this.listCompanies)).EndInit();
            ((ISupportInitialize)(this.panelListButtons)).EndInit();
            this.panelListButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private IContainer components;
        private Sage.Common.Controls.Button buttonOK;
        private Sage.Common.Controls.Button buttonCancel;
        private Sage.Common.Controls.GroupBox groupCompanies;
        private Sage.ObjectStore.Controls.List listCompanies;
        private Sage.Common.Controls.ControlPanel panelListButtons;
        private Sage.Common.Controls.Button buttonAll;
    }
}
