/*
 * Shows a borderless, always-on-top window with the Draroro name at the centre of the screen, and
 * closes it two seconds after it first appears.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// The Draroro name shown while the add-on starts; it closes itself after two seconds
    /// </summary>
    public class Splash : Form
    {
        private readonly Timer timer = new Timer { Interval = 2000 };

        public Splash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(300, 100);
            Icon = Properties.Resources.Draroro_32x32;
            Controls.Add(new Label { Text = "Draroro", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI", 16F) });
            // Starting the timer in OnShown rather than here makes the two seconds count from when
            // the window is displayed.
            timer.Tick += (o, e) => Close();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not in a components container, so it is disposed here with the form.
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
