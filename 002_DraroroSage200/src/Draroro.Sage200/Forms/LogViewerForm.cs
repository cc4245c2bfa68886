using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms;

/// <summary>
/// Simple form that lists log entries (timestamp, level and message), with a Copy
/// button that puts the listed entries onto the clipboard and a Close button.
/// Call <see cref="Attach"/> to start receiving entries from <see cref="LogListenerTarget"/>;
/// the form detaches in <see cref="OnFormClosed"/>.
/// </summary>
public class LogViewerForm : Sage.MMS.BaseForm
{
    private const int TIMER_INTERVAL_MS = 100;
    private bool _attached;
    /// NLog calls back on a worker thread, so entries are queued and drained onto the UI thread.
    private readonly Action<NLog.LogEventInfo> _logEntryHandler;
    private readonly object _syncRoot = new object();
    private List<LogEntry> _pendingEntries = new List<LogEntry>();

    /// Drains the pending queue into the ListView on the UI thread.
    private readonly System.Windows.Forms.Timer _drainTimer;

    /// <summary>Total entries at Error or Fatal level added to the list since construction or <see cref="Clear"/>. UI thread only.</summary>
    public int Errors { get; private set; }

    /// <summary>Total entries at Warn level added to the list since construction or <see cref="Clear"/>. UI thread only.</summary>
    public int Warnings { get; private set; }

    /// <summary>
    /// Build a new viewer. <paramref name="Caption"/>, when given, replaces the default window title.
    /// </summary>
    public LogViewerForm(string Caption)
    {
        InitializeComponent();
        Icon = Draroro.Sage200.Properties.Resources.Draroro_32x32;

        if (!string.IsNullOrWhiteSpace(Caption))
            Text = Caption;

        _logEntryHandler = OnLogEntry;

        // Double-buffer the ListView (DoubleBuffered is protected, so we sneak past via reflection).
        PropertyInfo? doubleBufferProp = typeof (System.Windows.Forms.ListView).GetProperty ("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
        doubleBufferProp?.SetValue (mLogListView, true, null);

        _drainTimer = new System.Windows.Forms.Timer { Interval = TIMER_INTERVAL_MS };
        _drainTimer.Tick += (s, e) => DrainQueue();
    }

    /// <summary>Begin listening for log emissions. Idempotent.</summary>
    public void Attach()
    {
        if (_attached)
            return;

        LogListenerTarget.EnsureInstalled ();
        LogListenerTarget.EntryLogged += _logEntryHandler;
        _attached = true;
        _drainTimer.Start();
    }

    /// <summary>Stop listening for log emissions. Idempotent. Called from <see cref="OnFormClosed"/>.</summary>
    public void Detach()
    {
        if (!_attached)
            return;

        LogListenerTarget.EntryLogged -= _logEntryHandler;
        _attached = false;
        _drainTimer.Stop();
        DrainQueue();
    }

    /// <summary>Remove every entry from the list and queue. UI thread only.</summary>
    public void Clear()
    {
        lock (_syncRoot)
        {
            _pendingEntries.Clear();
        }

        mLogListView.Items.Clear();
        Errors = 0;
        Warnings = 0;
    }

    /// <summary>Worker-thread safe: appends to the queue under a lock; the timer drains onto the UI thread.</summary>
    public void Append(DateTime Time, string Level, string Message)
    {
        if (IsDisposed)
            return;

        lock (_syncRoot)
        {
            _pendingEntries.Add (new LogEntry { Time = Time, Level = Level, Message = Message });
        }
    }

    /// <summary>Swap the pending list and add the swapped batch onto the UI thread.</summary>
    private void DrainQueue()
    {
        if (IsDisposed)
            return;

        if (InvokeRequired)
        {
            Invoke (new Action (DrainQueue));
            return;
        }

        List<LogEntry> drained;

        lock (_syncRoot)
        {
            if (_pendingEntries.Count == 0)
                return;

            drained = _pendingEntries;
            _pendingEntries = new List<LogEntry>();
        }

        // BeginUpdate / EndUpdate batch the WM_SETREDRAW calls so a 50-line batch
        // repaints once instead of once per item.
        mLogListView.BeginUpdate();

        try
        {
            ListViewItem? last = null;

            foreach (LogEntry entry in drained)
            {
                ListViewItem item = new ListViewItem (new string[] {entry.Time.ToString ("HH:mm:ss.fff"), entry.Level, entry.Message});

                // Colour by level so errors and warnings jump out without the user reading every line.
                if (string.Equals (entry.Level, LogLevelName.Error, StringComparison.OrdinalIgnoreCase) || string.Equals (entry.Level, LogLevelName.Fatal, StringComparison.OrdinalIgnoreCase))
                {
                    item.ForeColor = Color.Firebrick;
                    Errors++;
                }
                else if (string.Equals (entry.Level, LogLevelName.Warn, StringComparison.OrdinalIgnoreCase))
                {
                    item.ForeColor = Color.DarkOrange;
                    Warnings++;
                }

                mLogListView.Items.Add (item);
                last = item;
            }

            // Keep the most recent entry visible so the user sees the action they just took.
            last?.EnsureVisible ();
        }
        finally
        {
            mLogListView.EndUpdate();
        }
    }

    /// <summary>NLog entry handler. Runs on the worker thread; normalise Utc to Local then hand off to <see cref="Append"/>.</summary>
    private void OnLogEntry(NLog.LogEventInfo entry)
    {
        DateTime localTime = entry.TimeStamp.Kind switch
        {
            DateTimeKind.Utc => entry.TimeStamp.ToLocalTime (),
            _ => entry.TimeStamp,
        };

        Append (localTime, entry.Level.Name, entry.FormattedMessage);
    }

    /// <summary>Tab-separated rows onto the clipboard.</summary>
    private void OnCopy(object sender, EventArgs e)
    {
        try
        {
            var sb = new StringBuilder ();

            foreach (ListViewItem item in mLogListView.Items)
                sb.AppendLine (item.SubItems[0].Text + "\t" + item.SubItems[1].Text + "\t" + item.SubItems[2].Text);

            if (sb.Length > 0)
                Clipboard.SetText (sb.ToString ());
        }
        catch (Exception exc)
        {
            Utils.Alert (exc);
        }
    }

    /// <summary>Close button.</summary>
    private void OnClose(object sender, EventArgs e) => Close ();

    /// <summary>Tear down listener wiring and dispose the drain timer.</summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        Detach ();
        _drainTimer.Dispose ();
        base.OnFormClosed (e);
    }

