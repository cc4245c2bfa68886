/*
 * Shows addon files that exist both in the database and under the local addon root, and overwrites
 * the chosen disk copies with the database versions. The constructor binds the candidates to a
 * checkable list, colours each Status cell and pre-ticks rows whose IsNewer flag is set. The
 * Update button confirms with the user, then calls the coordinator's Install once per chosen row
 * inside Runner.RunAsync, reporting progress and collecting per-file errors. Files that installed
 * are added to Installed, and the dialog returns OK when at least one did.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.ObjectStore.Controls;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Button = Sage.Common.Controls.Button;
using GroupBox = Sage.Common.Controls.GroupBox;
using List = Sage.ObjectStore.Controls.List;
using ListItem = Sage.Common.Controls.ListItem;

namespace Draroro.Sage200.Forms.Addons
{
    /// <summary>
    /// Copy chosen addons from the database into the local addon root, overwriting the file on
    /// disk.
    /// </summary>
    public class UpdateAddonsForm : BaseLicensedForm
    {
        private readonly AddonUpdateCoordinator coordinator;
        private readonly List<AddonUpdateCandidate> candidates;

        /// <summary>
        /// Index of the Status column. It is read as Columns.Count - 1 straight after that column
        /// is added, so it stays right even if columns are added before it.
        /// </summary>
        private readonly int statusColumn;

        /// <summary>
        /// Candidates whose Install call succeeded. It is public so it can be read after the dialog
        /// closes.
        /// </summary>
        public List<AddonUpdateCandidate> Installed { get; } = new List<AddonUpdateCandidate>();

        private IContainer components;
        private Button updateButton;
        private Button closeButton;
        private GroupBox groupBox;
        private List list;

        public UpdateAddonsForm(AddonUpdateCoordinator coordinator, List<AddonUpdateCandidate> candidates, string root)
            : base(LicenseTypeEnum.SiteSpecific)
        {
            this.coordinator = coordinator;
            this.candidates = candidates;
            InitializeComponent();
            // The root is only used for display here; the coordinator decides where files are
            // written.
            groupBox.Text = "Addon folder: " + root;

            list.AddTextColumn("Add-on", nameof(AddonUpdateCandidate.Name)).Width = 190;
            list.AddTextColumn("Status", nameof(AddonUpdateCandidate.Status)).Width = 70;
            statusColumn = list.Columns.Count - 1;

            list.AddTextColumn("Version", nameof(AddonUpdateCandidate.FoundVersion)).Width = 100;
            list.AddTextColumn("Disk date", nameof(AddonUpdateCandidate.FoundBuild)).Width = 110;

            list.AddTextColumn("Database", nameof(AddonUpdateCandidate.CurrentVersion)).Width = 100;
            list.AddTextColumn("Database date", nameof(AddonUpdateCandidate.CurrentBuild)).Width = 110;

            list.AddTextColumn("Database update", nameof(AddonUpdateCandidate.DatabaseUpdate)).Width = 110;

            list.AddTextColumn("File", nameof(AddonUpdateCandidate.RelativePath), true);

            // The data source must be bound before the loop below, because that loop walks the
            // list items it creates.
            list.DataSource = candidates;

            foreach (ListItem item in list.Items)
            {
                if (item.DataSource is not AddonUpdateCandidate candidate)
                {
                    continue;
                }

                // Rows with the same version cannot be ticked, and only rows flagged IsNewer start
                // ticked.
                item.AllowCheck = !candidate.IsSame;
                item.Checked = candidate.IsNewer;

                // The flags are tested in order, so a row with IsNew set is blue even if IsNewer
                // is also set. A row with none of IsNew, IsNewer or IsSame falls through to
                // orange.
                Color colour = candidate.IsNew ? Color.FromArgb(205, 225, 250)
                    : candidate.IsNewer ? Color.FromArgb(207, 233, 207)
                    : candidate.IsSame ? Color.FromArgb(230, 230, 230)
                    : Color.FromArgb(250, 220, 200);

                item.SubItems[statusColumn].BackColor = colour;
            }

            list.CheckedIndexChanged += (_, _) => UpdateButtons();
            // Called once here so the button reflects the rows that start ticked.
            UpdateButtons();
        }

        private void UpdateButtons() => updateButton.Enabled = list.CheckedItems.Count > 0;

        protected override void SetBusy(bool busy)
        {
            // When not busy, this applies the same rule as UpdateButtons, so the button is not
            // re-enabled with nothing ticked.
            updateButton.Enabled = !busy && list.CheckedItems.Count > 0;
            closeButton.Enabled = !busy;
            groupBox.Enabled = !busy;
        }

        private async void UpdateButton_Click(object sender, EventArgs e)
        {
            try
            {
                var chosen = new List<AddonUpdateCandidate>();
                foreach (ListItem item in list.CheckedItems)
                {
                    // IsSame rows are filtered out again here, in addition to their AllowCheck
                    // setting.
                    if (item.DataSource is AddonUpdateCandidate c && !c.IsSame)
                    {
                        chosen.Add(c);
                    }
                }

                if (chosen.Count == 0)
                {
                    // Thrown so the outer catch reports it through Alert, like any other failure.
                    throw new DataException("Select at least one file to update from the database.");
                }

                // Button2 makes No the default, so pressing Enter does not overwrite files.
                DialogResult answer = MessageBox.Show(
                    string.Format("This overwrites {0} file(s) on disk with versions stored in the database.", chosen.Count) +
                    "\r\n\r\nFiles with local changes that have not been saved to the database will be lost. Continue?",
                    "Update addons", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (answer != DialogResult.Yes)
                {
                    return;
                }

                var errors = new List<GenericError>();
                var done = 0;

                await Runner.RunAsync("Updating addons...", (progress, ct) =>
                {
                    using (var pg = new ProgressScope(progress))
                    {
                        pg.Show(chosen.Count, "Updating addons...");

                        // The coordinator's Status and Pump hooks are reassigned on every run, so
                        // its messages feed this run's progress scope.
                        coordinator.Status = message =>
                        {
                            pg.Update(message);
                            pg.Pump();
                        };

                        coordinator.Pump = pg.Pump;

                        foreach (var candidate in chosen)
                        {
                            // Checked before each file, so a cancel takes effect between installs.
                            // It is given the error list and counts gathered so far.
                            ct.ThrowIfCancelled(errors, done, chosen.Count);

                            pg.Increment();
                            pg.Pump();

                            // Each file has its own try, so one failure is recorded and the loop
                            // moves on to the next file.
                            try
                            {
                                coordinator.Install(candidate);
                                Installed.Add(candidate);
                            }
                            catch (Exception ex)
                            {
                                errors.Add(new GenericError(candidate.Name, ex.Message));
                            }

                            // Counts every attempt, whether it succeeded or failed.
                            done++;
                        }
                    }

                    return Task.CompletedTask;
                });

                if (errors.Count > 0)
                {
                    // For example, with 3 chosen files and 1 failure, this reads "Updated 2 of 3
                    // file(s)".
                    MessageBox.Show(
                        string.Format("Updated {0} of {1} file(s). See the list of errors.", Installed.Count, chosen.Count),
                        "Update addons", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    using (var form = new GenericErrorListForm("Errors", errors))
                    {
                        form.ShowDialog(this);
                    }
                }

                // Setting DialogResult closes the modal form. If every install failed, the form
                // stays open.
                if (Installed.Count > 0)
                {
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                ex.Alert();
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Update is the AcceptButton, so Enter triggers it, and Close is the CancelButton, so
        /// Escape closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.updateButton = new Button();
            this.closeButton = new Button();
            this.groupBox = new GroupBox();
            this.list = new List();
            ((System.ComponentModel.ISupportInitialize)this.buttonPanel).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.list).BeginInit();
            this.SuspendLayout();

            this.buttonPanel.Controls.Add(this.updateButton);
            this.buttonPanel.Controls.Add(this.closeButton);
            this.buttonPanel.Location = new Point(0, 380);
            this.buttonPanel.Size = new Size(960, 48);

            this.mainPanel.Controls.Add(this.groupBox);
            this.mainPanel.Size = new Size(960, 368);

            this.panelContent.Location = new Point(5, 77);
            this.panelContent.Size = new Size(960, 428);
            this.discoverabilityPanel.Size = new Size(960, 42);

            this.updateButton.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.updateButton.Location = new Point(10, 11);
            this.updateButton.Name = "updateAddons";
            this.updateButton.Size = new Size(65, 26);
            this.updateButton.TabIndex = 0;
            this.updateButton.Text = "Update";
            this.updateButton.ToolTipText = "Overwrite the chosen files on disk with the versions stored in the database";
            this.updateButton.Type = ButtonType.Warning;
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += this.UpdateButton_Click;

            this.closeButton.Alignment = ButtonAlignmentInContainer.Far;
            this.closeButton.ControlAlignment = ControlAlignmentInContainer.Far;
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.closeButton.Location = new Point(885, 11);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(65, 26);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.ToolTipText = "Close this form";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += this.CloseButton_Click;

            this.groupBox.Controls.Add(this.list);
            this.groupBox.Dock = DockStyle.Fill;
            this.groupBox.FlatStyle = FlatStyle.System;
            this.groupBox.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.groupBox.IgnoreTextFormatting = false;
            this.groupBox.Location = new Point(10, 0);
            this.groupBox.Name = "groupBox1";
            this.groupBox.Size = new Size(940, 357);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Files with a newer version on disk are ticked by default";

            this.list.AllowSort = true;
            this.list.BackColor = SystemColors.Window;
            this.list.CardWidth = 300;
            this.list.CheckedDisplayMember = null;
            this.list.ChildMember = null;
            this.list.CustomContextMenu = null;
            this.list.Dock = DockStyle.Fill;
            this.list.FaintHighlightColor = Color.FromArgb(207, 233, 207);
            this.list.GroupMember = null;
            this.list.ListPresenter = null;
            this.list.Location = new Point(3, 16);
            this.list.Name = "list1";
            this.list.SelectedBackColor = Color.FromArgb(64, 159, 139);
            this.list.SelectedForeColor = Color.Black;
            this.list.ShowCheckBoxes = true;
            this.list.ShowExtendedScrollBar = false;
            this.list.Size = new Size(934, 338);
            this.list.TabIndex = 0;
            this.list.Text = "list1";
            this.list.TotalText = "Total: ";

            this.AcceptButton = this.updateButton;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(970, 510);
            this.Name = "UpdateAddonsForm";
            this.Text = "Update addons from database";

            ((System.ComponentModel.ISupportInitialize)this.buttonPanel).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.groupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.list).EndInit();
            this.ResumeLayout(false);
        }
    }
}
