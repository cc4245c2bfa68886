// Stands in for Sage 200's ProgressHelper: a progress window while a long job runs inside the desktop's message
// loop; outside one (automation console, API, tests) it only counts.
using System;
using System.Windows.Forms;

namespace Sage.Accounting
{
    public class ProgressHelper : IDisposable
    {
        private readonly ProgressBar _bar;
        private readonly Label _label;

        public ProgressHelper()
        {
            if (!System.Windows.Forms.Application.MessageLoop) return;
            Form form = new Form { Text = "Progress", Width = 420, Height = 110, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ControlBox = false };
            _label = new Label { Dock = DockStyle.Top, Height = 30 };
            _bar = new ProgressBar { Dock = DockStyle.Bottom };
            form.Controls.Add(_label);
            form.Controls.Add(_bar);
            ProgressIndicator = form;
        }

        /// <summary>The progress window (a Form), or null when there is no desktop message loop.</summary>
        public object ProgressIndicator { get; }

        public int Total { get; private set; }
        public int Done { get; private set; }
        public string Message { get; private set; }

        public void ShowProgressIndicator(int total, string message)
        {
            Total = total;
            Done = 0;
            Message = message;
            if (_bar == null) return;
            _bar.Maximum = Math.Max(total, 1);
            _bar.Value = 0;
            _label.Text = message;
            ((Form)ProgressIndicator).Show();
            System.Windows.Forms.Application.DoEvents();
        }

        public void UpdateProgressIndicator(string message)
        {
            Message = message;
            if (_label == null) return;
            _label.Text = message;
            System.Windows.Forms.Application.DoEvents();
        }

        public void IncrementProgressIndicator()
        {
            Done++;
            if (_bar == null) return;
            _bar.Value = Math.Min(Done, _bar.Maximum);
            System.Windows.Forms.Application.DoEvents();
        }

        public void Dispose() => (ProgressIndicator as Form)?.Dispose();
    }
}
