/*
 * Shows a progress message, a percentage and a bar that is indeterminate until a percentage is
 * reported. Pressing Cancel or trying to close the form becomes a single cancel request raised
 * through CancelRequested. The form refuses to close until CloseForReal sets a flag.
 * ReportProgress calls Refresh on each label so new text is painted straight away.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms
{
  public class ProgressForm : Form
  {
    private IContainer components;
    private Button btnCancel;
    public Label progressLabel;
    public Label percentLabel;
    public SageProgressBar progressBar;
    /// <summary>
    /// Set only by CloseForReal; while false, FormClosing cancels every close and turns it into a
    /// cancel request.
    /// </summary>
    private bool closeAllowed;
    private bool canCancel = true;
    /// <summary>
    /// Never reset once set, so CancelRequested is raised at most once per form.
    /// </summary>
    private bool cancelling;

    public bool CanCancel
    {
      get => this.canCancel;
      set
      {
        this.canCancel = value;
        // RequestCancel also checks canCancel, so closing the form is blocked as well as the
        // button.
        this.btnCancel.Enabled = value;
      }
    }

    public event Action CancelRequested;

    public ProgressForm(string title)
    {
      this.InitializeComponent();
      this.Text = "" + title;
      this.progressLabel.Text = "Starting…";
      this.percentLabel.Text = string.Empty;
      this.progressBar.Indeterminate = true;
      this.btnCancel.Click += (EventHandler) ((s, e) => this.RequestCancel());
    }

    public void ReportProgress(string message, int? percent)
    {
      if (!string.IsNullOrEmpty(message))
      {
        this.progressLabel.Text = message;
        this.progressLabel.Refresh();
      }
      // For example, 40 shows "40%" and sets the bar to 40. Null clears the text and goes back to
      // indeterminate, doing nothing if already indeterminate.
      if (percent.HasValue)
      {
        this.percentLabel.Text = $"{percent.Value}%";
        this.percentLabel.Refresh();
        this.progressBar.Indeterminate = false;
        this.progressBar.Value = percent.Value;
      }
      else
      {
        if (this.progressBar.Indeterminate)
          return;
        this.percentLabel.Text = string.Empty;
        this.percentLabel.Refresh();
        this.progressBar.Indeterminate = true;
      }
    }

    public void PaintNow()
    {
      this.Refresh();
      foreach (Control control in this.Controls)
        control.Refresh();
    }

    public void CloseForReal()
    {
      this.closeAllowed = true;
      this.Close();
    }

    public void CentreOver(Form owner)
    {
      if (owner == null)
        return;
      // For example, an owner at Left 100 and Width 800 with this form 560 wide gives X = 100 +
      // 120 = 220.
      this.Location = new Point(owner.Left + (owner.Width - this.Width) / 2, owner.Top + (owner.Height - this.Height) / 2);
    }

    private void RequestCancel()
    {
      if (!this.canCancel || this.cancelling)
        return;
      this.cancelling = true;
      this.progressLabel.Text = "Cancelling…";
      this.btnCancel.Enabled = false;
      Action action = this.CancelRequested;
      if (action == null)
        return;
      action();
    }

    private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (this.closeAllowed)
        return;
      this.RequestCancel();
      // Keeps the form open; the owner must call CloseForReal to dismiss it.
      e.Cancel = true;
    }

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
    /// StartPosition is Manual so the location set by CentreOver is kept.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnCancel = new Button();
      this.progressLabel = new Label();
      this.percentLabel = new Label();
      this.progressBar = new SageProgressBar();
      this.SuspendLayout();
      this.btnCancel.Anchor = AnchorStyles.Bottom;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point(235, 115);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size(75, 26);
      this.btnCancel.TabIndex = 0;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.progressLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.progressLabel.AutoEllipsis = true;
      this.progressLabel.AutoSize = false;
      this.progressLabel.BackColor = Color.Transparent;
      this.progressLabel.Location = new Point(14, 22);
      this.progressLabel.Name = "lblMessage";
      this.progressLabel.Size = new Size(512, 14);
      this.progressLabel.TabIndex = 1;
      this.progressLabel.Text = "Starting…";
      this.percentLabel.AutoSize = false;
      this.percentLabel.BackColor = Color.Transparent;
      this.percentLabel.Location = new Point(14, 59);
      this.percentLabel.Name = "lblPercent";
      this.percentLabel.Size = new Size(200, 17);
      this.percentLabel.TabIndex = 2;
      this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.progressBar.Location = new Point(17, 82);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new Size(512, 23);
      this.progressBar.TabIndex = 3;
      this.AutoScaleMode = AutoScaleMode.None;
      this.BackColor = Color.FromArgb(217, 217, 217);
      this.CancelButton = (IButtonControl) this.btnCancel;
      this.ControlBox = false;
      this.Controls.Add((Control) this.progressBar);
      this.Controls.Add((Control) this.percentLabel);
      this.Controls.Add((Control) this.progressLabel);
      this.Controls.Add((Control) this.btnCancel);
      this.Font = new Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProgressForm";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.Text = "ProgressForm";
      this.ClientSize = new Size(546, 151);
      this.FormClosing += new FormClosingEventHandler(this.ProgressForm_FormClosing);
      this.ResumeLayout(false);
    }
  }
}
