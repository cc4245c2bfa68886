/*
 * Edits one Job Bag: its header fields and an ordered list of items, each pointing at an
 * automation class in an assembly. The constructor loads the bag and binds its items; RefreshItems
 * refetches and rebinds them after any stored change. Add, Remove, Edit, Schedule and both run
 * buttons first call SaveChanges, which writes the header and renumbers the items to match the
 * on-screen order. Move Up and Move Down only swap rows in the list, so the new order is stored at
 * the next save. A run goes through RunJobBagAsync, which starts the framework executable with no
 * window and sends each output line to a single reused log viewer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sage.ObjectStore;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Forms.Automation
{
    /// <summary>
    /// The Job Bag editor. Header fields (Name, Email Recipients, and the
    /// optional notification toggle) sit above a list of the bag's items; the
    /// buttons below the list add, remove, reorder, configure, or run an
    /// item. Schedule sets up the bag's Scheduled Task. Run Now saves any
    /// edits and, after a confirmation, starts the Automation Framework for the
    /// whole bag and streams its console output into the shared Log Viewer window.
    /// </summary>
    public class JobBagForm : BaseLicensedForm
    {
        /// <summary>
        /// The bag being edited; SaveChanges copies the header fields onto it and saves it.
        /// </summary>
        private readonly QUAVONEXJobBag jobBag;
        /// <summary>
        /// Replaced by each RefreshItems call; AddButton_Click reads it for duplicate keys and for
        /// the next sequence number.
        /// </summary>
        private QUAVONEXJobBagItems jobBagItems;
        /// <summary>
        /// Updated only after JobBagScheduledTask.CreateOrEdit returns, so a failed scheduling
        /// attempt keeps the earlier name for the next try.
        /// </summary>
        private string scheduledTaskName;
        /// <summary>
        /// Read once in the constructor and used to resolve item assembly paths when adding items;
        /// RunJobBagAsync reads its own fresh value into a local of the same name.
        /// </summary>
        private readonly string binFolder;
        /// <summary>
        /// Created by RunJobBagAsync on the first run and reused while it has not been disposed.
        /// </summary>
        private LogViewerForm logViewer; // Shared Log Viewer window

        #region Windows Form designer generated code

        #region private member variables

        private System.ComponentModel.IContainer components = null;
        private Sage.Common.Controls.Button okButton;
        private Sage.Common.Controls.Button scheduleButton;
        private Sage.Common.Controls.Button runNowButton;
        private Sage.Common.Controls.Button runItemButton;
        private Sage.Common.Controls.Button closeButton;
        private Sage.Common.Controls.GroupBox definitionGroupBox;
        private Sage.Common.Controls.Panel listPanel;
        private Sage.ObjectStore.Controls.List itemsList;
        private Sage.Common.Controls.Panel headerPanel;
        private Sage.Common.Controls.Label nameLabel;
        private Sage.ObjectStore.Controls.MaskedTextBox nameTextBox;
        private Sage.Common.Controls.Label emailLabel;
        private Sage.ObjectStore.Controls.MaskedTextBox emailTextBox;
        private Sage.Common.Controls.CheckBox alwaysEmailCheckBox;
        private Sage.Common.Controls.ControlPanel itemButtonsPanel;
        private Sage.Common.Controls.Button moveDownButton;
        private Sage.Common.Controls.Button moveUpButton;
        private Sage.Common.Controls.Button addButton;
        private Sage.Common.Controls.Button removeButton;
        private Sage.Common.Controls.Button editButton;
        #endregion // private member variables

        /// <summary>
        /// Disposes the designer components only when disposing is true, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent()

        /// <summary>
        /// Lays out the controls and wires their events; buttonPanel, mainPanel, panelContent and
        /// discoverabilityPanel come from the base form and are only filled and sized here.
        /// </summary>
        void InitializeComponent()
        {
            this.okButton = new Sage.Common.Controls.Button();
            this.scheduleButton = new Sage.Common.Controls.Button();
            this.closeButton = new Sage.Common.Controls.Button();
            this.definitionGroupBox = new Sage.Common.Controls.GroupBox();
            this.listPanel = new Sage.Common.Controls.Panel();
            this.itemsList = new Sage.ObjectStore.Controls.List();
            this.headerPanel = new Sage.Common.Controls.Panel();
            this.nameLabel = new Sage.Common.Controls.Label();
            this.nameTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.emailLabel = new Sage.Common.Controls.Label();
            this.emailTextBox = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.alwaysEmailCheckBox = new Sage.Common.Controls.CheckBox();
            this.itemButtonsPanel = new Sage.Common.Controls.ControlPanel();
            this.moveDownButton = new Sage.Common.Controls.Button();
            this.moveUpButton = new Sage.Common.Controls.Button();
            this.addButton = new Sage.Common.Controls.Button();
            this.removeButton = new Sage.Common.Controls.Button();
            this.editButton = new Sage.Common.Controls.Button();
            this.runItemButton = new Sage.Common.Controls.Button();
            this.runNowButton = new Sage.Common.Controls.Button();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.definitionGroupBox.SuspendLayout();
            this.listPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.itemsList)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.itemButtonsPanel)).BeginInit();
            this.itemButtonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Controls.Add(this.scheduleButton);
            this.buttonPanel.Controls.Add(this.runNowButton);
            this.buttonPanel.Controls.Add(this.closeButton);
            this.buttonPanel.Location = new System.Drawing.Point(0, 392);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(690, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.definitionGroupBox);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.mainPanel.Size = new System.Drawing.Size(690, 380);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(690, 442);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(690, 42);
            // 
            // okButton
            // 
            this.okButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.okButton.Location = new System.Drawing.Point(10, 12);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(65, 26);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "&OK";
            this.okButton.ToolTipText = "Save changes and close";
            this.okButton.Type = Sage.Common.Controls.ButtonType.Ok;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // scheduleButton
            // 
            this.scheduleButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.scheduleButton.Location = new System.Drawing.Point(85, 12);
            this.scheduleButton.Name = "scheduleButton";
            this.scheduleButton.Size = new System.Drawing.Size(100, 26);
            this.scheduleButton.TabIndex = 1;
            this.scheduleButton.Text = "Schedule...";
            this.scheduleButton.ToolTipText = "Set this Job Bag to run on a schedule";
            this.scheduleButton.UseVisualStyleBackColor = true;
            this.scheduleButton.Click += new System.EventHandler(this.ScheduleButton_Click);
            // 
            // runNowButton
            // 
            this.runNowButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.runNowButton.Location = new System.Drawing.Point(195, 12);
            this.runNowButton.Name = "runNowButton";
            this.runNowButton.Size = new System.Drawing.Size(80, 26);
            this.runNowButton.TabIndex = 3;
            this.runNowButton.Text = "Run Now";
            this.runNowButton.ToolTipText = "Save changes and run this Job Bag immediately";
            this.runNowButton.UseVisualStyleBackColor = true;
            this.runNowButton.Click += new System.EventHandler(this.RunNowButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.closeButton.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.closeButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.closeButton.Location = new System.Drawing.Point(615, 12);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(65, 26);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.ToolTipText = "Close without saving";
            this.closeButton.Type = Sage.Common.Controls.ButtonType.Cancel;
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // definitionGroupBox
            // 
            this.definitionGroupBox.Controls.Add(this.listPanel);
            this.definitionGroupBox.Controls.Add(this.headerPanel);
            this.definitionGroupBox.Controls.Add(this.itemButtonsPanel);
            this.definitionGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.definitionGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.definitionGroupBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.definitionGroupBox.IgnoreTextFormatting = false;
            this.definitionGroupBox.Location = new System.Drawing.Point(10, 0);
            this.definitionGroupBox.Name = "definitionGroupBox";
            this.definitionGroupBox.Size = new System.Drawing.Size(670, 368);
            this.definitionGroupBox.TabIndex = 0;
            this.definitionGroupBox.TabStop = false;
            this.definitionGroupBox.Text = "Job Bag Definition";
            // 
            // listPanel
            // 
            this.listPanel.Controls.Add(this.itemsList);
            this.listPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listPanel.Location = new System.Drawing.Point(3, 100);
            this.listPanel.Name = "listPanel";
            this.listPanel.Size = new System.Drawing.Size(664, 234);
            this.listPanel.TabIndex = 1;
            // 
            // itemsList
            // 
            this.itemsList.AllowSort = true;
            this.itemsList.BackColor = System.Drawing.SystemColors.Window;
            this.itemsList.CardWidth = 300;
            this.itemsList.CheckedDisplayMember = null;
            this.itemsList.ChildMember = null;
            this.itemsList.CustomContextMenu = null;
            this.itemsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemsList.FaintHighlightColor = System.Drawing.Color.FromArgb(207,233,207);
            this.itemsList.GroupMember = null;
            this.itemsList.ListPresenter = null;
            this.itemsList.Location = new System.Drawing.Point(0, 0);
            this.itemsList.Name = "itemsList";
            this.itemsList.SelectedBackColor = System.Drawing.Color.FromArgb(64,159,139);
            this.itemsList.SelectedForeColor = System.Drawing.Color.Black;
            this.itemsList.ShowExtendedScrollBar = false;
            this.itemsList.Size = new System.Drawing.Size(664, 234);
            this.itemsList.TabIndex = 0;
            this.itemsList.Text = "list1";
            this.itemsList.TotalText = "Total:";
            this.itemsList.DoubleClick += new System.EventHandler(this.ItemsList_DoubleClick);
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.nameLabel);
            this.headerPanel.Controls.Add(this.nameTextBox);
            this.headerPanel.Controls.Add(this.emailLabel);
            this.headerPanel.Controls.Add(this.emailTextBox);
            this.headerPanel.Controls.Add(this.alwaysEmailCheckBox);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(3, 16);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(664, 84);
            this.headerPanel.TabIndex = 0;
            // 
            // nameLabel
            // 
            this.nameLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nameLabel.IgnoreTextFormatting = false;
            this.nameLabel.Location = new System.Drawing.Point(13, 9);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(37, 14);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name:";
            this.nameLabel.ToolTip = "";
            // 
            // nameTextBox
            // 
            this.nameTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.nameTextBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.nameTextBox.Location = new System.Drawing.Point(125, 6);
            this.nameTextBox.MaxLength = 64;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(300, 20);
            this.nameTextBox.TabIndex = 1;
            // 
            // emailLabel
            // 
            this.emailLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailLabel.IgnoreTextFormatting = false;
            this.emailLabel.Location = new System.Drawing.Point(13, 35);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(110, 14);
            this.emailLabel.TabIndex = 2;
            this.emailLabel.Text = "Email Recipients:";
            this.emailLabel.ToolTip = "";
            // 
            // emailTextBox
            // 
            this.emailTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.emailTextBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.emailTextBox.Location = new System.Drawing.Point(125, 32);
            this.emailTextBox.MaxLength = 512;
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(520, 20);
            this.emailTextBox.TabIndex = 3;
            this.emailTextBox.ToolTip = "Comma-separated addresses to notify with the Job Bag summary (optional)";
            // 
            // alwaysEmailCheckBox
            // 
            this.alwaysEmailCheckBox.AutoSize = true;
            this.alwaysEmailCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.alwaysEmailCheckBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.alwaysEmailCheckBox.Location = new System.Drawing.Point(125, 58);
            this.alwaysEmailCheckBox.Name = "alwaysEmailCheckBox";
            this.alwaysEmailCheckBox.Size = new System.Drawing.Size(231, 19);
            this.alwaysEmailCheckBox.TabIndex = 4;
            this.alwaysEmailCheckBox.Text = "Always email, even when no items were run";
            this.alwaysEmailCheckBox.UseVisualStyleBackColor = true;
            // 
            // itemButtonsPanel
            // 
            this.itemButtonsPanel.Controls.Add(this.moveDownButton);
            this.itemButtonsPanel.Controls.Add(this.moveUpButton);
            this.itemButtonsPanel.Controls.Add(this.addButton);
            this.itemButtonsPanel.Controls.Add(this.removeButton);
            this.itemButtonsPanel.Controls.Add(this.editButton);
            this.itemButtonsPanel.Controls.Add(this.runItemButton);
            this.itemButtonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.itemButtonsPanel.Location = new System.Drawing.Point(3, 334);
            this.itemButtonsPanel.Name = "itemButtonsPanel";
            this.itemButtonsPanel.Orientation = Sage.Common.Controls.ControlPanelOrientation.Horizontal;
            this.itemButtonsPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.itemButtonsPanel.Size = new System.Drawing.Size(664, 31);
            this.itemButtonsPanel.TabIndex = 2;
            // 
            // moveDownButton
            // 
            this.moveDownButton.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.moveDownButton.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.moveDownButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moveDownButton.Location = new System.Drawing.Point(593, 5);
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Size = new System.Drawing.Size(71, 26);
            this.moveDownButton.TabIndex = 4;
            this.moveDownButton.Text = "Move Down";
            this.moveDownButton.ToolTipText = "Move the selected item down one position";
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += new System.EventHandler(this.MoveDownButton_Click);
            // 
            // moveUpButton
            // 
            this.moveUpButton.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.moveUpButton.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.moveUpButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moveUpButton.Location = new System.Drawing.Point(518, 5);
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Size = new System.Drawing.Size(65, 26);
            this.moveUpButton.TabIndex = 3;
            this.moveUpButton.Text = "Move Up";
            this.moveUpButton.ToolTipText = "Move the selected item up one position";
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
            // 
            // addButton
            // 
            this.addButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addButton.Location = new System.Drawing.Point(0, 5);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(65, 26);
            this.addButton.TabIndex = 0;
            this.addButton.Text = "&Add";
            this.addButton.ToolTipText = "Add a job or procedure to this Job Bag";
            this.addButton.Type = Sage.Common.Controls.ButtonType.Add;
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.removeButton.Location = new System.Drawing.Point(75, 5);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(65, 26);
            this.removeButton.TabIndex = 1;
            this.removeButton.Text = "Remove";
            this.removeButton.ToolTipText = "Remove the selected item";
            this.removeButton.Type = Sage.Common.Controls.ButtonType.Delete;
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // editButton
            // 
            this.editButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.editButton.Location = new System.Drawing.Point(150, 5);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(65, 26);
            this.editButton.TabIndex = 2;
            this.editButton.Text = "Edit...";
            this.editButton.ToolTipText = "Configure the selected Job Bag item\'s parameters and schedule";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // runItemButton
            // 
            this.runItemButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.runItemButton.Location = new System.Drawing.Point(225, 5);
            this.runItemButton.Name = "runItemButton";
            this.runItemButton.Size = new System.Drawing.Size(65, 26);
            this.runItemButton.TabIndex = 5;
            this.runItemButton.Text = "Log";
            this.runItemButton.ToolTipText = "Open the Log Viewer to review logs from past and current Job Bag runs";
            this.runItemButton.UseVisualStyleBackColor = true;
            this.runItemButton.Click += new System.EventHandler(this.RunItemButton_Click);
            // 
            // JobBagForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(700, 524);
            this.Name = "JobBagForm";
            this.Text = "Job Bag Definition";
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.definitionGroupBox.ResumeLayout(false);
            this.listPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.itemsList)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.itemButtonsPanel)).EndInit();
            this.itemButtonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion


        #endregion // Windows Form Designer generated code

        /// <summary>
        /// Passes the site-specific licence type to the base form, then binds the item columns and
        /// loads the header fields from the bag.
        /// </summary>
        public JobBagForm(QUAVONEXJobBag JobBag) : base(LicenseTypeEnum.SiteSpecific)
        {
            InitializeComponent();
            // Each column binds to an item property by name: FunctionName, Parameters, Enabled and
            // Sequence.
            Sage.ObjectStore.Controls.ListColumn nameColumn = itemsList.AddTextColumn("Name", "FunctionName", true);
            Sage.ObjectStore.Controls.ListColumn parametersColumn = itemsList.AddTextColumn("Parameters", "Parameters", true);
            Sage.ObjectStore.Controls.ListColumn enabledColumn = itemsList.AddTextColumn("Enabled", "Enabled");
            Sage.ObjectStore.Controls.ListColumn sequenceColumn = itemsList.AddTextColumn("Seq.", "Sequence");
            // Sorting is turned off after the columns are added, so the displayed row order stays
            // the order SaveChanges turns into sequence numbers.
            itemsList.AllowSort = false;



            jobBag = JobBag;
            // Remember the name the scheduled task was created under, so a rename in the header can be applied when scheduling.
            scheduledTaskName = jobBag.Name;
            // The bin folder is fixed for the life of the form; a settings change made while it is
            // open does not affect Add.
            binFolder = QUAVONEXSettings.Fetch().AutomationBinFolder;
            this.nameTextBox.Text = jobBag.Name;
            this.emailTextBox.Text = jobBag.EmailAddresses;
            this.alwaysEmailCheckBox.Checked = jobBag.AlwaysSendEmail;
            // Loads the items with no row given focus.
            RefreshItems(null);
        }

        /// <summary>
        /// Detaches the list, refetches the bag's items and reattaches them; if a key is given, it
        /// focuses the first row whose item has that key.
        /// </summary>
        private void RefreshItems(Sage.Common.Data.DbKey FocusedItem)
        {
            // The data source is cleared before refetching so the list is not bound to the old
            // collection while it is replaced.
            itemsList.DataSource = null;
            jobBagItems = jobBag.FetchItems();
            itemsList.DataSource = jobBagItems;
            if (FocusedItem != null)
            {
                foreach (Sage.Common.Controls.ListItem item in itemsList.Items)
                {
                    QUAVONEXJobBagItem jbi = item.DataSource as QUAVONEXJobBagItem;
                    if (jbi == null)
                        continue;

                    if (jbi.QUAVONEXJobBagItem == FocusedItem)
                    {
                        itemsList.FocusedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Null when no row has focus or when the focused row's data is not a Job Bag item.
        /// </summary>
        private QUAVONEXJobBagItem SelectedItem
        {
            get
            {
                return (itemsList.FocusedItem != null) ? itemsList.FocusedItem.DataSource as QUAVONEXJobBagItem : null;
            }
        }

        private void SaveChanges()
        {
            // Push header edits (Name, Email Recipients) onto the bag, then save the bag header and every
            // item's sequence in one transaction.
            string name = nameTextBox.Text.Trim();
            // A blank or whitespace-only name is rejected with a DataException, which each caller
            // shows through Utils.Alert.
            if (string.IsNullOrEmpty(name))
                throw new DataException("Please enter a name for the Job Bag.");

            // A bag found under the same name is allowed only when its key matches this bag's, so
            // saving without renaming passes.
            QUAVONEXJobBag existing = QUAVONEXJobBags.FetchByName(name);
            if (existing is not null && existing.QUAVONEXJobBag != jobBag.QUAVONEXJobBag)
                throw new DataException("A Job Bag named '" + name + "' already exists. Please choose a different name.");

            jobBag.Name = name;
            jobBag.EmailAddresses = emailTextBox.Text.Trim(); // blank is allowed
            jobBag.AlwaysSendEmail = alwaysEmailCheckBox.Checked;

            // (Re)assign each item's sequence to match the list order (1..N).
            int sequence = 1;
            // Sequence numbers follow the current row order. Example: rows A(1), B(2), C(3); Move
            // Up on C gives A, C, B, and saving writes A=1, C=2, B=3.
            using (var t = new PersistentObjectTransaction())
            {
                foreach (object o in itemsList.Items)
                {
                    QUAVONEXJobBagItem jbi = ((Sage.Common.Controls.ListItem)o).DataSource as QUAVONEXJobBagItem;
                    if (jbi == null)
                        continue;

                    jbi.Sequence = sequence;
                    jbi.Update();
                    sequence++;
                }

                // The header is saved in the same transaction as the items; if any Update throws,
                // the transaction is disposed without Commit and the exception reaches the
                // caller's handler.
                jobBag.Update();
                t.Commit();
            }
        }

        /// <summary>
        /// DialogResult is set only after a successful save, so on a failed save the alert shows
        /// and the form stays open.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveChanges();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Discards only header edits made since the last save; changes already saved by the item
        /// buttons, Schedule or Run stay stored.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Saves first, then builds keys of the form resolved path + "::" + class name,
        /// upper-cased, so AddJobForm can match items already in the bag regardless of case.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveChanges();

                HashSet<string> existingKeys = new HashSet<string>();
                foreach (QUAVONEXJobBagItem jbi in jobBagItems)
                    existingKeys.Add((jbi.ResolveAssemblyPath(binFolder) + "::" + jbi.ClassName).ToUpperInvariant());

                using (AddJobForm aForm = new AddJobForm(binFolder, existingKeys))
                {
                    if (aForm.ShowDialog() != DialogResult.OK)
                        return;

                    // Numbering continues after the existing items. Example: with 3 items, adding
                    // two functions gives sequences 4 and 5.
                    int sequence = jobBagItems.Count + 1;
                    // Ends up as the key of the last item added; if nothing is selected it stays
                    // null and the list refreshes with no row focused.
                    Sage.Common.Data.DbKey focusItem = null;
                    using (var t = new PersistentObjectTransaction())
                    {
                        foreach (AutomationClass ai in aForm.SelectedFunctions)
                        {
                            QUAVONEXJobBagItem jbi = new QUAVONEXJobBagItem
                            {
                                QUAVONEXJobBagDbKey = jobBag.QUAVONEXJobBag,
                                Sequence = sequence,
                            };

                            jbi.SetAssemblyFile(ai.AssemblyPath, binFolder);
                            jbi.ClassName = ai.FullName;
                            jbi.Parameters = string.Empty;
                            jbi.Enabled = true;

                            // Each new item is inserted inside the one transaction, and all of
                            // them are committed together.
                            jbi.Update();

                            focusItem = jbi.QUAVONEXJobBagItem;
                            sequence++;
                        }

                        t.Commit();
                    }

                    RefreshItems(focusItem);
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectedItem is QUAVONEXJobBagItem jbi)
                {
                    // Persist any unsaved header / sequence edits first so removing one item doesn't inadvertently discard them.
                    SaveChanges();
                    // The delete runs after SaveChanges has committed, so the remaining sequences
                    // keep a gap until the next save. Example: deleting 2 of 1, 2, 3 leaves 1 and
                    // 3, which the next save renumbers to 1 and 2.
                    jbi.Delete();
                    RefreshItems(null);
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            EditSelectedItem();
        }

        private void ItemsList_DoubleClick(object sender, EventArgs e)
        {
            EditSelectedItem();
        }

        /// <summary>
        /// Shared by the Edit button and a double-click. It saves, shows the item form modally,
        /// then refreshes and refocuses the same item by key whatever the dialog returned.
        /// </summary>
        private void EditSelectedItem()
        {
            try
            {
                if (SelectedItem is QUAVONEXJobBagItem jbi)
                {
                    SaveChanges();
                    using (JobBagItemForm jbif = new JobBagItemForm(jbi))
                    {
                        jbif.ShowDialog();
                    }
                    RefreshItems(jbi.QUAVONEXJobBagItem);
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void MoveUpButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (itemsList.FocusedItem == null)
                    return;

                int Index = itemsList.FocusedItem.Index;

                // The top row has nothing above it, so index 0 does nothing.
                if (Index > 0)
                    SwapItems(Index, Index - 1);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        private void MoveDownButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (itemsList.FocusedItem == null)
                    return;

                int Index = itemsList.FocusedItem.Index;

                // The last row has nothing below it, so it does nothing.
                if (Index < (itemsList.Items.Count - 1))
                    SwapItems(Index, Index + 1);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Swaps only the objects bound to the two rows, not their stored Sequence values; focus
        /// moves with the item to indexB.
        /// </summary>
        private void SwapItems(int indexA, int indexB)
        {
            object a = itemsList.Items[indexA].DataSource;
            object b = itemsList.Items[indexB].DataSource;

            itemsList.Items[indexA].DataSource = b;
            itemsList.Items[indexB].DataSource = a;

            itemsList.Items[indexA].Refresh();
            itemsList.Items[indexB].Refresh();

            itemsList.FocusedItem = itemsList.Items[indexB];
        }

        private void ScheduleButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Saving first means the task is built from the current name; the earlier name is
                // passed so CreateOrEdit can find a task created under it.
                SaveChanges();
                JobBagScheduledTask.CreateOrEdit(jobBag, scheduledTaskName);
                scheduledTaskName = jobBag.Name;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// Disables the list, the header fields, the item buttons and the bottom buttons while a run is in progress.
        /// </summary>
        protected override void SetBusy(bool busy)
        {
            itemsList.Enabled = !busy;
            this.headerPanel.Enabled = !busy;
            this.itemButtonsPanel.Enabled = !busy;
            // Disabling buttonPanel also blocks OK and Close while a run is in progress.
            this.buttonPanel.Enabled = !busy;
        }

        private async void RunItemButton_Click(object sender, EventArgs e)
        {
            string caption;
            int itemSequence;
            try
            {
                // Ignores the click while another operation from this form is still running.
                if (OperationRunning) return;

                if (SelectedItem is not QUAVONEXJobBagItem selected)
                    return;

                // Make sure the item we're about to run reflects the latest header / list edits.
                SaveChanges();

                // Read after SaveChanges, so it is the item's current row position. Example: an
                // item moved from row 3 to row 2 runs as sequence 2.
                itemSequence = selected.Sequence;
                caption = "Run item '" + selected.FunctionName + "' of '" + jobBag.Name + "'";
                // A disabled item still runs from here; the prompt only adds a warning.
                if (!Confirm(
                    "The '" + selected.FunctionName + "' item will be run in the background right now" +
                    (selected.Enabled ? "" : ". Note: this item is currently disabled, but it will run anyway") + ".")) return;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
                return;
            }

            // Awaited outside the try because RunJobBagAsync reports its own errors.
            await RunJobBagAsync(caption, itemSequence);
        }

        private async void RunNowButton_Click(object sender, EventArgs e)
        {
            string caption;
            try
            {
                if (OperationRunning) return;

                SaveChanges();
                caption = "Run Job Bag '" + jobBag.Name + "'";
                if (!Confirm("The '" + jobBag.Name + "' Job Bag will be run in the background right now."))
                    return;
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
                return;
            }

            // A null sequence asks for the whole bag rather than a single item.
            await RunJobBagAsync(caption, null);
        }

        private bool Confirm(string PromptText)
        {
            // No is the default button, so pressing Enter cancels the run.
            return (MessageBox.Show(
                PromptText + Environment.NewLine + Environment.NewLine + "Would you like to proceed?",
                "Automation Framework",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes);
        }

        private async Task RunJobBagAsync(string caption, int? itemSequence)
        {
            string exe, arguments, binFolder;
            try
            {
                // Settings are read again on each run, so the current executable and bin folder
                // are used.
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                if (string.IsNullOrEmpty(settings.AutomationPath))
                    throw new DataException("The path to the Automation Framework hasn't been set yet. Please check the settings screen.");

                binFolder = settings.AutomationBinFolder;
                exe = JobBagScheduledTask.Executable(settings);
                if (!System.IO.File.Exists(exe))
                    throw new DataException("The Automation Framework's .NET executable could not be found. ('" + exe + "' is missing.)");
                // The arguments carry the active company name, the bag and the optional item
                // sequence.
                arguments = JobBagScheduledTask.Arguments(settings, Sage.Accounting.Application.StaticActiveCompanyName, jobBag, itemSequence);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
                return;
            }

            // Reuse the shared Log Viewer window if it is still open; otherwise create and show it.
            if (logViewer is null || logViewer.IsDisposed)
            {
                logViewer = new LogViewerForm(caption);
                logViewer.Show(this);
            }
            else
            {
                // A reused viewer is cleared and retitled for the new run.
                logViewer.Clear();
                logViewer.Text = caption;
                logViewer.Activate();
            }

            // Attach is paired with Detach in the finally block, so the viewer is detached even
            // when the run throws.
            logViewer.Attach();
            logViewer.Append(DateTime.Now, "Starting", $"Executable: {exe}, Arguments: {arguments}");
            // Stays -1 if the process never reports an exit code, for example when Start throws;
            // the title then ends with "exit code = -1".
            int executionCode = -1;
            bool killed = false;
            try
            {
                await RunOperationAsync(caption, async (progress, token) =>
                {
                    ProcessStartInfo psi = new ProcessStartInfo(exe, arguments)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        WorkingDirectory = binFolder,
                    };
                    // The variable is set only in the child's environment block.
                    psi.EnvironmentVariables["ASPNETCORE_ENVIRONMENT"] = "Development";

                    using Process process = new Process();
                    process.StartInfo = psi;
                    // Without EnableRaisingEvents the Exited event would not fire and the exited
                    // task would never complete.
                    process.EnableRaisingEvents = true;

                    TaskCompletionSource<bool> exited = new TaskCompletionSource<bool>();
                    process.Exited += (_, _) => exited.TrySetResult(true);

                    // A null Data marks the end of a stream and is skipped.
                    process.OutputDataReceived += (_, ev) => { if (ev.Data is not null) AppendOutputLine(ev.Data); };
                    process.ErrorDataReceived += (_, ev) => { if (ev.Data is not null) logViewer.Append(DateTime.Now, "stderr", ev.Data); };

                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // Cancelling sets killed and kills the process; any exception from Kill is
                    // swallowed. The registration is removed once the process exits, so a later
                    // cancel does nothing.
                    using (token.Register(() => { try { killed = true; process.Kill(); } catch { } }))
                        await exited.Task;

                    // The parameterless WaitForExit also waits for the redirected output and error
                    // events to finish, so no lines arrive after the title is set.
                    process.WaitForExit();
                    executionCode = process.ExitCode;
                }, true);
            }
            catch (Exception ex)
            {
                // Failures in the run are written to the log rather than shown as an alert.
                logViewer.Append(DateTime.Now, "Error", ex.Message);
            }
            finally
            {
                logViewer.Detach();
            }

            if (killed)
            {
                logViewer.Text = caption + " [cancelled]";
            }
            else
            {
                // Example: 2 errors, 0 warnings and exit code 1 give "Run Job Bag 'X' — 2
                // error(s), 0 warning(s), exit code = 1"; exit code 0 leaves off the suffix.
                logViewer.Text = string.Format("{0} — {1} error(s), {2} warning(s)",
                    caption, logViewer.Errors, logViewer.Warnings)
                    + ((executionCode != 0) ? string.Format(", exit code = {0}", executionCode) : "");
            }
        }

        /// <summary>
        /// Level names recognised in the second field of an output line.
        /// </summary>
        private static readonly string[] knownLevels = ["Trace", "Debug", "Info", "Warn", "Error", "Fatal"];

        /// <summary>
        /// Appends one line of the Job Bag process's standard output to the shared
        /// Log Viewer. A leading timestamp is read as UTC and shown in local time;
        /// a recognised level is shown capitalised with the rest of the line, anything
        /// else is shown as "Informational".
        /// </summary>
        private void AppendOutputLine(string Line)
        {
            // Splits into at most three parts, so the message keeps any later separators. Example:
            // "<time> : warn : Disk : full" gives the parts time, "warn" and "Disk : full".
            var parts = Line.Split([" : "], 3, StringSplitOptions.None);
            if (parts.Length >= 2)
            {
                // AssumeUniversal treats a timestamp with no zone as UTC before it is converted to
                // local time.
                if (DateTime.TryParse(parts[0], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime LogTime))
                {
                    if ((parts.Length == 3) && IsKnownLevel(parts[1]))
                    {
                        logViewer.Append(LogTime.ToLocalTime(), Capitalise(parts[1]), parts[2]);
                        return;
                    }

                    // With two parts, or an unknown level, everything after the timestamp is
                    // joined back together. Example: "<time> : Job started" shows "Job started".
                    logViewer.Append(LogTime.ToLocalTime(), "Informational", string.Join(" : ", parts, 1, parts.Length - 1));
                    return;
                }
            }

            // A line with no separator, or with no readable timestamp, is shown whole at the
            // current time.
            logViewer.Append(DateTime.Now, "Informational", Line);
        }

        private static bool IsKnownLevel(string Level)
        {
            // The match ignores case, so "WARN" and "warn" are both recognised.
            return knownLevels.Contains(Level, StringComparer.OrdinalIgnoreCase);
        }

        private static string Capitalise(string Level)
        {
            // Already empty? Leave it alone.
            if (Level.Length == 0)
                return Level;

            // Example: "WARN" becomes "Warn" and "error" becomes "Error".
            char capital = char.ToUpperInvariant(Level[0]);
            return capital + Level.Substring(1).ToLowerInvariant();
        }
    }
}
