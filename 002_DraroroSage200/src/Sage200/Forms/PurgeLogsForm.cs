/*
 * Dialog that deletes dated log folders, and legacy dated log files, older than a chosen date
 * under the active company's logging folder. The constructor preselects a cutoff. btnOk_Click asks
 * the user to confirm, resolves the folder and hands PurgeLogs to the base form's Runner, which
 * supplies progress reporting and a cancellation token. SetBusy locks the inputs while busy. Dates
 * come only from directory and file names; the contents of log files are not opened.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sage.Accounting;
using Sage.Common;
using Sage.Common.Controls;
using Sage.ObjectStore.Controls;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms
{
  public class PurgeLogsForm : BaseLicensedForm
  {
    private IContainer components;
    private Sage.Common.Controls.Button btnCancel;
    private Sage.Common.Controls.Button btnOk;
    private Sage.Common.Controls.GroupBox gbPurge;
    private Sage.ObjectStore.Controls.DatePicker dtBefore;
    private Sage.Common.Controls.Label lblLogsBefore;

    public PurgeLogsForm()
      : base(LicenseTypeEnum.SiteSpecific)
    {
      // The cutoff defaults to the first day of the month six months back. The date first moves
      // back six months, then back by its day number minus one, so day 15 becomes day 1 through
      // AddDays(-14).
      this.InitializeComponent();
      Sage.ObjectStore.Controls.DatePicker picker1 = this.dtBefore;
      DateTime today = Clock.Today;
      DateTime dateTime1 = today.AddMonths(-6);
      ((Sage.Common.Controls.DatePicker) picker1).Date = dateTime1;
      Sage.ObjectStore.Controls.DatePicker picker2 = this.dtBefore;
      dateTime1 = ((Sage.Common.Controls.DatePicker) this.dtBefore).Date;
      today = ((Sage.Common.Controls.DatePicker) this.dtBefore).Date;
      int num = 1 - today.Day;
      DateTime dateTime2 = dateTime1.AddDays((double) num);
      ((Sage.Common.Controls.DatePicker) picker2).Date = dateTime2;
    }

    /// <summary>
    /// Disables both buttons and the date picker together, so neither button can fire and the
    /// cutoff can't be edited while busy is true.
    /// </summary>
    protected override void SetBusy(bool busy)
    {
      this.btnOk.Enabled = !busy;
      this.btnCancel.Enabled = !busy;
      this.dtBefore.Enabled = !busy;
    }

    private int PurgeLogs(
      string loggingRoot,
      DateTime before,
      IProgress<ProgressInfo> progress,
      CancellationToken ct)
    {
      // Every directory under the root, at any depth, is listed up front so the progress total is
      // known before work starts. A missing root makes this throw before any progress is shown.
      string[] directories = Directory.GetDirectories(loggingRoot, "*", SearchOption.AllDirectories);
      int scanned = 0;
      using (ProgressScope progressScope = new ProgressScope(progress))
      {
        progressScope.Show(directories.Length, "Scanning log directories…");
        foreach (string directory in directories)
        {
          string fileName = Path.GetFileName(directory);
          // Cancellation is checked once per directory before that directory is handled, so it
          // takes effect between directories rather than in the middle of a delete.
          ct.ThrowIfCancellationRequested();
          progressScope.Set(scanned, directory + " …");
          progressScope.Pump();
          ++scanned;
          // Eight-character names are read as yyyyMMdd day folders. A folder is deleted with all
          // its contents only if its date is strictly earlier than the cutoff. Names that don't
          // parse are skipped.
          if (fileName.Length == 8)
          {
            DateTime result;
            if (DateTime.TryParseExact(fileName, "yyyyMMdd", (IFormatProvider) CultureInfo.CurrentCulture, DateTimeStyles.None, out result) && result < before)
              Directory.Delete(directory, true);
          }
          else if (fileName == "Legacy")
          {
            // Only files directly inside a folder named Legacy are checked, by their name without
            // extension in yyyy-MM-dd form. The Legacy folder itself is kept.
            foreach (string file in Directory.GetFiles(directory, "*"))
            {
              DateTime result;
              if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", (IFormatProvider) CultureInfo.CurrentCulture, DateTimeStyles.None, out result) && result < before)
                File.Delete(file);
            }
          }
        }
      }
      // The count is of directories visited, not of items deleted.
      return scanned;
    }

    private async void btnOk_Click(object sender, EventArgs e)
    {
      // Any answer other than Yes returns with nothing deleted and the dialog still open.
      if (MessageBox.Show($"This will permanently delete all log entries before {((Sage.Common.Controls.DatePicker) this.dtBefore).Date.ToShortDateString()} for all users, for this site.{Environment.NewLine}Continue?", "Purge Logs", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;
      try
      {
        QUAVONEXSetting quavonexSetting = QUAVONEXSettings.Fetch();
        // Logs are kept per company, so the root that gets purged is the configured logging folder
        // joined with the active company name.
        string fullLoggingFolder = Path.Combine(quavonexSetting.LoggingFolder, Sage.Accounting.Application.StaticActiveCompanyName);
        // The cutoff is read here on the UI thread and captured, so the delegate never touches the
        // picker.
        DateTime before = ((Sage.Common.Controls.DatePicker) this.dtBefore).Date;
        bool completed = false;
        await this.Runner.RunAsync("Purging old logs…", (Func<IProgress<ProgressInfo>, CancellationToken, Task>) ((progress, ct) =>
        {
          this.PurgeLogs(fullLoggingFolder, before, progress, ct);
          // completed is set only after PurgeLogs returns normally. If RunAsync finishes without
          // that, the cancellation message below is shown instead.
          completed = true;
          return Task.CompletedTask;
        }));
        if (!completed)
        {
          MessageBox.Show("Logs purge did not complete because it was cancelled.", "Purge Logs", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        else
        {
          MessageBox.Show("Logs purged successfully.", "Purge Logs", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          // Setting DialogResult closes the modal dialog, and this happens only after a full run.
          // After a cancellation the dialog stays open.
          this.DialogResult = DialogResult.OK;
        }
      }
      catch (Exception ex)
      {
        // Exceptions from fetching settings or from the run, including file system errors, are
        // reported here. Because the handler is async void, this catch keeps them from escaping.
        Utils.Alert(ex);
      }
    }

    private void btnCancel_Click(object sender, EventArgs e) => this.DialogResult = DialogResult.Cancel;

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.components != null)
          this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: the date picker and its label sit in a group box that fills the base form's
    /// main panel, and the Ok and Cancel buttons go in the base form's button panel.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnOk = new Sage.Common.Controls.Button();
      this.btnCancel = new Sage.Common.Controls.Button();
      this.gbPurge = new Sage.Common.Controls.GroupBox();
      this.dtBefore = new Sage.ObjectStore.Controls.DatePicker();
      this.lblLogsBefore = new Sage.Common.Controls.Label();
      ((ISupportInitialize) this.buttonPanel).BeginInit();
      this.buttonPanel.SuspendLayout();
      this.mainPanel.SuspendLayout();
      this.panelContent.SuspendLayout();
      this.gbPurge.SuspendLayout();
      this.SuspendLayout();
      this.buttonPanel.Controls.Add((Control) this.btnCancel);
      this.buttonPanel.Controls.Add((Control) this.btnOk);
      this.buttonPanel.Location = new Point(0, 65);
      this.buttonPanel.Padding = new Padding(10, 12, 10, 12);
      this.buttonPanel.Size = new Size(364, 50);
      this.mainPanel.Controls.Add((Control) this.gbPurge);
      this.mainPanel.Size = new Size(364, 53);
      this.panelContent.Location = new Point(5, 77);
      this.panelContent.Size = new Size(364, 115);
      this.discoverabilityPanel.Size = new Size(364, 42);
      this.btnOk.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btnOk.Location = new Point(10, 12);
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new Size(65, 26);
      this.btnOk.TabIndex = 0;
      this.btnOk.Text = "Ok";
      this.btnOk.Type = ButtonType.Ok;
      this.btnOk.UseVisualStyleBackColor = true;
      this.btnOk.Click += new EventHandler(this.btnOk_Click);
      this.btnCancel.Alignment = ButtonAlignmentInContainer.Right;
      this.btnCancel.ControlAlignment = ControlAlignmentInContainer.Right;
      this.btnCancel.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btnCancel.Location = new Point(289, 12);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size(65, 26);
      this.btnCancel.TabIndex = 1;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Type = ButtonType.Cancel;
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
      this.gbPurge.Controls.Add((Control) this.dtBefore);
      this.gbPurge.Controls.Add((Control) this.lblLogsBefore);
      this.gbPurge.Dock = DockStyle.Fill;
      this.gbPurge.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.gbPurge.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.gbPurge.IgnoreTextFormatting = false;
      this.gbPurge.Location = new Point(10, 0);
      this.gbPurge.Name = "gbPurge";
      this.gbPurge.Size = new Size(344, 42);
      this.gbPurge.TabIndex = 0;
      this.gbPurge.TabStop = false;
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).BackColor = SystemColors.Window;
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).CharacterCasing = CharacterCasing.Normal;
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).FlatStyle = System.Windows.Forms.FlatStyle.Standard;
      this.dtBefore.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.dtBefore.Location = new Point(194, 30);
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).MaxLength = 10;
      this.dtBefore.Name = "dtBefore";
      this.dtBefore.Size = new Size(90, 20);
      this.dtBefore.TabIndex = 3;
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).Tooltip = "";
      ((Sage.Common.Controls.PopupTextBox) this.dtBefore).Value = (object) new DateTime(0L);
      this.lblLogsBefore.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.lblLogsBefore.IgnoreTextFormatting = false;
      this.lblLogsBefore.Location = new Point(57, 33);
      this.lblLogsBefore.Name = "lblLogsBefore";
      this.lblLogsBefore.Size = new Size(131, 14);
      this.lblLogsBefore.TabIndex = 0;
      this.lblLogsBefore.Text = "Purge logs before:";
      this.lblLogsBefore.ToolTip = "";
      this.AutoScaleMode = AutoScaleMode.None;
      this.ClientSize = new Size(374, 197);
      this.Name = "PurgeLogsForm";
      this.Text = "Purge Logs";
      ((ISupportInitialize) this.buttonPanel).EndInit();
      this.buttonPanel.ResumeLayout(false);
      this.mainPanel.ResumeLayout(false);
      this.panelContent.ResumeLayout(false);
      this.gbPurge.ResumeLayout(false);
      this.gbPurge.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
