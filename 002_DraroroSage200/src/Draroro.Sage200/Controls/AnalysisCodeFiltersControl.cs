/*
 * A user control that shows one entity's analysis codes in a grid and, for the code the user
 * activates, a checkbox list of its values. LoadEntity must run first: it stores the entity,
 * entity type and code class and builds the AnalysisCodes source that Format and Save both read.
 * Activating a row that has more than one value fills the checklist and detaches the grid's text
 * editor; otherwise the text editor is attached to the value column and the list is cleared.
 * Checking a value refreshes the focused row, and Format colours each row yellow when any of its
 * values are selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Controls
{
  public class AnalysisCodeFiltersControl : UserControl
  {
    /// <summary>
    /// These four fields are set together by LoadEntity and read by Save, so Save before LoadEntity
    /// has no entity to use.
    /// </summary>
    private PersistentObject entity;
    private string EntityType;
    private AnalysisCodeMappingFriendlyClassNameEnum AnalysisCodeClass;
    private AnalysisCodes Analysis;
    private Sage.ObjectStore.Controls.MaskedTextBox _textbox;
    private GridColumn _valueColumn;
    private IContainer components = (IContainer) null;
    private Sage.Common.Controls.Panel panel1;
    private Sage.Common.Controls.Panel panel3;
    private Sage.Common.Controls.GroupBox AnalysisCodeGroup;
    private Sage.ObjectStore.Controls.List ValueList;
    private Sage.Common.Controls.Panel panel2;
    private Sage.Common.Controls.GroupBox ValuesGroup;
    private Sage.ObjectStore.Controls.Grid AnalysisCodeGrid;
    private Sage.Common.Controls.Splitter splitter1;

    public AnalysisCodeFiltersControl()
    {
      this.InitializeComponent();
      this.BackColor = Color.FromArgb(217, 217, 217);

      _textbox = new Sage.ObjectStore.Controls.MaskedTextBox();
      // The text box is hosted in the grid so ItemActivate can attach it to the value column as
      // the in-place editor.
      this.AnalysisCodeGrid.Controls.Add((System.Windows.Forms.Control)this._textbox);

      this.AnalysisCodeGrid.AddTextColumn("Code", "Code", true, false);
      // The value column is kept so ItemActivate can swap its editing control per row.
      _valueColumn = this.AnalysisCodeGrid.AddTextColumn("Value", "Value", true, false);

      this.AnalysisCodeGrid.ItemActivate += AnalysisCodeGrid_ItemActivate;

      this.ValueList.ShowCheckBoxes = true;
      // Each value's check state is bound to its Selected member.
      this.ValueList.CheckedDisplayMember = "Selected";
      this.ValueList.AddTextColumn("Value", "Value", true);

      this.AnalysisCodeGrid.Format += AnalysisCodeGrid_Format;
      this.ValueList.CheckedIndexChanged += ValueList_CheckedIndexChanged;
    }

    private void ValueList_CheckedIndexChanged(object sender, ListItemEventArgs e)
    {
      // Refreshes the focused grid row so its colour can follow the changed check.
      if (AnalysisCodeGrid.FocusedItem != null)
        AnalysisCodeGrid.FocusedItem.Refresh();
    }

    private void AnalysisCodeGrid_Format(object sender, ListItemFormatEventArgs e)
    {
      // Negative item indexes are skipped; this handler relies on Analysis being loaded.
      if (e.Item >= 0)
      {
        if (Analysis[e.Item].AnyValuesSelected)
        {
          AnalysisCodeGrid.Items[e.Item].BackColor = Color.Yellow;
        }
        else
          AnalysisCodeGrid.Items[e.Item].BackColor = Color.White;
      }
    }

    public void LoadEntity(
      PersistentObject Entity,
      string EntityType,
      AnalysisCodeMappingFriendlyClassNameEnum AnalysisCodeClass)
    {
      this.entity = Entity;
      this.EntityType = EntityType;
      this.AnalysisCodeClass = AnalysisCodeClass;

      // The entity's primary key is read as a long and used to load that entity's codes.
      this.Analysis = new AnalysisCodes(AnalysisCodeClass, entity.PrimaryKey.GetLong());
      this.AnalysisCodeGrid.DataSource = Analysis;
    }

    public void Save()
    {
      Analysis.Save(entity.PrimaryKey.GetLong(), EntityType, AnalysisCodeClass);
    }

    private void AnalysisCodeGrid_ItemActivate(object sender, ListItemEventArgs e)
    {
      try
      {
        if (e.Item >= 0)
        {
          AnalysisCode item = AnalysisCodeGrid.Items[e.Item].DataSource as AnalysisCode;
          AnalysisCodeValues values = item.Values;
          // For example, a code with three values uses the checklist, while one with a single
          // value, none or null Values uses the text box.
          if (values != null && values.Count > 1)
          {
            _valueColumn.Control = null;
            ValueList.DataSource = item.Values;
          }
          else
          {
            _valueColumn.Control = (System.Windows.Forms.Control)this._textbox;
            ValueList.DataSource = null;
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is shown through Utils.Alert and is not raised out of the event handler.
        Utils.Alert(ex);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
            this.panel1 = new Sage.Common.Controls.Panel();
            this.panel3 = new Sage.Common.Controls.Panel();
            this.AnalysisCodeGroup = new Sage.Common.Controls.GroupBox();
            this.ValueList = new Sage.ObjectStore.Controls.List();
            this.panel2 = new Sage.Common.Controls.Panel();
            this.ValuesGroup = new Sage.Common.Controls.GroupBox();
            this.AnalysisCodeGrid = new Sage.ObjectStore.Controls.Grid();
            this.splitter1 = new Sage.Common.Controls.Splitter();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.AnalysisCodeGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ValueList)).BeginInit();
            this.panel2.SuspendLayout();
            this.ValuesGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AnalysisCodeGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panel1.Size = new System.Drawing.Size(536, 456);
            this.panel1.TabIndex = 4;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.AnalysisCodeGroup);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 215);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(536, 241);
            this.panel3.TabIndex = 6;
            // 
            // AnalysisCodeGroup
            // 
            this.AnalysisCodeGroup.Controls.Add(this.ValueList);
            this.AnalysisCodeGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AnalysisCodeGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.AnalysisCodeGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AnalysisCodeGroup.IgnoreTextFormatting = false;
            this.AnalysisCodeGroup.Location = new System.Drawing.Point(0, 0);
            this.AnalysisCodeGroup.Name = "AnalysisCodeGroup";
            this.AnalysisCodeGroup.Size = new System.Drawing.Size(536, 241);
            this.AnalysisCodeGroup.TabIndex = 4;
            this.AnalysisCodeGroup.TabStop = false;
            this.AnalysisCodeGroup.Text = "Analysis Code";
            // 
            // ValueList
            // 
            this.ValueList.AllowSort = true;
            this.ValueList.BackColor = System.Drawing.SystemColors.Window;
            this.ValueList.CardWidth = 300;
            this.ValueList.CheckedDisplayMember = null;
            this.ValueList.ChildMember = null;
            this.ValueList.CustomContextMenu = null;
            this.ValueList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ValueList.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
            this.ValueList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ValueList.GroupMember = null;
            this.ValueList.ListPresenter = null;
            this.ValueList.Location = new System.Drawing.Point(3, 16);
            this.ValueList.Name = "ValueList";
            this.ValueList.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.ValueList.SelectedForeColor = System.Drawing.Color.Black;
            this.ValueList.ShowCheckBoxes = true;
            this.ValueList.ShowExtendedScrollBar = false;
            this.ValueList.Size = new System.Drawing.Size(530, 222);
            this.ValueList.TabIndex = 0;
            this.ValueList.Text = "list1";
            this.ValueList.TotalText = "&Total:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.ValuesGroup);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(536, 207);
            this.panel2.TabIndex = 5;
            // 
            // ValuesGroup
            // 
            this.ValuesGroup.Controls.Add(this.AnalysisCodeGrid);
            this.ValuesGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ValuesGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ValuesGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ValuesGroup.IgnoreTextFormatting = false;
            this.ValuesGroup.Location = new System.Drawing.Point(0, 0);
            this.ValuesGroup.Name = "ValuesGroup";
            this.ValuesGroup.Size = new System.Drawing.Size(536, 207);
            this.ValuesGroup.TabIndex = 0;
            this.ValuesGroup.TabStop = false;
            this.ValuesGroup.Text = "Analysis Code Filters";
            // 
            // AnalysisCodeGrid
            // 
            this.AnalysisCodeGrid.AllowSort = true;
            this.AnalysisCodeGrid.AllowTabNavigation = true;
            this.AnalysisCodeGrid.BackColor = System.Drawing.SystemColors.Window;
            this.AnalysisCodeGrid.CardWidth = 300;
            this.AnalysisCodeGrid.CheckedDisplayMember = null;
            this.AnalysisCodeGrid.ChildMember = null;
            this.AnalysisCodeGrid.CustomContextMenu = null;
            this.AnalysisCodeGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AnalysisCodeGrid.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
            this.AnalysisCodeGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AnalysisCodeGrid.GroupMember = null;
            this.AnalysisCodeGrid.IsEmptyOnAnySubItem = false;
            this.AnalysisCodeGrid.ListPresenter = null;
            this.AnalysisCodeGrid.Location = new System.Drawing.Point(3, 16);
            this.AnalysisCodeGrid.Name = "AnalysisCodeGrid";
            this.AnalysisCodeGrid.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.AnalysisCodeGrid.SelectedForeColor = System.Drawing.Color.Black;
            this.AnalysisCodeGrid.ShowContextMenuAdvancedOptions = false;
            this.AnalysisCodeGrid.ShowExtendedScrollBar = false;
            this.AnalysisCodeGrid.Size = new System.Drawing.Size(530, 188);
            this.AnalysisCodeGrid.TabIndex = 0;
            this.AnalysisCodeGrid.Text = "grid1";
            this.AnalysisCodeGrid.TotalText = "&Total:";
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 212);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(536, 3);
            this.splitter1.TabIndex = 7;
            this.splitter1.TabStop = false;
            this.splitter1.UseThemes = false;
            // 
            // AnalysisCodeFiltersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panel1);
            this.Name = "AnalysisCodeFiltersControl";
            this.Size = new System.Drawing.Size(536, 456);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.AnalysisCodeGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ValueList)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ValuesGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AnalysisCodeGrid)).EndInit();
            this.ResumeLayout(false);

    }
  }
}
