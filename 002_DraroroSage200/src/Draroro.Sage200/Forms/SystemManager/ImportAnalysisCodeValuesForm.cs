/*
 * Dialog that imports analysis code values from a CSV file the user picks, and it takes one of two
 * paths depending on whether an AnalysisCode was passed in. With a code, static helpers of
 * ImportAnalysisCodeValuesCoordinator parse the file and apply it to the given value collection,
 * and the outcome is kept in Result for the caller. Without a code, a coordinator instance runs
 * the import asynchronously through the form's Runner and reports its Summary and Errors. The
 * optional ValueImportContext sets both the hint label and the CSV template header. A successful
 * import sets DialogResult to OK, while errors or declined confirmations leave the dialog open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using Sage.Accounting.Common;
using Sage.Common.Controls;
using Draroro.Sage200.Common.Extensions;
using Draroro.Sage200.Coordinators.SystemManager;
using static Draroro.Sage200.Extensions;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using AnalysisCode = Sage.Accounting.Common.AnalysisCode;
using TextBox = Sage.ObjectStore.Controls.MaskedTextBox;
using Utils = Draroro.Sage200.Utils;
using static Draroro.Sage200.Coordinators.SystemManager.ImportAnalysisCodeValuesCoordinator;

namespace Draroro.Sage200.Forms.SystemManager
{
    public class ImportAnalysisCodeValuesForm : BaseLicensedForm
    {
        /// <summary>
        /// Set only by the code-based path once values have been applied; it stays null when the
        /// parameterless constructor is used or when that path stops early.
        /// </summary>
        public ValuesResult Result { get; private set; }

        /// <summary>
        /// Null only when the parameterless constructor is used; OnImport and OnDownloadTemplate
        /// test it to choose between the per-code path and the coordinator.
        /// </summary>
        private readonly AnalysisCode code;
        private readonly AnalysisCodeValueCollection values;
        /// <summary>
        /// May be null. A null context, a context with a ParentCode and a context without one each
        /// select a different label text and template header.
        /// </summary>
        private readonly ValueImportContext context;

        private IContainer components;
        private Sage.Common.Controls.Button downloadCsvTemplateButton;
        private Sage.Common.Controls.Button importButton;
        private Sage.Common.Controls.Button cancelButton;
        private Sage.Common.Controls.GroupBox settingsGroupBox;
        private Sage.Common.Controls.Label fileNameLabel;
        private Sage.ObjectStore.Controls.MaskedTextBox fileNameTextBox;
        private Sage.Common.Controls.Button browseButton;
        private Sage.Common.Controls.RadioButton replaceRadio;
        private Sage.Common.Controls.RadioButton mergeRadio;
        private Sage.Common.Controls.CheckBox createMissingCodesCheckBox;
        private Sage.Common.Controls.Label parentCodeLabel;
        private SaveFileDialog downloadFileDialog;

        public ImportAnalysisCodeValuesForm()
        {
            InitializeComponent();
        }

        public ImportAnalysisCodeValuesForm(AnalysisCode Code, AnalysisCodeValueCollection Values)
            : this(Code, Values, null) { }

        /// <summary>
        /// Chains to the parameterless constructor so that InitializeComponent has created the
        /// controls before the label and checkbox are set below. The checkbox is hidden here, so it
        /// only shows on the coordinator path.
        /// </summary>
        public ImportAnalysisCodeValuesForm(AnalysisCode Code, AnalysisCodeValueCollection Values, ValueImportContext Context) : this()
        {
            code = Code;
            values = Values;
            context = Context;

            Text = "Import " + Code.Name;
            createMissingCodesCheckBox.Visible = false;

            // The first pattern needs a non-null context with a non-null ParentCode, the second
            // catches any other non-null context, and default covers null. The order matters
            // because the second pattern would also match everything the first one does.
            switch (context)
            {
                case ValueImportContext { ParentCode: { } }:
                    parentCodeLabel.Text = "Imported values will be added within the selected " + context.ParentCode.Name + " analysis code.";
                    break;
                case ValueImportContext _:
                    parentCodeLabel.Text = "Linked values will be created within the selected analysis code, relative to the link type of the current transaction.";
                    break;
                default:
                    parentCodeLabel.Text = "Imported values will be created as master values within the selected analysis code.";
                    break;
            }
        }

        /// <summary>
        /// Disables every input while busy, Cancel included, so the file name and options cannot
        /// change during an import.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            fileNameTextBox.Enabled = !busy;
            browseButton.Enabled = !busy;
            replaceRadio.Enabled = !busy;
            mergeRadio.Enabled = !busy;
            createMissingCodesCheckBox.Enabled = !busy;
            downloadCsvTemplateButton.Enabled = !busy;
            importButton.Enabled = !busy;
            cancelButton.Enabled = !busy;
        }

        private async void OnImport(object sender, EventArgs e)
        {
            // Ignores clicks while an operation is already running, so a second async import
            // cannot start on top of the first.
            if (OperationRunning) return;

            try
            {
                // The DataException lands in the catch below and is shown through Utils.Alert
                // instead of escaping the async void handler.
                if (string.IsNullOrEmpty(fileNameTextBox.Text))
                    throw new DataException(Resources.ExceptionNoFileSelected);

                if (code != null)
                {
                    ProcessValueRows();
                    return;
                }

                // Merge asks for confirmation with No as the default button; any answer other than
                // Yes aborts before the coordinator is built.
                if (mergeRadio.Checked && MessageBox.Show(this, Resources.QuestionForceCreationRetroactively, Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

                var coordinator = new ImportAnalysisCodeValuesCoordinator(fileNameTextBox.Text, mergeRadio.Checked, createMissingCodesCheckBox.Checked);
                await coordinator.RunAsync(Runner);

                var errors = coordinator.Errors;
                // When there are errors the dialog stays open so the user can correct the file and
                // retry; only a run without errors sets OK.
                if (errors.Count > 0)
                {
                    MessageBox.Show(this, coordinator.Summary + Resources.MessageBoxErrorsOccurred, Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    using (var dialog = new GenericErrorListForm(Resources.FormTitleImportErrors, errors))
                        dialog.ShowDialog();
                }
                else
                {
                    MessageBox.Show(this, coordinator.Summary, Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Parses the whole file first and applies nothing if any row fails, so a bad file never
        /// partly changes the value collection. ApplyValueRows receives the merge flag and the
        /// context, and its ValuesResult is formatted into the closing message.
        /// </summary>
        private void ProcessValueRows()
        {
            var errors = new List<GenericError>();
            var result = ParseValueRows(fileNameTextBox.Text, code.Name, context, errors);
            if (errors.Count > 0)
            {
                MessageBox.Show(string.Format(Resources.ExceptionInvalidValuesFileContent, errors.Count), Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                using (var dialog = new GenericErrorListForm(Resources.FormTitleImportErrors, errors))
                    dialog.ShowDialog();
                return;
            }

            // In merge mode the user must confirm, with No as the default; declining returns
            // without applying any rows.
            if (mergeRadio.Checked) if (MessageBox.Show(string.Format(Resources.QuestionDeleteAllValues, code.Name), Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            Result = ApplyValueRows(code, values, result, mergeRadio.Checked, context);
            MessageBox.Show(string.Format(Resources.MessageBoxValueImportResult, Result), Resources.MessageBoxImportAnalysisCodes, MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
        }

        private void OnDownloadTemplate(object sender, EventArgs e)
        {
            try
            {
                var result = downloadFileDialog.ShowDialog();
                if (result != DialogResult.OK) return;

                // Header cases: with no code or no context the header is code,name; a context with
                // a ParentCode gives code,parentCode,name; a context without one gives code,extId.
                // Only the header line is written, with no data rows.
                var header = "code,name";
                if (code != null)
                {
                    if (context != null)
                    {
                        if (context.ParentCode != null)
                        {
                            header = "code,parentCode,name";
                        }
                        else
                        {
                            header = "code,extId";
                        }
                    }
                }

                File.WriteAllText(downloadFileDialog.FileName, header, System.Text.Encoding.UTF8);
                // Opens the folder that holds the saved template so the user can find it.
                Process.Start(Path.GetDirectoryName(downloadFileDialog.FileName));
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void OnBrowse(object sender, EventArgs e)
        {
            var filter = new CommonFileDialogFilter();
            filter.Extensions.Add(CsvFileExtension);
            filter.DisplayName = CsvFileExtensionText;
            filter.ShowExtensions = true;

            // When the Common File Dialog is not supported on the platform, the button does
            // nothing and the path has to be typed in.
            if (CommonFileDialog.IsPlatformSupported)
            {
                var browser = new CommonOpenFileDialog
                {
                    EnsureReadOnly = true,
                    IsFolderPicker = false,
                    AllowNonFileSystemItems = false,
                    Multiselect = false
                };
                browser.Filters.Add(filter);
                browser.Title = Resources.FormTitleImportAnalysisCodeValues;

                // Cancelling the dialog leaves the current file name unchanged.
                if (browser.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    fileNameTextBox.Text = browser.FileName;
                }
            }
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form and leaves Result untouched.
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout that also wires the Click handlers. replaceRadio starts checked, so
        /// merge stays off until the user picks it.
        /// </summary>
        private void InitializeComponent()
        {
            downloadCsvTemplateButton = new Sage.Common.Controls.Button();
            importButton = new Sage.Common.Controls.Button();
            cancelButton = new Sage.Common.Controls.Button();
            settingsGroupBox = new Sage.Common.Controls.GroupBox();
            fileNameLabel = new Sage.Common.Controls.Label();
            fileNameTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            browseButton = new Sage.Common.Controls.Button();
            replaceRadio = new Sage.Common.Controls.RadioButton();
            mergeRadio = new Sage.Common.Controls.RadioButton();
            createMissingCodesCheckBox = new Sage.Common.Controls.CheckBox();
            parentCodeLabel = new Sage.Common.Controls.Label();
            downloadFileDialog = new SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(buttonPanel)).BeginInit();
            buttonPanel.SuspendLayout();
            mainPanel.SuspendLayout();
            panelContent.SuspendLayout();
            settingsGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(downloadCsvTemplateButton);
            buttonPanel.Controls.Add(importButton);
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Location = new System.Drawing.Point(0, 137);
            buttonPanel.Size = new System.Drawing.Size(554, 48);
            // 
            // mainPanel
            // 
            mainPanel.Controls.Add(settingsGroupBox);
            mainPanel.Size = new System.Drawing.Size(554, 125);
            // 
            // panelContent
            // 
            panelContent.Location = new System.Drawing.Point(5, 77);
            panelContent.Size = new System.Drawing.Size(554, 185);
            // 
            // discoverabilityPanel
            // 
            discoverabilityPanel.Size = new System.Drawing.Size(554, 42);
            // 
            // downloadCsvTemplateButton
            // 
            downloadCsvTemplateButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            downloadCsvTemplateButton.Location = new System.Drawing.Point(10, 11);
            downloadCsvTemplateButton.Name = "downloadCsvTemplateButton";
            downloadCsvTemplateButton.Size = new System.Drawing.Size(65, 26);
            downloadCsvTemplateButton.TabIndex = 0;
            downloadCsvTemplateButton.Text = "Template";
            downloadCsvTemplateButton.Type = Sage.Common.Controls.ButtonType.Help;
            downloadCsvTemplateButton.UseVisualStyleBackColor = true;
            downloadCsvTemplateButton.Click += OnDownloadTemplate;
            // 
            // importButton
            // 
            importButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            importButton.Location = new System.Drawing.Point(85, 11);
            importButton.Name = "importButton";
            importButton.Size = new System.Drawing.Size(65, 26);
            importButton.TabIndex = 1;
            importButton.Text = "Import";
            importButton.ToolTipText = "Import values";
            importButton.UseVisualStyleBackColor = true;
            importButton.Click += OnImport;
            // 
            // cancelButton
            // 
            cancelButton.Alignment = ButtonAlignmentInContainer.Right;
            cancelButton.ControlAlignment = ControlAlignmentInContainer.Right;
            cancelButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cancelButton.Location = new System.Drawing.Point(479, 11);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(65, 26);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Close";
            cancelButton.ToolTipText = "Cancel";
            cancelButton.Type = Sage.Common.Controls.ButtonType.Cancel;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += OnCancel;
            // 
            // settingsGroupBox
            // 
            settingsGroupBox.Controls.Add(fileNameLabel);
            settingsGroupBox.Controls.Add(fileNameTextBox);
            settingsGroupBox.Controls.Add(browseButton);
            settingsGroupBox.Controls.Add(replaceRadio);
            settingsGroupBox.Controls.Add(mergeRadio);
            settingsGroupBox.Controls.Add(createMissingCodesCheckBox);
            settingsGroupBox.Controls.Add(parentCodeLabel);
            settingsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            settingsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            settingsGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            settingsGroupBox.IgnoreTextFormatting = false;
            settingsGroupBox.Location = new System.Drawing.Point(10, 0);
            settingsGroupBox.Name = "groupBox1";
            settingsGroupBox.Size = new System.Drawing.Size(534, 114);
            settingsGroupBox.TabIndex = 0;
            settingsGroupBox.TabStop = false;
            settingsGroupBox.Text = ".ist file";
            // 
            // fileNameLabel
            // 
            fileNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fileNameLabel.IgnoreTextFormatting = false;
            fileNameLabel.Location = new System.Drawing.Point(32, 31);
            fileNameLabel.Name = "istLabel";
            fileNameLabel.Size = new System.Drawing.Size(56, 14);
            fileNameLabel.TabIndex = 0;
            fileNameLabel.Text = "Values File";
            fileNameLabel.ToolTip = "";
            // 
            // fileNameTextBox
            // 
            fileNameTextBox.BackColor = System.Drawing.SystemColors.Window;
            fileNameTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fileNameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            fileNameTextBox.Location = new System.Drawing.Point(96, 28);
            fileNameTextBox.Name = "istTextBox";
            fileNameTextBox.Size = new System.Drawing.Size(376, 20);
            fileNameTextBox.TabIndex = 1;
            // 
            // browseButton
            // 
            browseButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            browseButton.Location = new System.Drawing.Point(478, 27);
            browseButton.Name = "browseButton";
            browseButton.Size = new System.Drawing.Size(23, 23);
            browseButton.TabIndex = 2;
            browseButton.Text = "...";
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += OnBrowse;
            // 
            // replaceRadio
            // 
            replaceRadio.AutoSize = true;
            replaceRadio.Checked = true;
            replaceRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
            replaceRadio.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            replaceRadio.Location = new System.Drawing.Point(96, 57);
            replaceRadio.Name = "replaceRadio";
            replaceRadio.Size = new System.Drawing.Size(156, 19);
            replaceRadio.TabIndex = 3;
            replaceRadio.TabStop = true;
            replaceRadio.Text = "Replace existing values";
            replaceRadio.UseVisualStyleBackColor = true;
            replaceRadio.Value = null;
            // 
            // mergeRadio
            // 
            mergeRadio.AutoSize = true;
            mergeRadio.FlatStyle = System.Windows.Forms.FlatStyle.System;
            mergeRadio.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            mergeRadio.Location = new System.Drawing.Point(96, 80);
            mergeRadio.Name = "mergeRadio";
            mergeRadio.Size = new System.Drawing.Size(303, 19);
            mergeRadio.TabIndex = 4;
            mergeRadio.Text = "Create new values and use the first value as master";
            mergeRadio.UseVisualStyleBackColor = true;
            mergeRadio.Value = null;
            // 
            // createMissingCodesCheckBox
            // 
            createMissingCodesCheckBox.AutoSize = true;
            createMissingCodesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            createMissingCodesCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            createMissingCodesCheckBox.Location = new System.Drawing.Point(96, 103);
            createMissingCodesCheckBox.Name = "relationshipDiscomentCheckbox";
            createMissingCodesCheckBox.Size = new System.Drawing.Size(189, 19);
            createMissingCodesCheckBox.TabIndex = 5;
            createMissingCodesCheckBox.Text = "Discomment document relationships";
            createMissingCodesCheckBox.UseVisualStyleBackColor = true;
            // 
            // parentCodeLabel
            // 
            parentCodeLabel.AutoSize = false;
            parentCodeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            parentCodeLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            parentCodeLabel.IgnoreTextFormatting = true;
            parentCodeLabel.Location = new System.Drawing.Point(93, 125);
            parentCodeLabel.Name = "allCodesSelectedText";
            parentCodeLabel.Size = new System.Drawing.Size(388, 34);
            parentCodeLabel.TabIndex = 6;
            parentCodeLabel.Text = "..";
            parentCodeLabel.ToolTip = "";
            // 
            // downloadFileDialog
            // 
            downloadFileDialog.DefaultExt = ".csv";
            downloadFileDialog.FileName = "SageAnalysisCodeValues";
            downloadFileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            // 
            // ImportAnalysisCodeValuesForm
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(564, 267);
            Name = "ImportAnalysisCodeValuesForm";
            Text = "Import Analysis Code Values";
            ((System.ComponentModel.ISupportInitialize)(buttonPanel)).EndInit();
            buttonPanel.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
            panelContent.ResumeLayout(false);
            settingsGroupBox.ResumeLayout(false);
            settingsGroupBox.PerformLayout();
            ResumeLayout(false);
        }
    }
}
