/*
 * Reads a comma-separated file of stock code and bin name pairs and lists, for each stock item,
 * every existing bin whose name differs from the file's bin name, as a transfer into that named
 * bin. Load builds this list on a background runner with a progress panel, and binds it to the
 * grid and enables Add only if the run reached its end. Add copies the listed rows, calls Process
 * on each in turn, counts the ones that returned, and reports full or partial success. SetBusy
 * keeps the Add button's state across busy periods, and Labels supplies the column headings, bound
 * property names and messages.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models;
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Forms.Stock
{
	/* Contains code for importing new stock transfer bins. */
	public class ImportNewBinsForm : BaseLicensedForm
	{
		/// <summary>
		/// Null after a load that did not finish, otherwise the rows bound to the grid.
		/// </summary>
		private StockTransferBins items;     /* Any successfully imported items (and the 'to' bins). */
		/// <summary>
		/// Add button state saved when the form goes busy, restored when it is released.
		/// </summary>
		private bool addEnable;              /* Holds button state while processing. */

		/* Initial setup of the form. */
		public ImportNewBinsForm() : base(LicenseTypeEnum.SiteSpecific)
		{
			InitializeComponent();
			/* Create the columns to be shown on the list. */
			_ = listItems.AddTextColumn(Labels.StockCode, Labels.Stock_Code);
			_ = listItems.AddTextColumn(Labels.BinName, Labels.Bin_Name);
			_ = listItems.AddTextColumn(Labels.WarehouseCode, Labels.Warehouse_Code);
			_ = listItems.AddNumericColumn(Labels.BinFrom, Labels.Bin_From);
			_ = listItems.AddNumericColumn(Labels.BinTo, Labels.Bin_To);
			_ = listItems.AddTextColumn(Labels.Status, Labels.Status, true);
		}

		/* Choose a new file for import. */
		void Browse(object sender, EventArgs args)
		{
			// A cancelled dialog leaves the current path unchanged.
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				textBoxFileLocation.Text = openFileDialog.FileName;
			}
		}

		/* Overide so we can manage the buttons ourselves. */
		protected override void SetBusy(bool busy)
		{
			// Saving only on entering busy keeps the pre-busy state, so a second SetBusy(true)
			// does not overwrite it with false.
			if (busy)
			{
				this.addEnable = this.buttonAdd.Enabled;
			}
			this.buttonAdd.Enabled = !busy && addEnable;
			this.buttonCancel.Enabled = !busy;
			this.panelOriginal.Enabled = !busy;
			this.listItems.Enabled = !busy;
		}

		/* Load the file selected. */
		async void Load(object sender, EventArgs args)
		{
			try
			{
				// The DataException is caught below and shown through Alert like any other load
				// error.
				if (String.IsNullOrEmpty(textBoxFileLocation.Text))
				{
					throw new DataException(Labels.No_File_Selected);
				}
				/* Load the input data. */
				string[] lines = File.ReadAllLines(textBoxFileLocation.Text);
				/* Clear any items from the grid. */
				this.items = new StockTransferBins();
				/* Background thread with progress panel. */
				bool completed = false;
				// FillGrid captures lines and completed. Completed is set only at the end of
				// FillGrid, so a run that stops early leaves it false and the partial rows are
				// dropped.
				await Runner.RunAsync(Labels.Loading_Serial_Lot_Bin_Information, FillGrid);
				/* Did the thread complete successfully? */
				if (completed == false)
				{
					this.items = null;
				}
				else
				{
					/* Fill the grid. */
					listItems.DataSource = items;
					buttonAdd.Enabled = true;
				}

				Task FillGrid(IProgress<ProgressInfo> progress, System.Threading.CancellationToken ct)
				{
					using (var p = new ProgressScope(progress))
					{
						p.Show(lines.Length, Labels.Loading_Serial_Lot_Bin_Information);
						/* Create a generic view for the stock item bin. */
						var views = new StockItemBinViews();
						// One filter on Code is built once and reused. Each line only changes its
						// value before Find re-runs the query.
						var filter = new Filter("Code", null);
						views.Query.Filters.Add(filter);
						/* Loop and process one single item at a time. */
						foreach (var line in lines)
						{
							ct.ThrowIfCancellationRequested();
							p.Increment();
							p.Pump();
							// No trimming is done, so spaces around a comma stay part of the code
							// or bin name.
							var tokens = line.Split(',');
							// Blank lines, lines with one field and lines with extra fields are
							// skipped silently, e.g. "A100,B1,X".
							if (tokens.Length != 2)
							{
								continue;
							}
							filter.Value = tokens[0];
							views.Find();
							foreach (StockItemBinView bin in views)
							{
								// For the line "A100,B2" with bins B1, B2 and B3, rows are added
								// for B1 and B3, each with B2 as the target. The comparison is
								// case-sensitive.
								if (bin.BinName != tokens[1])
								{
									items.Add(new StockTransferBin(bin, tokens[1]));
								}
							}
						}
					}
					completed = true;
					return Task.CompletedTask;
				}
			}
			catch (Exception ex)
			{
				Draroro.Sage200.Utils.Alert(ex);
			}
		}

		/* Do all the heavy lifting in a worker thread. */
		async void Add(object sender, EventArgs args)
		{
			try
			{
				// The count shown is the number of rows currently in the grid.
				if (MessageBox.Show(String.Format(Labels.Transfer_Bin_Many, listItems.Items.Count), Labels.Caption_Add_Bins,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					return;
				}
				/* Button customisation. */
				buttonAdd.Enabled = false;
				/* Copy all the available items to a local array. */
				List<ListItem> items = new List<ListItem>();
				// The local list hides the items field. AddGrid works on this fixed copy, while
				// this.items is still used to rebind afterwards.
				foreach (ListItem item in listItems.Items)
				{
					items.Add(item);
				}
				/* Background thread with progress panel. */
				int done = 0;
				// done counts only Process calls that returned. Once a call throws, no later row
				// is processed.
				await Runner.RunAsync(Labels.Adding_Bins, AddGrid);
				/* Reset the datagrid. */
				listItems.DataSource = null;
				// Clearing the source before resetting it to the same collection makes the list
				// bind again and redraw its rows.
				listItems.DataSource = this.items;
				// If the run comes back after stopping early, done is below the total, e.g. 6 of
				// 10 gives "Only 6 out of 10".
				if (done == items.Count)
				{
					MessageBox.Show(Labels.Add_Bins_Success, Labels.Caption_Add_Bins, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(String.Format(Labels.Add_Bins_Warning, done, items.Count), Labels.Caption_Add_Bins, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				Task AddGrid(IProgress<ProgressInfo> progress, System.Threading.CancellationToken ct)
				{
					using (var p = new ProgressScope(progress))
					{
						p.Show(items.Count, Labels.Adding_Bins);
						/* Loop and process one single item at a time. */
						foreach (ListItem item in items)
						{
							/* Look for a cancellation. */
							ct.ThrowIfCancellationRequested();
							p.Increment();
							p.Pump();
							(item.DataSource as StockTransferBin).Process();
							done++;
						}
					}
					return Task.CompletedTask;
				}
			}
			catch (Exception ex)
			{
				Draroro.Sage200.Utils.Alert(ex);
			}
		}

		/* Cancel the form. */
		void Cancel(object sender, EventArgs args)
		{
			// Setting DialogResult on a form shown modally closes it.
			this.DialogResult = DialogResult.Cancel;
		}

		/* Housekeeping. */
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region -Designer

		private System.ComponentModel.IContainer components = null;

		private Sage.Common.Controls.Button buttonCancel;
		private Sage.Common.Controls.Button buttonAdd;
		private Sage.Common.Controls.Panel panelLocations;
		private Sage.Common.Controls.GroupBox groupBox3;
		private Sage.ObjectStore.Controls.List listItems;
		private Sage.Common.Controls.Panel panelOriginal;
		private Sage.Common.Controls.GroupBox groupBox1;
		private Sage.Common.Controls.Button buttonBrowse;
		private Sage.Common.Controls.Label label4;
		private Sage.ObjectStore.Controls.MaskedTextBox textBoxFileLocation;
		private Sage.Common.Controls.Label label1;
		private Sage.Common.Controls.Button buttonLoad;
		private OpenFileDialog openFileDialog;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportNewBinsForm));
            this.buttonAdd = new Sage.Common.Controls.Button();
            this.buttonCancel = new Sage.Common.Controls.Button();
            this.panelOriginal = new Sage.Common.Controls.Panel();
            this.groupBox1 = new Sage.Common.Controls.GroupBox();
            this.buttonLoad = new Sage.Common.Controls.Button();
            this.buttonBrowse = new Sage.Common.Controls.Button();
            this.label4 = new Sage.Common.Controls.Label();
            this.textBoxFileLocation = new Sage.ObjectStore.Controls.MaskedTextBox();
            this.label1 = new Sage.Common.Controls.Label();
            this.panelLocations = new Sage.Common.Controls.Panel();
            this.groupBox3 = new Sage.Common.Controls.GroupBox();
            this.listItems = new Sage.ObjectStore.Controls.List();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.panelOriginal.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelLocations.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listItems)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonAdd);
            this.buttonPanel.Controls.Add(this.buttonCancel);
            this.buttonPanel.Location = new System.Drawing.Point(0, 471);
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.buttonPanel.Size = new System.Drawing.Size(729, 50);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.panelLocations);
            this.mainPanel.Controls.Add(this.panelOriginal);
            this.mainPanel.Size = new System.Drawing.Size(729, 459);
            // 
            // panelContent
            // 
            this.panelContent.Location = new System.Drawing.Point(5, 77);
            this.panelContent.Size = new System.Drawing.Size(729, 521);
            // 
            // discoverabilityPanel
            // 
            this.discoverabilityPanel.Size = new System.Drawing.Size(729, 42);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.buttonAdd.Location = new System.Drawing.Point(10, 12);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(65, 26);
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.ToolTipText = "Invoke the Add functionality.";
            this.buttonAdd.Type = Sage.Common.Controls.ButtonType.Accept;
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.Add);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
            this.buttonCancel.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
            this.buttonCancel.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.buttonCancel.Location = new System.Drawing.Point(654, 12);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(65, 26);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.ToolTipText = "Invoke the Cancel functionality.";
            this.buttonCancel.Type = Sage.Common.Controls.ButtonType.Exit;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.Cancel);
            // 
            // panelOriginal
            // 
            this.panelOriginal.Controls.Add(this.groupBox1);
            this.panelOriginal.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelOriginal.Location = new System.Drawing.Point(10, 0);
            this.panelOriginal.Name = "panelOriginal";
            this.panelOriginal.Size = new System.Drawing.Size(709, 159);
            this.panelOriginal.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonLoad);
            this.groupBox1.Controls.Add(this.buttonBrowse);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.textBoxFileLocation);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupBox1.IgnoreTextFormatting = false;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(709, 159);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Load File";
            // 
            // buttonLoad
            // 
            this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonLoad.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.buttonLoad.Location = new System.Drawing.Point(617, 113);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(75, 26);
            this.buttonLoad.TabIndex = 4;
            this.buttonLoad.Text = "&Load";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.Load);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.buttonBrowse.Location = new System.Drawing.Point(669, 75);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(23, 23);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.Browse);
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.label4.IgnoreTextFormatting = false;
            this.label4.Location = new System.Drawing.Point(25, 79);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 14);
            this.label4.TabIndex = 2;
            this.label4.Text = "File:";
            this.label4.ToolTip = "";
            // 
            // textBoxFileLocation
            // 
            this.textBoxFileLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFileLocation.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxFileLocation.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.textBoxFileLocation.ForeColor = System.Drawing.SystemColors.WindowText;
            this.textBoxFileLocation.Location = new System.Drawing.Point(57, 77);
            this.textBoxFileLocation.Name = "textBoxFileLocation";
            this.textBoxFileLocation.Size = new System.Drawing.Size(606, 20);
            this.textBoxFileLocation.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = false;
            this.label1.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.label1.IgnoreTextFormatting = true;
            this.label1.Location = new System.Drawing.Point(22, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(675, 43);
            this.label1.TabIndex = 0;
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.ToolTip = null;
            // 
            // panelLocations
            // 
            this.panelLocations.Controls.Add(this.groupBox3);
            this.panelLocations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLocations.Location = new System.Drawing.Point(10, 159);
            this.panelLocations.Name = "panelLocations";
            this.panelLocations.Size = new System.Drawing.Size(709, 289);
            this.panelLocations.TabIndex = 3;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.listItems);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupBox3.IgnoreTextFormatting = false;
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(709, 289);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Bin Transfers";
            // 
            // listItems
            // 
            this.listItems.AllowSort = true;
            this.listItems.BackColor = System.Drawing.SystemColors.Window;
            this.listItems.CardWidth = 300;
            this.listItems.CheckedDisplayMember = null;
            this.listItems.ChildMember = null;
            this.listItems.CustomContextMenu = null;
            this.listItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listItems.FaintHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(233)))), ((int)(((byte)(207)))));
            this.listItems.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F);
            this.listItems.GroupMember = null;
            this.listItems.ListPresenter = null;
            this.listItems.Location = new System.Drawing.Point(3, 16);
            this.listItems.Name = "listItems";
            this.listItems.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
            this.listItems.SelectedForeColor = System.Drawing.Color.Black;
            this.listItems.ShowExtendedScrollBar = false;
            this.listItems.Size = new System.Drawing.Size(703, 270);
            this.listItems.TabIndex = 0;
            this.listItems.Text = "?Warehouse List?";
            this.listItems.TotalText = "&Total:";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Comma Separated Import File (*.csv)|*.csv";
            // 
            // ImportNewBinsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(739, 603);
            this.Name = "ImportNewBinsForm";
            this.Text = "Import New Bin Locations";
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.panelContent.ResumeLayout(false);
            this.panelOriginal.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelLocations.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listItems)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
	}

	/// <summary>
	/// Constants come in pairs: a grid heading, then the property name that column binds to.
	/// </summary>
	internal static class Labels
	{
		/* Titles. */
		public const string Caption_Add_Bins = "Add Stock Transfer Bins";

		/* Grid headings. */
		public const string StockCode = "Stock Code";
		public const string Stock_Code = "Code";
		public const string BinName = "From Bin Name";
		public const string Bin_Name = "BinName";
		public const string WarehouseCode = "Warehouse Code";
		public const string Warehouse_Code = "WarehouseCode";
		public const string BinFrom = "From Bin";
		public const string Bin_From = "OldBin";
		public const string BinTo = "To Bin";
		public const string Bin_To = "NewBin";
		public const string Status = "Status";

		/* Messages. */
		public const string Loading_Serial_Lot_Bin_Information = "Loading Serial/Lot/Bin Information";
		/// <summary>
		/// {0} is the number of rows in the grid.
		/// </summary>
		public const string Transfer_Bin_Many = "This will transfer {0} lines, proceed?";
		public const string Adding_Bins = "Adding Bins";
		public const string Add_Bins_Success = "All the Stock Transfer Bins were added successfully.";
		/// <summary>
		/// {0} is the number of rows processed and {1} is the number of rows copied for processing.
		/// </summary>
		public const string Add_Bins_Warning = "Only {0} out of {1} Stock Transfer Bins were added.";
		public const string No_File_Selected = "Please enter a filename to process.";
	}
}
