/*
 * Edits the add-on's general settings held in one QUAVONEXSetting record. The constructor fetches
 * that record and copies its values into the controls. Save checks the port and writes every
 * control back into the same record before calling Update. Both the Save and the Test email
 * buttons go through Save, so sending a test also stores the options. Any exception from saving or
 * sending is shown through Utils.Alert, and the dialog stays open. The controls are built in code
 * by Row, which stacks label and control pairs inside the two group boxes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Net.Mail;
using System.Windows.Forms;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// General options of the add-on: the logging folder and tracing, and the email server the automation results
    /// and queued emails are sent through (QUAVONEXSetting). The subject is only used by the test email.
    /// </summary>
    public class OptionsForm : BaseLicensedForm
    {
        /// <summary>
        /// Fetched once in the constructor; Save changes and updates this same instance rather than
        /// fetching the record again.
        /// </summary>
        private readonly QUAVONEXSetting settings;
        private IContainer components;
        private Sage.Common.Controls.Button m_btnSave;
        private Sage.Common.Controls.Button m_btnTest;
        private Sage.Common.Controls.Button m_btnCancel;
        private Sage.Common.Controls.GroupBox _gbLogging;
        private Sage.Common.Controls.GroupBox _gbEmail;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbLoggingFolder;
        private Sage.Common.Controls.CheckBox _cbTracing;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbSmtpServer;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbSmtpPort;
        private Sage.Common.Controls.CheckBox _cbSmtpSsl;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbSmtpUser;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbSmtpPassword;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbFromName;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbFromAddress;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbResultsAddress;
        private Sage.ObjectStore.Controls.MaskedTextBox _tbSubject;
        private Sage.Common.Controls.CheckBox _cbQueueEmails;

        public OptionsForm()
        {
            InitializeComponent();

            settings = QUAVONEXSettings.Fetch();
            _tbLoggingFolder.Text = settings.LoggingFolder;
            _cbTracing.Checked = settings.TracingEnabled;
            _tbSmtpServer.Text = settings.EmailServer;
            // A stored port of 0 is shown as 25, so saving without touching the box stores 25.
            _tbSmtpPort.Text = settings.EmailPort == 0 ? "25" : settings.EmailPort.ToString();
            _cbSmtpSsl.Checked = settings.EmailSSL;
            _tbSmtpUser.Text = settings.EmailUsername;
            _tbSmtpPassword.Text = settings.EmailPassword;
            _tbResultsAddress.Text = settings.AutomationErrorEmails;
            _cbQueueEmails.Checked = settings.EmailQueueing;
            // The sender is stored as one MailAddress string; parsing it here splits it back into
            // the display name and address boxes that Save later joins.
            if (!string.IsNullOrEmpty(settings.EmailSender))
            {
                MailAddress sender = new MailAddress(settings.EmailSender);
                _tbFromName.Text = sender.DisplayName;
                _tbFromAddress.Text = sender.Address;
            }
        }

        private void Save()
        {
            // The port is checked before any setting is assigned; the DataException reaches the
            // button handlers, which show it through Utils.Alert.
            if (!int.TryParse(_tbSmtpPort.Text, out int port))
                throw new DataException("The SMTP port must be a number");

            settings.LoggingFolder = _tbLoggingFolder.Text;
            settings.TracingEnabled = _cbTracing.Checked;
            settings.EmailServer = _tbSmtpServer.Text;
            settings.EmailPort = port;
            settings.EmailSSL = _cbSmtpSsl.Checked;
            settings.EmailUsername = _tbSmtpUser.Text;
            settings.EmailPassword = _tbSmtpPassword.Text;
            // An empty From address stores an empty sender and ignores the name; otherwise name
            // and address are joined into the single string the constructor parses, and an address
            // MailAddress rejects throws before Update runs.
            settings.EmailSender = string.IsNullOrEmpty(_tbFromAddress.Text) ? string.Empty : new MailAddress(_tbFromAddress.Text, _tbFromName.Text).ToString();
            settings.AutomationErrorEmails = _tbResultsAddress.Text;
            settings.EmailQueueing = _cbQueueEmails.Checked;
            settings.Update();
        }

        private void m_btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                Save();
                // RegenerateWarning returns null when there is nothing to warn about, and then the
                // plain confirmation is shown instead; setting DialogResult closes the dialog.
                MessageBox.Show(AddonSession.RegenerateWarning() ?? "Options saved.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void m_btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                // Saving first makes the test use the server settings on screen, and they stay
                // saved even if the send then fails.
                Save();
                // The results box may list several recipients separated by commas or semicolons;
                // empty entries are dropped, so "a;;b" gives two recipients.
                Utils.SendEmail(_tbResultsAddress.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries), _tbSubject.Text, "This is a test email from the Draroro options screen.");
                MessageBox.Show("Test email sent to " + _tbResultsAddress.Text + ".", "Options", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void m_btnCancel_Click(object sender, EventArgs e) => DialogResult = DialogResult.Cancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Adds a labelled control on the next row of a group box.</summary>
        private static T Row<T>(Control group, string caption, string name, T control) where T : Control
        {
            // Every earlier row added two controls, a label and its control, so Controls.Count / 2
            // is the number of rows above; the third row in a group has Count 4 and so top = 22 +
            // 2 * 26 = 74.
            int top = 22 + group.Controls.Count / 2 * 26;
            group.Controls.Add(new Sage.Common.Controls.Label { Text = caption, Location = new Point(12, top + 3), Size = new Size(120, 18), Font = group.Font });
            control.Name = name;
            control.Location = new Point(140, top);
            // Check boxes get only the width of their box; every other control gets 300.
            control.Size = new Size(control is CheckBox ? 20 : 300, 20);
            group.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The email group docks Fill and is added before the logging group, which docks Top;
        /// WinForms docks the last added control first, so Logging takes the top strip and Email
        /// fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            m_btnSave = new Sage.Common.Controls.Button { Name = "m_btnSave", Text = "Save", Size = new Size(65, 26), Type = Sage.Common.Controls.ButtonType.OKButton };
            m_btnTest = new Sage.Common.Controls.Button { Name = "m_btnTest", Text = "Test email", Size = new Size(80, 26) };
            m_btnCancel = new Sage.Common.Controls.Button { Name = "m_btnCancel", Text = "Cancel", Size = new Size(65, 26), Type = Sage.Common.Controls.ButtonType.CancelButton, Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Far };
            _gbLogging = new Sage.Common.Controls.GroupBox { Name = "_gbLogging", Text = "Logging", Dock = DockStyle.Top, Height = 78, Font = new Font("Microsoft Sans Serif", 8.25F) };
            _gbEmail = new Sage.Common.Controls.GroupBox { Name = "_gbEmail", Text = "Email", Dock = DockStyle.Fill, Font = new Font("Microsoft Sans Serif", 8.25F) };
            ((ISupportInitialize)buttonPanel).BeginInit();
            SuspendLayout();

            _tbLoggingFolder = Row(_gbLogging, "Logging folder", "_tbLoggingFolder", new Sage.ObjectStore.Controls.MaskedTextBox());
            _cbTracing = Row(_gbLogging, "Tracing", "_cbTracing", new Sage.Common.Controls.CheckBox());
            _tbSmtpServer = Row(_gbEmail, "SMTP server", "_tbSmtpServer", new Sage.ObjectStore.Controls.MaskedTextBox());
            _tbSmtpPort = Row(_gbEmail, "SMTP port", "_tbSmtpPort", new Sage.ObjectStore.Controls.MaskedTextBox());
            _cbSmtpSsl = Row(_gbEmail, "Use SSL", "_cbSmtpSsl", new Sage.Common.Controls.CheckBox());
            _tbSmtpUser = Row(_gbEmail, "User name", "_tbSmtpUser", new Sage.ObjectStore.Controls.MaskedTextBox());
            _tbSmtpPassword = Row(_gbEmail, "Password", "_tbSmtpPassword", new Sage.ObjectStore.Controls.MaskedTextBox { UseSystemPasswordChar = true });
            _tbFromName = Row(_gbEmail, "From name", "_tbFromName", new Sage.ObjectStore.Controls.MaskedTextBox());
            _tbFromAddress = Row(_gbEmail, "From address", "_tbFromAddress", new Sage.ObjectStore.Controls.MaskedTextBox());
            _tbResultsAddress = Row(_gbEmail, "Results to", "_tbResultsAddress", new Sage.ObjectStore.Controls.MaskedTextBox());
            _tbSubject = Row(_gbEmail, "Test subject", "_tbSubject", new Sage.ObjectStore.Controls.MaskedTextBox { Text = "Draroro test email" });
            _cbQueueEmails = Row(_gbEmail, "Queue emails", "_cbQueueEmails", new Sage.Common.Controls.CheckBox());

            m_btnSave.Click += m_btnSave_Click;
            m_btnTest.Click += m_btnTest_Click;
            m_btnCancel.Click += m_btnCancel_Click;
            buttonPanel.Controls.Add(m_btnCancel);
            buttonPanel.Controls.Add(m_btnTest);
            buttonPanel.Controls.Add(m_btnSave);
            mainPanel.Controls.Add(_gbEmail);
            mainPanel.Controls.Add(_gbLogging);

            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(500, 480);
            Name = "OptionsForm";
            Text = "Options";
            ((ISupportInitialize)buttonPanel).EndInit();
            ResumeLayout(false);
        }
    }
}
