/*
 * Displays a list of GenericError items in a Sage dialog with a Close button. The parameterless
 * constructor builds the designer controls, sets the icon and adds the list's two text columns.
 * The other constructors chain to it, optionally replace the title, then bind the list. Close sets
 * DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Forms;

/// <summary>
/// Lists a collection of <see cref="GenericError"/> items in two columns:
/// the error code and the message text.
/// </summary>
public class GenericErrorListForm : Sage.MMS.BaseForm
{
    /// <summary>Default constructor used by the Visual Studio designer.</summary>
    public GenericErrorListForm()
    {
        // InitializeComponent must run first, because it creates mErrorList before the columns are
        // added to it.
        InitializeComponent();
        Icon = Draroro.Sage200.Properties.Resources.Draroro_32x32;
        Extensions.AddTextColumn(mErrorList, "ErrorCode", "Reference", false);
        Extensions.AddTextColumn(mErrorList, "Message", "Message", true);
    }

    /// <summary>Bind with no caption: default window title.</summary>
    public GenericErrorListForm(List<GenericError> Errors)
        : this (null, Errors) { }

    /// <summary>
    /// Bind and set the window caption. <paramref name="Caption"/>, when given,
    /// replaces the default window title.
    /// </summary>
    public GenericErrorListForm(string Caption, List<GenericError> Errors)
        : this ()
    {
        // A null, empty or whitespace-only caption keeps the designer's "Errors" title.
        if (!string.IsNullOrWhiteSpace (Caption))
            Text = Caption;

        // Binding comes after this() has run, so the columns already exist when data arrives.
        mErrorList.DataSource = Errors;
    }

    /// <summary>Close button returns OK.</summary>
    private void OnClose(object sender, EventArgs e)
    {
        // When the form is shown with ShowDialog, setting DialogResult closes it and returns OK to
        // the caller.
        DialogResult = DialogResult.OK;
    }

    /// <summary>Standard <c>IDisposable</c> hook for the designer container.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose (disposing);
    }

    private System.ComponentModel.IContainer components;
    private Sage.Common.Controls.Button mCloseButton;
    private Sage.Common.Controls.GroupBox mErrorGroupBox;
    private Sage.ObjectStore.Controls.List mErrorList;

    private void InitializeComponent()
    {
        this.mCloseButton = new Sage.Common.Controls.Button();
        this.mErrorGroupBox = new Sage.Common.Controls.GroupBox();
        this.mErrorList = new Sage.ObjectStore.Controls.List();
        ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
        this.buttonPanel.SuspendLayout();
        this.mainPanel.SuspendLayout();
        this.panelContent.SuspendLayout();
        this.mErrorGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.mErrorList)).BeginInit();
        this.SuspendLayout();
        //
        // buttonPanel
        //
        this.buttonPanel.Controls.Add(this.mCloseButton);
        this.buttonPanel.Location = new System.Drawing.Point(0, 460);
        this.buttonPanel.Margin = new System.Windows.Forms.Padding(4);
        this.buttonPanel.Padding = new System.Windows.Forms.Padding(15, 14, 15, 14);
        this.buttonPanel.Size = new System.Drawing.Size(1190, 54);
        //
        // mainPanel
        //
        this.mainPanel.Controls.Add(this.mErrorGroupBox);
        this.mainPanel.Location = new System.Drawing.Point(0, 14);
        this.mainPanel.Margin = new System.Windows.Forms.Padding(4);
        this.mainPanel.Padding = new System.Windows.Forms.Padding(15, 0, 15, 14);
        this.mainPanel.Size = new System.Drawing.Size(1190, 445);
        //
        // panelContent
        //
        this.panelContent.Location = new System.Drawing.Point(5, 92);
        this.panelContent.Margin = new System.Windows.Forms.Padding(4);
        this.panelContent.Padding = new System.Windows.Forms.Padding(0, 14, 0, 0);
        this.panelContent.Size = new System.Drawing.Size(1190, 514);
        //
        // discoverabilityPanel
        //
        this.discoverabilityPanel.Margin = new System.Windows.Forms.Padding(4);
        this.discoverabilityPanel.Padding = new System.Windows.Forms.Padding(0, 14, 15, 14);
        this.discoverabilityPanel.Size = new System.Drawing.Size(1190, 57);
        //
        // mCloseButton
        //
        this.mCloseButton.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
        this.mCloseButton.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
        this.mCloseButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mCloseButton.Location = new System.Drawing.Point(1110, 14);
        this.mCloseButton.Margin = new System.Windows.Forms.Padding(4);
        this.mCloseButton.Name = "mCloseButton";
        this.mCloseButton.Size = new System.Drawing.Size(65, 26);
        this.mCloseButton.TabIndex = 0;
        this.mCloseButton.Text = "Close";
        this.mCloseButton.ToolTipText = "Close this window";
        this.mCloseButton.Type = Sage.Common.Controls.ButtonType.Close;
        this.mCloseButton.UseVisualStyleBackColor = true;
        this.mCloseButton.Click += new System.EventHandler(this.OnClose);
        //
        // mErrorGroupBox
        //
        this.mErrorGroupBox.Controls.Add(this.mErrorList);
        this.mErrorGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mErrorGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.mErrorGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mErrorGroupBox.IgnoreTextFormatting = false;
        this.mErrorGroupBox.Location = new System.Drawing.Point(15, 0);
        this.mErrorGroupBox.Margin = new System.Windows.Forms.Padding(4);
        this.mErrorGroupBox.Name = "mErrorGroupBox";
        this.mErrorGroupBox.Padding = new System.Windows.Forms.Padding(4);
        this.mErrorGroupBox.Size = new System.Drawing.Size(1160, 431);
        this.mErrorGroupBox.TabIndex = 0;
        this.mErrorGroupBox.TabStop = false;
        this.mErrorGroupBox.Text = "Errors";
        //
        // mErrorList
        //
        this.mErrorList.AllowSort = true;
        this.mErrorList.BackColor = System.Drawing.SystemColors.Window;
        this.mErrorList.CardWidth = 300;
        this.mErrorList.CheckedDisplayMember = null;
        this.mErrorList.ChildMember = null;
        this.mErrorList.CustomContextMenu = null;
        this.mErrorList.Dock = System.Windows.Forms.DockStyle.Fill;
        this.mErrorList.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
        this.mErrorList.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.mErrorList.GroupMember = null;
        this.mErrorList.ListPresenter = null;
        this.mErrorList.Location = new System.Drawing.Point(4, 17);
        this.mErrorList.Margin = new System.Windows.Forms.Padding(4);
        this.mErrorList.Name = "mErrorList";
        this.mErrorList.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
        this.mErrorList.SelectedForeColor = System.Drawing.Color.Black;
        this.mErrorList.ShowExtendedScrollBar = false;
        this.mErrorList.Size = new System.Drawing.Size(1152, 410);
        this.mErrorList.TabIndex = 0;
        this.mErrorList.Text = "Error list";
        this.mErrorList.TotalText = "Total";
        //
        // GenericErrorListForm
        //
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.ClientSize = new System.Drawing.Size(1200, 611);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "GenericErrorListForm";
        this.Text = "Errors";
        ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
        this.buttonPanel.ResumeLayout(false);
        this.mainPanel.ResumeLayout(false);
        this.panelContent.ResumeLayout(false);
        this.mErrorGroupBox.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.mErrorList)).EndInit();
        this.ResumeLayout(false);
    }
}
