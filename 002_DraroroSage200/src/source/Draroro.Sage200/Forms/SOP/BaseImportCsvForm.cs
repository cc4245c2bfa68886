/*
 * Gives the SOP CSV import screens their shared form. Each subclass passes its texts to the
 * constructor, supplies a coordinator for the chosen file, and can add extra option controls. On
 * Import, the form checks that the file exists, runs the coordinator through the base form's
 * runner, and then shows a success message or a warning followed by the list of failed rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sage.Common.Controls;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Button = Sage.Common.Controls.Button;
using GroupBox = Sage.Common.Controls.GroupBox;
using Label = Sage.Common.Controls.Label;
using MaskedTextBox = Sage.ObjectStore.Controls.MaskedTextBox;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Imports a CSV file through the coordinator of the screen that derives from it and lists the rows it could not
    /// import; the SOP import screens differ only in their texts, their coordinator and any option they add.
    /// </summary>
    public abstract class BaseImportCsvForm : BaseLicensedForm
    {
        private System.ComponentModel.IContainer components;
        private Button _button;
        private Button _buttonClose;
        private Button _buttonBrowse;
        private GroupBox _groupBox;
        private Label _labelFilename;
        private Label _labelHelp;
        private MaskedTextBox _tbfImportFilename;
        private OpenFileDialog _openFileDialog;
        private readonly string _fileDescription;
        private readonly string _failedMessage;
        private readonly string _successMessage;

        /// <summary>
        /// The form asks for a site-specific license. InitializeComponent has to run first, because
        /// the help label does not exist until it has run.
        /// </summary>
        protected BaseImportCsvForm(string FileDescription, string HelpText, string FailedMessage, string SuccessMessage) : base(LicenseTypeEnum.SiteSpecific)
        {
            InitializeComponent();
            _fileDescription = FileDescription;
            _labelHelp.Text = HelpText;
            _failedMessage = FailedMessage;
            _successMessage = SuccessMessage;
        }

        /// <summary>The coordinator that imports the file.</summary>
        protected abstract ProgressCoordinator CreateCoordinator(string Filename);

        /// <summary>Adds an option of the import below the help text.</summary>
        protected void AddOption(Control Option) => _groupBox.Controls.Add(Option);

        /// <summary>
        /// Turns off Import, Close and the whole file group while an import runs, including any
        /// options added with AddOption.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            _button.Enabled = !busy;
            _buttonClose.Enabled = !busy;
            _groupBox.Enabled = !busy;
        }

        private void _buttonBrowse_Click(object sender, EventArgs e)
        {
            if (_openFileDialog.ShowDialog() == DialogResult.OK)
                _tbfImportFilename.Text = _openFileDialog.FileName;
        }

        private void _buttonClose_Click(object sender, EventArgs e) => Close();

        /// <summary>
        /// An async void handler, so every failure is caught below instead of escaping. The
        /// OperationRunning check ignores clicks made while an import is already running.
        /// </summary>
        private async void _button_Click(object sender, EventArgs e)
        {
            if (OperationRunning)
                return;

            try
            {
                // An empty or missing path also fails this check, and the user gets the same
                // message.
                if (!File.Exists(_tbfImportFilename.Text))
                    throw new DataException("Please select the CSV file of " + _fileDescription + " to import");

                var coordinator = CreateCoordinator(_tbfImportFilename.Text);
                await coordinator.RunAsync(Runner);
                // Errors are read only after RunAsync completes. Any error at all, even one failed
                // row, counts as a failed import.
                List<GenericError> errors = coordinator.Errors;
                if (errors.Count > 0)
                {
                    MessageBox.Show(_failedMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    using (var errorListForm = new GenericErrorListForm(errors))
                        errorListForm.ShowDialog();
                }
                else
                {
                    MessageBox.Show(_successMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls inside the panels the base form provides. Layout is suspended
        /// while the controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            _button = new Button();
            _buttonClose = new Button();
            _buttonBrowse = new Button();
            _groupBox = new GroupBox();
            _labelFilename = new Label();
            _labelHelp = new Label();
            _tbfImportFilename = new MaskedTextBox();
            _openFileDialog = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(buttonPanel)).BeginInit();
            buttonPanel.SuspendLayout();
            mainPanel.SuspendLayout();
            panelContent.SuspendLayout();
            _groupBox.SuspendLayout();
            SuspendLayout();
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(_buttonClose);
            buttonPanel.Controls.Add(_button);
            buttonPanel.Location = new Point(0, 156);
            buttonPanel.Size = new Size(450, 48);
            // 
            // mainPanel
            // 
            mainPanel.Controls.Add(_groupBox);
            mainPanel.Size = new Size(450, 144);
            // 
            // panelContent
            // 
            panelContent.Location = new Point(5, 77);
            panelContent.Size = new Size(450, 204);
            // 
            // _button
            // 
            _button.Location = new Point(10, 11);
            _button.Name = "_button";
            _button.Size = new Size(65, 26);
            _button.TabIndex = 0;
            _button.Text = "&Import";
            _button.Type = ButtonType.Default;
            _button.UseVisualStyleBackColor = true;
            _button.Click += new EventHandler(_button_Click);
            // 
            // _buttonClose
            // 
            _buttonClose.Alignment = ButtonAlignmentInContainer.Right;
            _buttonClose.ControlAlignment = ControlAlignmentInContainer.Right;
            _buttonClose.Location = new Point(375, 11);
            _buttonClose.Name = "_buttonClose";
            _buttonClose.Size = new Size(65, 26);
            _buttonClose.TabIndex = 1;
            _buttonClose.Text = "&Close";
            _buttonClose.Type = ButtonType.Close;
            _buttonClose.UseVisualStyleBackColor = true;
            _buttonClose.Click += new EventHandler(_buttonClose_Click);
            // 
            // _groupBox
            // 
            _groupBox.Controls.Add(_labelFilename);
            _groupBox.Controls.Add(_tbfImportFilename);
            _groupBox.Controls.Add(_buttonBrowse);
            _groupBox.Controls.Add(_labelHelp);
            _groupBox.Dock = DockStyle.Fill;
            _groupBox.Name = "_groupBox";
            _groupBox.TabIndex = 0;
            _groupBox.TabStop = false;
            // 
            // _labelFilename
            // 
            _labelFilename.Location = new Point(20, 30);
            _labelFilename.Name = "_labelFilename";
            _labelFilename.Size = new Size(70, 14);
            _labelFilename.Text = "CSV file:";
            // 
            // _tbfImportFilename
            // 
            _tbfImportFilename.Location = new Point(95, 27);
            _tbfImportFilename.Name = "_tbfImportFilename";
            _tbfImportFilename.Size = new Size(260, 20);
            _tbfImportFilename.TabIndex = 1;
            // 
            // _buttonBrowse
            // 
            _buttonBrowse.Location = new Point(360, 25);
            _buttonBrowse.Name = "_buttonBrowse";
            _buttonBrowse.Size = new Size(65, 24);
            _buttonBrowse.TabIndex = 2;
            _buttonBrowse.Text = "&Browse...";
            _buttonBrowse.UseVisualStyleBackColor = true;
            _buttonBrowse.Click += new EventHandler(_buttonBrowse_Click);
            // 
            // _labelHelp
            // 
            _labelHelp.Location = new Point(20, 60);
            _labelHelp.Name = "_labelHelp";
            _labelHelp.Size = new Size(400, 60);
            // 
            // _openFileDialog
            // 
            _openFileDialog.Filter = "CSV Files|*.csv|All|*.*";
            // 
            // BaseImportCsvForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(460, 286);
            ((System.ComponentModel.ISupportInitialize)(buttonPanel)).EndInit();
            buttonPanel.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
            panelContent.ResumeLayout(false);
            _groupBox.ResumeLayout(false);
            _groupBox.PerformLayout();
            ResumeLayout(false);
        }
    }
}
