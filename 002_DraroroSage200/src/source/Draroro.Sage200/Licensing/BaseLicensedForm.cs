/*
 * Base form for licensed screens. InitializeComponent attaches a Load handler that checks the
 * license type given at construction, and closes the form with an error box if that check throws
 * an ApplicationException. OnLoad calls base.OnLoad first, which raises Load and so runs that
 * check. It then stretches a named control to fit its parent and, unless ExplainSettings is false,
 * shows the settings explanation. A lazily created OperationRunner runs long operations and is
 * consulted when the form closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Draroro;
using Draroro.Models;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Forms;
using Sage.Common.Controls;

namespace Draroro.Sage200.Licensing
{
  public class BaseLicensedForm : Sage.MMS.BaseForm
  {
    private LicenseTypeEnum licenseType;
    private OperationRunner runner;
    private System.ComponentModel.IContainer components;

    public BaseLicensedForm()
    {
      InitializeComponent();
      Icon = Properties.Resources.Draroro_32x32;
    }

    /// <summary>
    /// The parameterless constructor leaves licenseType at the enum's zero value, and the load
    /// check then uses that value.
    /// </summary>
    public BaseLicensedForm(LicenseTypeEnum LicenseType) : this() =>
      licenseType = LicenseType;

    protected virtual bool ExplainSettings => true;

    internal bool ShowSettingsExplanation => ExplainSettings;

    internal bool HasSettingsOverride
    {
      get
      {
        try
        {
          // This is true only when a class other than this one declares a non-public instance
          // method with the looked-up name. No match or a match on this class gives false, and
          // several overloads (AmbiguousMatchException) also give false.
          MethodInfo method = GetType().GetMethod(EncodedStrings.Get(12193), BindingFlags.Instance | BindingFlags.NonPublic);
          return !(method == null) && method.DeclaringType != typeof(BaseLicensedForm);
        }
        catch (AmbiguousMatchException)
        {
          return false;
        }
      }
    }

    internal LicenseTypeEnum RequiredLicenseType => licenseType;

    internal LicenseTypeEnum License => licenseType;

    internal bool IsSettingsForm => HasSettingsOverride;

    internal bool LicenseCheckComplete { get; private set; }

    /// <summary>
    /// The runner is created on first use, with SetBusy handed in as its busy callback.
    /// </summary>
    protected OperationRunner Runner => runner ?? (runner = new OperationRunner(this, new Action<bool>(SetBusy)));

    protected virtual void SetBusy(bool busy)
    {
    }

    protected bool OperationRunning => Runner.Running;

    protected static bool UseAsyncOperations => OperationRunner.UseAsyncOperations;

    protected Task RunOperationAsync(
      string title,
      Func<IProgress<ProgressInfo>, CancellationToken, Task> work) =>
      Runner.RunAsync(title, work);

    protected Task RunOperationAsync(
      string title,
      Func<IProgress<ProgressInfo>, CancellationToken, Task> work,
      bool canCancel)
    {
      return Runner.RunAsync(title, work, canCancel);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      // This runs before base.OnFormClosing, so any change the runner makes to e is seen by
      // FormClosing subscribers.
      Runner.CancelAndBlockClose(e);
      base.OnFormClosing(e);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      FitControlToParent();
      try
      {
        if (DesignMode || !ExplainSettings)
          return;
        SettingsExplainer.Explain(this);
      }
      catch (Exception ex)
      {
        Log.Error(EncodedStrings.Get(12059) + ex.Message);
      }
    }

    private void FitControlToParent()
    {
      try
      {
        Control[] controls = Controls.Find(EncodedStrings.Get(12001), true);
        if (controls.Length == 0 || controls[0].Parent == null)
          return;
        Control control = controls[0];
        Control parent = control.Parent;
        // The difference makes the right margin equal the left. For example, parent width 600,
        // Left 10 and Width 500 give 600 - 20 - 500 = 80, so the control grows to 580, right-only
        // anchored siblings shift 80 and left-and-right anchored siblings widen by 80. A negative
        // difference shrinks and shifts the other way.
        int difference = parent.ClientSize.Width - control.Left * 2 - control.Width;
        if (difference == 0)
          return;
        foreach (Control sibling in parent.Controls)
        {
          if (sibling != control && sibling.Dock == DockStyle.None)
          {
            bool anchoredRight = (sibling.Anchor & AnchorStyles.Right) == AnchorStyles.Right;
            bool anchoredLeft = (sibling.Anchor & AnchorStyles.Left) == AnchorStyles.Left;
            if (anchoredRight && !anchoredLeft)
              sibling.Left += difference;
            else if (anchoredRight)
              sibling.Width += difference;
          }
        }
        control.Width += difference;
      }
      catch (Exception ex)
      {
        Log.Error(EncodedStrings.Get(11935) + ex.Message);
      }
    }

    private void BaseLicensedForm_Load(object o, EventArgs e)
    {
      try
      {
        // The return value of Licensed is ignored; only an ApplicationException, which
        // LicenseException derives from, closes the form and leaves LicenseCheckComplete false.
        if (Process.GetCurrentProcess().ProcessName != EncodedStrings.Get(11897))
          QUAVONEXLicense.Licensed(licenseType, false);
        LicenseCheckComplete = true;
      }
      catch (ApplicationException ex)
      {
        MessageBox.Show(ex.Message, EncodedStrings.Get(11810), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        Close();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ((ISupportInitialize) buttonPanel).BeginInit();
      panelContent.SuspendLayout();
      SuspendLayout();
      buttonPanel.Location = new System.Drawing.Point(0, 108);
      buttonPanel.Padding = new Padding(10, 11, 10, 11);
      buttonPanel.Size = new Size(587, 48);
      mainPanel.Location = new System.Drawing.Point(0, 11);
      mainPanel.Padding = new Padding(10, 0, 10, 11);
      mainPanel.Size = new Size(587, 96);
      panelContent.Location = new System.Drawing.Point(5, 77);
      panelContent.Padding = new Padding(0, 11, 0, 0);
      panelContent.Size = new Size(587, 156);
      discoverabilityPanel.Size = new Size(587, 42);
      AutoScaleMode = AutoScaleMode.None;
      ClientSize = new Size(597, 238);
      Name = EncodedStrings.Get(11832);
      Text = EncodedStrings.Get(11832);
      Load += new EventHandler(BaseLicensedForm_Load);
      ((ISupportInitialize) buttonPanel).EndInit();
      panelContent.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