    /// <summary>Standard <c>IDisposable</c> hook for the designer container.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose (disposing);
    }

    private System.ComponentModel.IContainer components;
    private Sage.Common.Controls.Button mCopyButton;
    private Sage.Common.Controls.Button mCloseButton;
    private Sage.Common.Controls.GroupBox mLogGroupBox;
    private System.Windows.Forms.ListView mLogListView;
    private System.Windows.Forms.ColumnHeader mTimeColumn;
    private System.Windows.Forms.ColumnHeader mLevelColumn;
    private System.Windows.Forms.ColumnHeader mMessageColumn;

    private void InitializeComponent()
    {
        this.mCopyButton = new Sage.Common.Controls.Button();
        this.mCloseButton = new Sage.Common.Controls.Button();
        this.mLogGroupBox = new Sage.Common.Controls.GroupBox();
        this.mLogListView = new System.Windows.Forms.ListView();
        this.mTimeColumn = new System.Windows.Forms.ColumnHeader();
        this.mLevelColumn = new System.Windows.Forms.ColumnHeader();
        this.mMessageColumn = new System.Windows.Forms.ColumnHeader();
        ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
        this.buttonPanel.SuspendLayout();
        this.mainPanel.SuspendLayout();
        this.panelContent.SuspendLayout();
        this.mLogGroupBox.SuspendLayout();
        this.SuspendLayout();
        //
        // buttonPanel
        //
        this.buttonPanel.Controls.Add(this.mCopyButton);
        this.buttonPanel.Controls.Add(this.mCloseButton);
        this.buttonPanel.Location = new System.Drawing.Point(0, 410);
        this.buttonPanel.Margin = new System.Windows.Forms.Padding(4);
        this.buttonPanel.Padding = new System.Windows.Forms.Padding(15, 14, 15, 14);
        this.buttonPanel.Size = new System.Drawing.Size(900, 54);
        //
        // mainPanel
        //
        this.mainPanel.Controls.Add(this.mLogGroupBox);
        this.mainPanel.Location = new System.Drawing.Point(0, 14);
        this.mainPanel.Margin = new System.Windows.Forms.Padding(4);
        this.mainPanel.Padding = new System.Windows.Forms.Padding(15, 0, 15, 14);
        this.mainPanel.Size = new System.Drawing.Size(900, 395);
        //
        // panelContent
        //
        this.panelContent.Location = new System.Drawing.Point(5, 92);
        this.panelContent.Margin = new System.Windows.Forms.Padding(4);
        this.panelContent.Padding = new System.Windows.Forms.Padding(0, 14, 0, 0);
        this.panelContent.Size = new System.Drawing.Size(900, 464);
        //
        // discoverabilityPanel
        //
        this.discoverabilityPanel.Margin = new System.Windows.Forms.Padding(4);
        this.discoverabilityPanel.Padding = new System.Windows.Forms.Padding(0, 14, 15, 14);
        this.discoverabilityPanel.Size = new System.Drawing.Size(900, 57);
        //
        // mCopyButton
        //
        this.mCopyButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mCopyButton.Location = new System.Drawing.Point(15, 14);
        this.mCopyButton.Margin = new System.Windows.Forms.Padding(4);
        this.mCopyButton.Name = "mCopyButton";
        this.mCopyButton.Size = new System.Drawing.Size(65, 26);
        this.mCopyButton.TabIndex = 0;
        this.mCopyButton.Text = "Copy";
        this.mCopyButton.ToolTipText = "Copy the log entries to the clipboard";
        this.mCopyButton.UseVisualStyleBackColor = true;
        this.mCopyButton.Click += new System.EventHandler(this.OnCopy);
        //
        // mCloseButton
        //
        this.mCloseButton.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
        this.mCloseButton.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
        this.mCloseButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mCloseButton.Location = new System.Drawing.Point(820, 14);
        this.mCloseButton.Margin = new System.Windows.Forms.Padding(4);
        this.mCloseButton.Name = "mCloseButton";
        this.mCloseButton.Size = new System.Drawing.Size(65, 26);
        this.mCloseButton.TabIndex = 1;
        this.mCloseButton.Text = "Close";
        this.mCloseButton.ToolTipText = "Close this window";
        this.mCloseButton.Type = Sage.Common.Controls.ButtonType.Close;
        this.mCloseButton.UseVisualStyleBackColor = true;
        this.mCloseButton.Click += new System.EventHandler(this.OnClose);
        //
        // mLogGroupBox
        //
        this.mLogGroupBox.Controls.Add(this.mLogListView);
        this.mLogGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mLogGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.mLogGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mLogGroupBox.IgnoreTextFormatting = false;
        this.mLogGroupBox.Location = new System.Drawing.Point(15, 0);
        this.mLogGroupBox.Margin = new System.Windows.Forms.Padding(4);
        this.mLogGroupBox.Name = "mLogGroupBox";
        this.mLogGroupBox.Padding = new System.Windows.Forms.Padding(4);
        this.mLogGroupBox.Size = new System.Drawing.Size(870, 381);
        this.mLogGroupBox.TabIndex = 0;
        this.mLogGroupBox.TabStop = false;
        this.mLogGroupBox.Text = "Log";
        //
        // mLogListView
        //
        this.mLogListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mTimeColumn,
            this.mLevelColumn,
            this.mMessageColumn});
        this.mLogListView.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mLogListView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mLogListView.FullRowSelect = true;
        this.mLogListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.mLogListView.HideSelection = false;
        this.mLogListView.Location = new System.Drawing.Point(4, 17);
        this.mLogListView.Margin = new System.Windows.Forms.Padding(4);
        this.mLogListView.MultiSelect = false;
        this.mLogListView.Name = "mLogListView";
        this.mLogListView.Size = new System.Drawing.Size(862, 360);
        this.mLogListView.TabIndex = 0;
        this.mLogListView.UseCompatibleStateImageBehavior = false;
        this.mLogListView.View = System.Windows.Forms.View.Details;
        //
        // mTimeColumn
        //
        this.mTimeColumn.Text = "Time";
        this.mTimeColumn.Width = 70;
        //
        // mLevelColumn
        //
        this.mLevelColumn.Text = "Level";
        this.mLevelColumn.Width = 55;
        //
        // mMessageColumn
        //
        this.mMessageColumn.Text = "Message";
        this.mMessageColumn.Width = 720;
        //
        // LogViewerForm
        //
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.ClientSize = new System.Drawing.Size(910, 561);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "LogViewerForm";
        this.Text = "Log";
        ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
        this.buttonPanel.ResumeLayout(false);
        this.mainPanel.ResumeLayout(false);
        this.panelContent.ResumeLayout(false);
        this.mLogGroupBox.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>Snapshot of one log entry captured from the worker thread, waiting to be added to the list.</summary>
    private struct LogEntry
    {
        public DateTime Time;
        public string Level;
        public string Message;
    }
}
