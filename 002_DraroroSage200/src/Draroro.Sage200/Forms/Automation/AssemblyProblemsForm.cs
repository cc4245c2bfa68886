/*
 * Displays a set of diagnostic strings in a list with Assembly and Problem columns. The
 * constructor adds the columns, wraps the strings in an AssemblyProblems data source and binds it,
 * and the Close button dismisses the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Sage.ObjectStore.Controls;

using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Forms.Automation
{
	public class AssemblyProblemsForm : BaseLicensedForm
	{
		private System.ComponentModel.IContainer components = null;
		private Sage.Common.Controls.Button btnClose;
		private Sage.Common.Controls.GroupBox AssemblyGroupBox;
		private Sage.ObjectStore.Controls.List AssemblyList;

		public AssemblyProblemsForm (IEnumerable<string> Diagnostics) : base(LicenseTypeEnum.SiteSpecific)
		{
			InitializeComponent();
			
			// The column names come from nameof on AssemblyProblem properties, so renaming those
			// properties renames the columns too.
			Extensions.AddTextColumn(this.AssemblyList, nameof(AssemblyProblem.Assembly), nameof(AssemblyProblem.Assembly), false);
			Extensions.AddTextColumn(this.AssemblyList, nameof(AssemblyProblem.Problem), nameof(AssemblyProblem.Problem), true);
			// A null Diagnostics argument becomes an empty array, so the form opens with an empty
			// list and never passes null on.
			this.AssemblyList.DataSource = new Sage200.Models.AssemblyProblems(Diagnostics ?? new string[0]);
		}

		private void btnClose_Click (object sender, EventArgs e)
		{
			this.Close();
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnClose = new Sage.Common.Controls.Button();
			this.AssemblyGroupBox = new Sage.Common.Controls.GroupBox();
			this.AssemblyList = new Sage.ObjectStore.Controls.List();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
			this.buttonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.panelContent.SuspendLayout();
			this.AssemblyGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.AssemblyList)).BeginInit();
			this.SuspendLayout();
			//
			// buttonPanel
			//
			this.buttonPanel.Controls.Add(this.btnClose);
			this.buttonPanel.Location = new System.Drawing.Point(0, 303);
			this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
			this.buttonPanel.Size = new System.Drawing.Size(790, 50);
			//
			// mainPanel
			//
			this.mainPanel.Controls.Add(this.AssemblyGroupBox);
			this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
			this.mainPanel.Size = new System.Drawing.Size(790, 291);
			//
			// panelContent
			//
			this.panelContent.Location = new System.Drawing.Point(5, 77);
			this.panelContent.Size = new System.Drawing.Size(790, 353);
			//
			// discoverabilityPanel
			//
			this.discoverabilityPanel.Size = new System.Drawing.Size(790, 42);
			//
			// btnClose
			//
			this.btnClose.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
			this.btnClose.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
			this.btnClose.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnClose.Location = new System.Drawing.Point(715, 12);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(65, 26);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "";
			this.btnClose.ToolTipText = "";
			this.btnClose.Type = Sage.Common.Controls.ButtonType.Close;
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			//
			// AssemblyGroupBox
			//
			this.AssemblyGroupBox.Controls.Add(this.AssemblyList);
			this.AssemblyGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AssemblyGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AssemblyGroupBox.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AssemblyGroupBox.IgnoreTextFormatting = false;
			this.AssemblyGroupBox.Location = new System.Drawing.Point(10, 0);
			this.AssemblyGroupBox.Name = "AssemblyGroupBox";
			this.AssemblyGroupBox.Size = new System.Drawing.Size(770, 279);
			this.AssemblyGroupBox.TabIndex = 0;
			this.AssemblyGroupBox.TabStop = false;
			this.AssemblyGroupBox.Text = "";
			//
			// AssemblyList
			//
			this.AssemblyList.AllowSort = true;
			this.AssemblyList.BackColor = System.Drawing.SystemColors.Window;
			this.AssemblyList.CardWidth = 300;
			this.AssemblyList.CheckedDisplayMember = null;
			this.AssemblyList.ChildMember = null;
			this.AssemblyList.CustomContextMenu = null;
			this.AssemblyList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AssemblyList.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
			this.AssemblyList.GroupMember = null;
			this.AssemblyList.ListPresenter = null;
			this.AssemblyList.Location = new System.Drawing.Point(3, 16);
			this.AssemblyList.Name = "AssemblyList";
			this.AssemblyList.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
			this.AssemblyList.SelectedForeColor = System.Drawing.Color.Black;
			this.AssemblyList.ShowExtendedScrollBar = false;
			this.AssemblyList.Size = new System.Drawing.Size(764, 260);
			this.AssemblyList.TabIndex = 0;
			this.AssemblyList.Text = "";
			this.AssemblyList.TotalText = "";
			//
			// AssemblyProblemsForm
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(800, 435);
			this.Name = "AssemblyProblemsForm";
			this.Text = "";
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
			this.buttonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.panelContent.ResumeLayout(false);
			this.AssemblyGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.AssemblyList)).EndInit();
			this.ResumeLayout(false);
		}

	}
}
