#define DELAY_LOAD_AVAILABLE_MODULES
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sage.Common.Licensing.Common;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Forms.Addons;
using Draroro.Sage200.Forms.Automation;
using Draroro.Sage200.Forms.POP;
using Draroro.Sage200.Forms.SalesLedger;
using Draroro.Sage200.Forms.SOP;
using Draroro.Sage200.Forms.Stock;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.Models;
using Draroro.Sage200.Properties;

namespace Draroro.Sage200.Forms
{
	public class SettingsForm : Sage.MMS.BaseForm
	{
		private System.ComponentModel.IContainer components = null;
		private Sage.Common.Controls.Panel Panel;
		private Sage.Common.Controls.GroupBox GroupBox1;
		private Sage.ObjectStore.Controls.MaskedTextBox maskedTextBox1;
		private System.Windows.Forms.Label label1;
		private Sage.ObjectStore.Controls.MaskedTextBox maskedTextBox2;
		private System.Windows.Forms.Label label2;
		private Sage.Common.Controls.Button ButtonSetupAdditionalModules;
		private Sage.Common.Controls.GroupBox GroupBox2;
		private Sage.Common.Controls.Button ButtonClose;
		private Sage.ObjectStore.Controls.List ListModules;
		private Sage.Common.Controls.ControlPanel ControlPanel1;
		private System.Windows.Forms.ContextMenuStrip ContextMenuStripLicenseOptions;
		private System.Windows.Forms.ToolStripMenuItem ExportLicenseDetailsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ViewLicensesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SubmitLicenseExportToolStripMenuItem;
		private Sage.Common.Controls.Label licenseRefreshTimeLabel;
		private Sage.Common.Controls.Button btConfig;
		private Sage.Common.Controls.Button ButtonAutomation;
		private Draroro.Sage200.Controls.SplitButton ButtonOptions;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
		private System.Windows.Forms.ToolStripMenuItem salesLedgerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem purchaseLedgerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem utilitiesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem processBalanceLedgerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stockOptionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem salesOptionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem purchaseOrderProcessingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem createStockItemsInWarehousesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem writeOffUnallocatedWarehouseStockToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem balanceLedgerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uploadBinLocationsCSVFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem completeUnprocessedSalesOrdersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uploadReverseTransactionsCSVFileToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog ofdUploadFile;
		private System.Windows.Forms.ToolStripMenuItem uploadReverseTransactionsCSVFileToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem purchaseLedgerOptionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cancelMultipleOrdersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem repricingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem systemManagerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearActiveLocksToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importAnalysisCodeValuesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem analysisCodesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem stockAllocationsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem resetVATCodesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clearAndUpdateLinePricesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importLineDeletionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importDespatchesToolStripMenuItem;
		private Sage.Common.Controls.LinkLabel linkLicenceRenewal;
		private Sage.Common.Controls.Button ButtonDiscoverAddons;

		public SettingsForm()
		{
			InitializeComponent();

			var name = ListModules.AddTextColumn("Name", "Name", true);

			ListModules.AddYesBlankColumn("Enabled", "Enabled");

#if DELAY_LOAD_AVAILABLE_MODULES
			//Extract modules from the license immediately
			RefreshModulesDisplay(true);
#endif

			ButtonOptions.Top = ButtonDiscoverAddons.Top - 2;
			ButtonOptions.Height = 30;
			ButtonOptions.BackColor = ButtonDiscoverAddons.BackColor;

			ListModules.ItemActivate += ListModules_ItemActivate;

			Icon = Resources.Draroro_32x32;
		}

		/// <summary>
		/// Enable the setup button when the activated module has a setup.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">The activated item.</param>
		private void ListModules_ItemActivate(object sender, Sage.Common.Controls.ListItemEventArgs e)
		{
			if (e.Item < 0)
				return;

			AvailableModule module = ListModules.Items[e.Item].DataSource as AvailableModule;
			ButtonSetupAdditionalModules.Enabled = false;
			if (FormController.SetupExists((LicenseTypeEnum)module.Value))
			{
				ButtonSetupAdditionalModules.Enabled = module.Enabled;
			}
		}

		/// <summary>
		/// Parse the license information and refresh the UI/Form.
		/// </summary>
		private void RefreshModulesDisplay(bool suppressWarnings)
		{
			try
			{
				licenseRefreshTimeLabel.Text = "";
#if DELAY_LOAD_AVAILABLE_MODULES
				ListModules.DataSource = AvailableModules.Fetch();
#endif

				maskedTextBox2.Text = QUAVONEXLicense.SerialNumber;

				if (QUAVONEXLicense.LicenseExpiryDate != DateTime.MinValue)
					maskedTextBox1.Text = QUAVONEXLicense.LicenseExpiryDate.ToShortDateString();

				QUAVONEXLicense license = QUAVONEXLicenses.Fetch();

				if (license.LastRefreshAttempt != DateTime.MinValue)
				{
					string time = license.LastRefreshAttempt.ToString("HH:mm dd/MM/yyyy");

					licenseRefreshTimeLabel.Text = $"Last license refresh attempt {time} Response: {license.LastRefreshResponse}";
				}
			}
			catch (Exception ex)
			{
				if (!suppressWarnings)
					Utils.Alert(ex);

			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void ButtonAutomation_Click(object sender, EventArgs e)
		{
			try
			{
				using (JobBagListForm form = new JobBagListForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}
	   
		private void ButtonOptions_Click(object sender, EventArgs e)
		{
			try
			{
				using (OptionsForm form = new OptionsForm())
				{
					form.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Action when clicking Add-on configuration.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void ButtonAddonConfiguration_Click(object sender, EventArgs e)
		{
			LoadConfiguration();
		   
		}


		/// <summary>
		/// View Add-ons.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void ViewAddons_Click(object sender, EventArgs e)
		{
			LoadConfiguration();
		}

		/// <summary>
		/// Open the add-on configuration form.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				if (ListModules.FocusedItem is Sage.Common.Controls.ListItem item)
				{
					if (ListModules.FocusedItem.DataSource is AvailableModule a && a.Enabled)
					{
						if (!FormController.InvokeSetup((LicenseTypeEnum)a.Value))
						{
							MessageBox.Show("There are no options configurable for this add-on.", "Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.Alert(exc);
			}
		}

		/// <summary>
		/// Close the form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void ButtonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void CopyLicenseToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}


		/// <summary>
		/// Export the license information to a notepad file.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void ExportLicenseToNotepadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string path = Path.Combine(Path.GetTempPath(), "TastedLicense.txt");

				if (File.Exists(path))
				{
					File.Delete(path);
				}

				File.WriteAllText(path, QUAVONEXLicenses.Fetch().License);

				Process.Start(path);
			}
			catch (Exception exc)
			{
				Utils.Alert(exc);
			}
		}

		/// <summary>
		/// Enter a license manually.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void EnterLicenseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var form = new EnterLicenseForm())
				{
					var result = form.ShowDialog();
					if (result == DialogResult.OK)
					{
						QUAVONEXLicense.license = null; //Clear it
						RefreshModulesDisplay(false);
					}
				}
			}
			catch (Exception exc)
			{
				Utils.Alert(exc);
			}
			finally
			{
				QUAVONEXLicense.license = null; //Clear it
				RefreshModulesDisplay(false);
			}
		}

		private void EmailLicenseToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void CreateStockItemsInWarehousesForm_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.Stock.CreateStockItemsInWarehouseForm form = new CreateStockItemsInWarehouseForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void WriteOffUnallocatedWarehouseStockToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.Stock.WriteOffWarehouseForm form = new WriteOffWarehouseForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void BalanceLedgerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.SalesLedger.BalanceLedgerForm form = new BalanceLedgerForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void UploadBinLocationsCSVFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.Stock.ImportNewBinsForm form = new ImportNewBinsForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void completeUnprocessedSalesOrdersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var form = new CompleteOutsandingSalesOrdersForm())
				{
					form.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Disable the controls while an operation is running.
		/// </summary>
		/// <param name="running">True while an operation is running.</param>
		private void ChangeOperationState(bool running)
		{
			Panel.Enabled = !running;

			GroupBox2.Enabled = !running;
			ButtonClose.Enabled = !running;
			btConfig.Enabled = !running;


		}

		/// <summary>
		/// Submit a despatch label CSV.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private async void ToolStripMenuItemImportDespatches_Click(object sender, EventArgs e)
		{
			try
			{
				if (ofdUploadFile.ShowDialog() != DialogResult.OK)
					return;

				if (!ConfirmLineCount(ofdUploadFile.FileName, "The file contains {0} despatch line(s)."))
					return;

				var coordinator = new DespatchOrdersCoordinator(ofdUploadFile.FileName);
				await coordinator.RunAsync(this, ChangeOperationState);
				var errors = coordinator.Errors;

				if (errors.Count == 0)
				{
					MessageBox.Show(string.Format("Successfully despatched {0} order(s).", coordinator.OrderCount), "Despatch Information",
									MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(string.Format("Despatched {0} order(s) with {1} error(s), check the list!", (coordinator.OrderCount - errors.Count), errors.Count),
									"Despatch Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					using (var errForm = new GenericErrorListForm(errors))
						errForm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void purchaseLedgerOptionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.POP.OptionsForm form = new POP.OptionsForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void cancelMultipleOrdersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.SOP.CancelMultipleOrdersForm form = new CancelMultipleOrdersForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void repricingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (Draroro.Sage200.Forms.SOP.RecalculateMultipleOrdersForm form = new RecalculateMultipleOrdersForm())
					form.ShowDialog();
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Clear the active locks.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void clearActiveLocksToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Draroro.Sage200.Coordinators.ClearActiveLocksCoordinator.Start();
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void importAnalysisCodeValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SystemManager.ImportAnalysisCodeValuesForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void analysisCodesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SystemManager.AnalysisCodeOptionsForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void stockAllocationsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SOP.ImportStockAllocationsForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Open a new form.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private void updateLinePricesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SOP.ClearAndRecalcuateOrderLinePricesForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}


		private void resetVATRatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SOP.ResetLineVatCodesToCustomerVatCodesForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		private void importLineDeletionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				using (var frm = new Draroro.Sage200.Forms.SOP.ImportSalesOrderLineDeletionsForm())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Submit a sales ledger reverse transacation CSV file.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private async void uploadReverseTransactionsCSVFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (ofdUploadFile.ShowDialog() != DialogResult.OK)
					return;

				if (!ConfirmLineCount(ofdUploadFile.FileName, "The file contains {0} reverse transaction line(s)."))
					return;

				var coordinator = new Draroro.Sage200.Coordinators.SalesLedger.ReverseTransactionsCoordinator(ofdUploadFile.FileName);

				await coordinator.RunAsync(this, ChangeOperationState);
				var errors = coordinator.Errors;

				if (errors.Count == 0)
				{
					MessageBox.Show($"Successfully reversed {coordinator.LineCount} line(s).", "Reverse Transactions", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show($"Reversed {coordinator.LineCount - errors.Count} lines(s) with {errors.Count} error(s), check the list!", "Reverse Transactions", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					using (var errForm = new GenericErrorListForm(errors))
						errForm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		/// <summary>
		/// Submit a purchase ledger reverse transacation CSV file.
		/// </summary>
		/// <param name="sender">The object invoking this function.</param>
		/// <param name="e">A class of event arguments.</param>
		private async void uploadReverseTransactionsCSVFileToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			try
			{
				if (ofdUploadFile.ShowDialog() != DialogResult.OK)
					return;

				if (!ConfirmLineCount(ofdUploadFile.FileName, "The file contains {0} reverse transaction line(s)."))
					return;

				var coordinator = new Draroro.Sage200.Coordinators.PurchaseLedger.ReverseTransactionsCoordinator(ofdUploadFile.FileName);

				await coordinator.RunAsync(this, ChangeOperationState);
				var errors = coordinator.Errors;

				if (errors.Count == 0)
				{
					MessageBox.Show($"Successfully reversed {coordinator.LineCount} line(s).", "Reverse Transactions", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show($"Reversed {coordinator.LineCount - errors.Count} lines(s) with {errors.Count} error(s), check the list!", "Reverse Transactions", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					using (var errForm = new GenericErrorListForm(errors))
						errForm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		private static bool ConfirmLineCount(string path, string text)
		{
			var lines = File.ReadAllLines(path);
			int lineCount = lines.Count(l => !string.IsNullOrWhiteSpace(l));
			return System.Windows.Forms.MessageBox.Show(string.Format(text, lineCount) + " Do you wish to continue?", 
														"Confirm Upload", 
														MessageBoxButtons.YesNo, 
														MessageBoxIcon.Question, 
														MessageBoxDefaultButton.Button2) 
														== System.Windows.Forms.DialogResult.Yes;

		}

		private void linkLicenceRenewal_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				QUAVONEXLicense.DownloadNewLicense();
				MessageBox.Show("An updated license has been downloaded and installed successfully.", "License Update Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
			finally
			{
				QUAVONEXLicense.license = null;
				RefreshModulesDisplay(false);
			}
		}

		private async void updateAddonsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				await UpdateAddonsFlow.RunAsync(this, ChangeOperationState);
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Panel = new Sage.Common.Controls.Panel();
			this.GroupBox1 = new Sage.Common.Controls.GroupBox();
			this.linkLicenceRenewal = new Sage.Common.Controls.LinkLabel();
			this.licenseRefreshTimeLabel = new Sage.Common.Controls.Label();
			this.maskedTextBox1 = new Sage.ObjectStore.Controls.MaskedTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.maskedTextBox2 = new Sage.ObjectStore.Controls.MaskedTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.GroupBox2 = new Sage.Common.Controls.GroupBox();
			this.ListModules = new Sage.ObjectStore.Controls.List();
			this.ControlPanel1 = new Sage.Common.Controls.ControlPanel();
			this.ButtonSetupAdditionalModules = new Sage.Common.Controls.Button();
			this.ContextMenuStripLicenseOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ExportLicenseDetailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewLicensesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SubmitLicenseExportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ButtonClose = new Sage.Common.Controls.Button();
			this.btConfig = new Sage.Common.Controls.Button();
			this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.systemManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearActiveLocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importAnalysisCodeValuesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.analysisCodesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.salesLedgerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.balanceLedgerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uploadReverseTransactionsCSVFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.purchaseLedgerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.utilitiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.processBalanceLedgerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stockOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.createStockItemsInWarehousesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.uploadBinLocationsCSVFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.salesOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cancelMultipleOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.completeUnprocessedSalesOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stockAllocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.repricingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetVATCodesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearAndUpdateLinePricesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importLineDeletionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importDespatchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.purchaseOrderProcessingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.purchaseLedgerOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ofdUploadFile = new System.Windows.Forms.OpenFileDialog();
			this.ButtonAutomation = new Sage.Common.Controls.Button();
			this.ButtonDiscoverAddons = new Sage.Common.Controls.Button();
			this.ButtonOptions = new Draroro.Sage200.Controls.SplitButton();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
			this.buttonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.panelContent.SuspendLayout();
			this.Panel.SuspendLayout();
			this.GroupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.linkLicenceRenewal)).BeginInit();
			this.GroupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ListModules)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ControlPanel1)).BeginInit();
			this.ControlPanel1.SuspendLayout();
			this.ContextMenuStripLicenseOptions.SuspendLayout();
			this.contextMenuStrip2.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.btConfig);
			this.buttonPanel.Controls.Add(this.ButtonAutomation);
			this.buttonPanel.Controls.Add(this.ButtonDiscoverAddons);
			this.buttonPanel.Controls.Add(this.ButtonClose);
			this.buttonPanel.Controls.Add(this.ButtonOptions);
			this.buttonPanel.Location = new System.Drawing.Point(0, 355);
			this.buttonPanel.Padding = new System.Windows.Forms.Padding(10, 11, 10, 11);
			this.buttonPanel.Size = new System.Drawing.Size(512, 48);
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.GroupBox2);
			this.mainPanel.Controls.Add(this.Panel);
			this.mainPanel.Location = new System.Drawing.Point(0, 11);
			this.mainPanel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 11);
			this.mainPanel.Size = new System.Drawing.Size(512, 343);
			// 
			// panelContent
			// 
			this.panelContent.Location = new System.Drawing.Point(5, 77);
			this.panelContent.Padding = new System.Windows.Forms.Padding(0, 11, 0, 0);
			this.panelContent.Size = new System.Drawing.Size(512, 403);
			// 
			// discoverabilityPanel
			// 
			this.discoverabilityPanel.Size = new System.Drawing.Size(512, 42);
			// 
			// Panel
			// 
			this.Panel.Controls.Add(this.GroupBox1);
			this.Panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.Panel.Location = new System.Drawing.Point(10, 0);
			this.Panel.Name = "Panel";
			this.Panel.Size = new System.Drawing.Size(492, 74);
			this.Panel.TabIndex = 2;
			// 
			// GroupBox1
			// 
			this.GroupBox1.Controls.Add(this.linkLicenceRenewal);
			this.GroupBox1.Controls.Add(this.licenseRefreshTimeLabel);
			this.GroupBox1.Controls.Add(this.maskedTextBox1);
			this.GroupBox1.Controls.Add(this.label1);
			this.GroupBox1.Controls.Add(this.maskedTextBox2);
			this.GroupBox1.Controls.Add(this.label2);
			this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GroupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.GroupBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GroupBox1.IgnoreTextFormatting = false;
			this.GroupBox1.Location = new System.Drawing.Point(0, 0);
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.Size = new System.Drawing.Size(492, 74);
			this.GroupBox1.TabIndex = 0;
			this.GroupBox1.TabStop = false;
			this.GroupBox1.Text = "License";
			// 
			// linkLicenceRenewal
			// 
			this.linkLicenceRenewal.AutoSize = true;
			this.linkLicenceRenewal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.linkLicenceRenewal.Location = new System.Drawing.Point(424, 24);
			this.linkLicenceRenewal.Name = "linkLicenceRenewal";
			this.linkLicenceRenewal.Size = new System.Drawing.Size(45, 13);
			this.linkLicenceRenewal.TabIndex = 13;
			this.linkLicenceRenewal.TabStop = true;
			this.linkLicenceRenewal.Text = "Renew";
			this.linkLicenceRenewal.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLicenceRenewal_LinkClicked);
			// 
			// licenseRefreshTimeLabel
			// 
			this.licenseRefreshTimeLabel.AutoSize = false;
			this.licenseRefreshTimeLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.licenseRefreshTimeLabel.Font = new System.Drawing.Font("Segoe UI", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.licenseRefreshTimeLabel.IgnoreTextFormatting = true;
			this.licenseRefreshTimeLabel.Location = new System.Drawing.Point(3, 44);
			this.licenseRefreshTimeLabel.Name = "licenseRefreshTimeLabel";
			this.licenseRefreshTimeLabel.Size = new System.Drawing.Size(486, 27);
			this.licenseRefreshTimeLabel.TabIndex = 12;
			this.licenseRefreshTimeLabel.Text = "";
			this.licenseRefreshTimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.licenseRefreshTimeLabel.ToolTip = "";
			// 
			// maskedTextBox1
			// 
			this.maskedTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.maskedTextBox1.BackColor = System.Drawing.SystemColors.Window;
			this.maskedTextBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.maskedTextBox1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.maskedTextBox1.Location = new System.Drawing.Point(292, 20);
			this.maskedTextBox1.Name = "maskedTextBox1";
			this.maskedTextBox1.ReadOnly = true;
			this.maskedTextBox1.Size = new System.Drawing.Size(100, 21);
			this.maskedTextBox1.TabIndex = 11;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(245, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(41, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Expiry:";
			// 
			// maskedTextBox2
			// 
			this.maskedTextBox2.BackColor = System.Drawing.SystemColors.Window;
			this.maskedTextBox2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.maskedTextBox2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.maskedTextBox2.Location = new System.Drawing.Point(115, 20);
			this.maskedTextBox2.Name = "maskedTextBox2";
			this.maskedTextBox2.ReadOnly = true;
			this.maskedTextBox2.Size = new System.Drawing.Size(100, 21);
			this.maskedTextBox2.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(19, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(90, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Serial Number:";
			// 
			// GroupBox2
			// 
			this.GroupBox2.Controls.Add(this.ListModules);
			this.GroupBox2.Controls.Add(this.ControlPanel1);
			this.GroupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GroupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.GroupBox2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GroupBox2.IgnoreTextFormatting = false;
			this.GroupBox2.Location = new System.Drawing.Point(10, 74);
			this.GroupBox2.Name = "GroupBox2";
			this.GroupBox2.Size = new System.Drawing.Size(492, 258);
			this.GroupBox2.TabIndex = 3;
			this.GroupBox2.TabStop = false;
			this.GroupBox2.Text = "Modules";
			// 
			// ListModules
			// 
			this.ListModules.AllowSort = true;
			this.ListModules.BackColor = System.Drawing.SystemColors.Window;
			this.ListModules.CardWidth = 300;
			this.ListModules.CheckedDisplayMember = null;
			this.ListModules.ChildMember = null;
			this.ListModules.CustomContextMenu = null;
			this.ListModules.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ListModules.FaintHighlightColor = System.Drawing.Color.LightGray;
			this.ListModules.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ListModules.GroupMember = null;
			this.ListModules.ListPresenter = null;
			this.ListModules.Location = new System.Drawing.Point(3, 17);
			this.ListModules.Name = "ListModules";
			this.ListModules.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(159)))), ((int)(((byte)(139)))));
			this.ListModules.SelectedForeColor = System.Drawing.Color.Black;
			this.ListModules.ShowExtendedScrollBar = false;
			this.ListModules.Size = new System.Drawing.Size(486, 207);
			this.ListModules.TabIndex = 1;
			this.ListModules.Text = "";
			this.ListModules.TotalText = "";
			this.ListModules.ItemActivate += new Sage.Common.Controls.ItemActivateEventHandler(this.ListModules_ItemActivate);
			this.ListModules.DoubleClick += new System.EventHandler(this.ViewAddons_Click);
			// 
			// ControlPanel1
			// 
			this.ControlPanel1.Controls.Add(this.ButtonSetupAdditionalModules);
			this.ControlPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ControlPanel1.Location = new System.Drawing.Point(3, 224);
			this.ControlPanel1.Name = "ControlPanel1";
			this.ControlPanel1.Orientation = Sage.Common.Controls.ControlPanelOrientation.Horizontal;
			this.ControlPanel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.ControlPanel1.Size = new System.Drawing.Size(486, 31);
			this.ControlPanel1.TabIndex = 2;
			// 
			// ButtonSetupAdditionalModules
			// 
			this.ButtonSetupAdditionalModules.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ButtonSetupAdditionalModules.Location = new System.Drawing.Point(0, 5);
			this.ButtonSetupAdditionalModules.Name = "ButtonSetupAdditionalModules";
			this.ButtonSetupAdditionalModules.Size = new System.Drawing.Size(65, 26);
			this.ButtonSetupAdditionalModules.TabIndex = 3;
			this.ButtonSetupAdditionalModules.Text = "Setup";
			this.ButtonSetupAdditionalModules.UseVisualStyleBackColor = true;
			this.ButtonSetupAdditionalModules.Click += new System.EventHandler(this.ButtonAddonConfiguration_Click);
			// 
			// ContextMenuStripLicenseOptions
			// 
			this.ContextMenuStripLicenseOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ExportLicenseDetailsToolStripMenuItem,
			this.ViewLicensesToolStripMenuItem,
			this.SubmitLicenseExportToolStripMenuItem});
			this.ContextMenuStripLicenseOptions.Name = "ContextMenuStripLicenseOptions";
			this.ContextMenuStripLicenseOptions.Size = new System.Drawing.Size(164, 70);
			// 
			// ExportLicenseDetailsToolStripMenuItem
			// 
			this.ExportLicenseDetailsToolStripMenuItem.Name = "ExportLicenseDetailsToolStripMenuItem";
			this.ExportLicenseDetailsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.ExportLicenseDetailsToolStripMenuItem.Text = "Copy License";
			this.ExportLicenseDetailsToolStripMenuItem.Click += new System.EventHandler(this.CopyLicenseToClipboardToolStripMenuItem_Click);
			// 
			// ViewLicensesToolStripMenuItem
			// 
			this.ViewLicensesToolStripMenuItem.Name = "ViewLicensesToolStripMenuItem";
			this.ViewLicensesToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.ViewLicensesToolStripMenuItem.Text = "View License";
			this.ViewLicensesToolStripMenuItem.Click += new System.EventHandler(this.ExportLicenseToNotepadToolStripMenuItem_Click);
			// 
			// SubmitLicenseExportToolStripMenuItem
			// 
			this.SubmitLicenseExportToolStripMenuItem.Name = "SubmitLicenseExportToolStripMenuItem";
			this.SubmitLicenseExportToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
			this.SubmitLicenseExportToolStripMenuItem.Text = "Enter License";
			this.SubmitLicenseExportToolStripMenuItem.Click += new System.EventHandler(this.EnterLicenseToolStripMenuItem_Click);
			// 
			// ButtonClose
			// 
			this.ButtonClose.Alignment = Sage.Common.Controls.ButtonAlignmentInContainer.Right;
			this.ButtonClose.ControlAlignment = Sage.Common.Controls.ControlAlignmentInContainer.Right;
			this.ButtonClose.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ButtonClose.Location = new System.Drawing.Point(437, 11);
			this.ButtonClose.Name = "ButtonClose";
			this.ButtonClose.Size = new System.Drawing.Size(65, 26);
			this.ButtonClose.TabIndex = 3;
			this.ButtonClose.Text = "Close";
			this.ButtonClose.ToolTipText = "Close this window";
			this.ButtonClose.Type = Sage.Common.Controls.ButtonType.Close;
			this.ButtonClose.UseVisualStyleBackColor = true;
			this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
			// 
			// btConfig
			// 
			this.btConfig.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btConfig.Location = new System.Drawing.Point(10, 11);
			this.btConfig.Name = "btConfig";
			this.btConfig.Size = new System.Drawing.Size(65, 26);
			this.btConfig.TabIndex = 0;
			this.btConfig.Text = "Options";
			this.btConfig.UseVisualStyleBackColor = true;
			this.btConfig.Click += new System.EventHandler(this.ButtonOptions_Click);
			// 
			// contextMenuStrip2
			// 
			this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.systemManagerToolStripMenuItem,
			this.salesLedgerToolStripMenuItem,
			this.purchaseLedgerToolStripMenuItem,
			this.utilitiesToolStripMenuItem,
			this.processBalanceLedgerToolStripMenuItem,
			this.stockOptionsToolStripMenuItem,
			this.salesOptionsToolStripMenuItem,
			this.purchaseOrderProcessingToolStripMenuItem});
			this.contextMenuStrip2.Name = "contextMenuStrip2";
			this.contextMenuStrip2.Size = new System.Drawing.Size(216, 180);
			// 
			// systemManagerToolStripMenuItem
			// 
			this.systemManagerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.clearActiveLocksToolStripMenuItem,
			this.importAnalysisCodeValuesToolStripMenuItem,
			this.analysisCodesToolStripMenuItem});
			this.systemManagerToolStripMenuItem.Name = "systemManagerToolStripMenuItem";
			this.systemManagerToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.systemManagerToolStripMenuItem.Text = "System Manager";
			// 
			// clearActiveLocksToolStripMenuItem
			// 
			this.clearActiveLocksToolStripMenuItem.Name = "clearActiveLocksToolStripMenuItem";
			this.clearActiveLocksToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
			this.clearActiveLocksToolStripMenuItem.Text = "Clear Active Locks";
			this.clearActiveLocksToolStripMenuItem.Click += new System.EventHandler(this.clearActiveLocksToolStripMenuItem_Click);
			// 
			// importAnalysisCodeValuesToolStripMenuItem
			// 
			this.importAnalysisCodeValuesToolStripMenuItem.Name = "importAnalysisCodeValuesToolStripMenuItem";
			this.importAnalysisCodeValuesToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
			this.importAnalysisCodeValuesToolStripMenuItem.Text = "Import Analysis Code Values";
			this.importAnalysisCodeValuesToolStripMenuItem.Click += new System.EventHandler(this.importAnalysisCodeValuesToolStripMenuItem_Click);
			// 
			// analysisCodesToolStripMenuItem
			// 
			this.analysisCodesToolStripMenuItem.Name = "analysisCodesToolStripMenuItem";
			this.analysisCodesToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
			this.analysisCodesToolStripMenuItem.Text = "Analysis Codes";
			this.analysisCodesToolStripMenuItem.Click += new System.EventHandler(this.analysisCodesToolStripMenuItem_Click);
			// 
			// salesLedgerToolStripMenuItem
			// 
			this.salesLedgerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.balanceLedgerToolStripMenuItem,
			this.uploadReverseTransactionsCSVFileToolStripMenuItem});
			this.salesLedgerToolStripMenuItem.Name = "salesLedgerToolStripMenuItem";
			this.salesLedgerToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.salesLedgerToolStripMenuItem.Text = "Sales Ledger";
			// 
			// balanceLedgerToolStripMenuItem
			// 
			this.balanceLedgerToolStripMenuItem.Name = "balanceLedgerToolStripMenuItem";
			this.balanceLedgerToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
			this.balanceLedgerToolStripMenuItem.Text = "Balance Ledger";
			this.balanceLedgerToolStripMenuItem.Click += new System.EventHandler(this.BalanceLedgerToolStripMenuItem_Click);
			// 
			// uploadReverseTransactionsCSVFileToolStripMenuItem
			// 
			this.uploadReverseTransactionsCSVFileToolStripMenuItem.Name = "uploadReverseTransactionsCSVFileToolStripMenuItem";
			this.uploadReverseTransactionsCSVFileToolStripMenuItem.Size = new System.Drawing.Size(242, 22);
			this.uploadReverseTransactionsCSVFileToolStripMenuItem.Text = "Upload Reverse Transactions CSV File";
			this.uploadReverseTransactionsCSVFileToolStripMenuItem.Click += new System.EventHandler(this.uploadReverseTransactionsCSVFileToolStripMenuItem_Click);
			// 
			// purchaseLedgerToolStripMenuItem
			// 
			this.purchaseLedgerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1});
			this.purchaseLedgerToolStripMenuItem.Name = "purchaseLedgerToolStripMenuItem";
			this.purchaseLedgerToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.purchaseLedgerToolStripMenuItem.Text = "Purchase Ledger";
			// 
			// uploadReverseTransactionsCSVFileToolStripMenuItem1
			// 
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1.Name = "uploadReverseTransactionsCSVFileToolStripMenuItem1";
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1.Size = new System.Drawing.Size(241, 22);
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1.Text = "Upload Reverse Transactions CSV File";
			this.uploadReverseTransactionsCSVFileToolStripMenuItem1.Click += new System.EventHandler(this.uploadReverseTransactionsCSVFileToolStripMenuItem1_Click);
			// 
			// utilitiesToolStripMenuItem
			// 
			this.utilitiesToolStripMenuItem.Name = "utilitiesToolStripMenuItem";
			this.utilitiesToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.utilitiesToolStripMenuItem.Text = "Utilities";
			// 
			// processBalanceLedgerToolStripMenuItem
			// 
			this.processBalanceLedgerToolStripMenuItem.Name = "processBalanceLedgerToolStripMenuItem";
			this.processBalanceLedgerToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.processBalanceLedgerToolStripMenuItem.Text = "Process Balance Ledger";
			// 
			// stockOptionsToolStripMenuItem
			// 
			this.stockOptionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.createStockItemsInWarehousesToolStripMenuItem,
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem,
			this.uploadBinLocationsCSVFileToolStripMenuItem});
			this.stockOptionsToolStripMenuItem.Name = "stockOptionsToolStripMenuItem";
			this.stockOptionsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.stockOptionsToolStripMenuItem.Text = "Stock";
			// 
			// createStockItemsInWarehousesToolStripMenuItem
			// 
			this.createStockItemsInWarehousesToolStripMenuItem.Name = "createStockItemsInWarehousesToolStripMenuItem";
			this.createStockItemsInWarehousesToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
			this.createStockItemsInWarehousesToolStripMenuItem.Text = "Create Stock Items In Warehouses";
			this.createStockItemsInWarehousesToolStripMenuItem.Click += new System.EventHandler(this.CreateStockItemsInWarehousesForm_Click);
			// 
			// writeOffUnallocatedWarehouseStockToolStripMenuItem
			// 
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem.Name = "writeOffUnallocatedWarehouseStockToolStripMenuItem";
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem.Text = "Write Off Unallocated Warehouse Stock";
			this.writeOffUnallocatedWarehouseStockToolStripMenuItem.Click += new System.EventHandler(this.WriteOffUnallocatedWarehouseStockToolStripMenuItem_Click);
			// 
			// uploadBinLocationsCSVFileToolStripMenuItem
			// 
			this.uploadBinLocationsCSVFileToolStripMenuItem.Name = "uploadBinLocationsCSVFileToolStripMenuItem";
			this.uploadBinLocationsCSVFileToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
			this.uploadBinLocationsCSVFileToolStripMenuItem.Text = "Upload Bin Locations CSV File";
			this.uploadBinLocationsCSVFileToolStripMenuItem.Click += new System.EventHandler(this.UploadBinLocationsCSVFileToolStripMenuItem_Click);
			// 
			// salesOptionsToolStripMenuItem
			// 
			this.salesOptionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.cancelMultipleOrdersToolStripMenuItem,
			this.completeUnprocessedSalesOrdersToolStripMenuItem,
			this.stockAllocationsToolStripMenuItem,
			this.repricingToolStripMenuItem,
			this.resetVATCodesToolStripMenuItem,
			this.clearAndUpdateLinePricesToolStripMenuItem,
			this.importLineDeletionsToolStripMenuItem,
			this.importDespatchesToolStripMenuItem});
			this.salesOptionsToolStripMenuItem.Name = "salesOptionsToolStripMenuItem";
			this.salesOptionsToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.salesOptionsToolStripMenuItem.Text = "Sales Order Processing";
			// 
			// cancelMultipleOrdersToolStripMenuItem
			// 
			this.cancelMultipleOrdersToolStripMenuItem.Name = "cancelMultipleOrdersToolStripMenuItem";
			this.cancelMultipleOrdersToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.cancelMultipleOrdersToolStripMenuItem.Text = "Cancel Multiple Orders";
			this.cancelMultipleOrdersToolStripMenuItem.Click += new System.EventHandler(this.cancelMultipleOrdersToolStripMenuItem_Click);
			// 
			// completeUnprocessedSalesOrdersToolStripMenuItem
			// 
			this.completeUnprocessedSalesOrdersToolStripMenuItem.Name = "completeUnprocessedSalesOrdersToolStripMenuItem";
			this.completeUnprocessedSalesOrdersToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.completeUnprocessedSalesOrdersToolStripMenuItem.Text = "Complete Unprocessed Sales Orders";
			this.completeUnprocessedSalesOrdersToolStripMenuItem.Click += new System.EventHandler(this.completeUnprocessedSalesOrdersToolStripMenuItem_Click);
			// 
			// stockAllocationsToolStripMenuItem
			// 
			this.stockAllocationsToolStripMenuItem.Name = "stockAllocationsToolStripMenuItem";
			this.stockAllocationsToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.stockAllocationsToolStripMenuItem.Text = "Import Stock Allocations";
			this.stockAllocationsToolStripMenuItem.Click += new System.EventHandler(this.stockAllocationsToolStripMenuItem_Click);
			// 
			// repricingToolStripMenuItem
			// 
			this.repricingToolStripMenuItem.Name = "repricingToolStripMenuItem";
			this.repricingToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.repricingToolStripMenuItem.Text = "Repricing";
			this.repricingToolStripMenuItem.Click += new System.EventHandler(this.repricingToolStripMenuItem_Click);
			// 
			// resetVATCodesToolStripMenuItem
			// 
			this.resetVATCodesToolStripMenuItem.Name = "resetVATCodesToolStripMenuItem";
			this.resetVATCodesToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.resetVATCodesToolStripMenuItem.Text = "Reset VAT Codes";
			this.resetVATCodesToolStripMenuItem.Click += new System.EventHandler(this.resetVATRatesToolStripMenuItem_Click);
			// 
			// clearAndUpdateLinePricesToolStripMenuItem
			// 
			this.clearAndUpdateLinePricesToolStripMenuItem.Name = "clearAndUpdateLinePricesToolStripMenuItem";
			this.clearAndUpdateLinePricesToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.clearAndUpdateLinePricesToolStripMenuItem.Text = "Clear And Update Line Prices";
			this.clearAndUpdateLinePricesToolStripMenuItem.Click += new System.EventHandler(this.updateLinePricesToolStripMenuItem_Click);
			// 
			// importLineDeletionsToolStripMenuItem
			// 
			this.importLineDeletionsToolStripMenuItem.Name = "importLineDeletionsToolStripMenuItem";
			this.importLineDeletionsToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.importLineDeletionsToolStripMenuItem.Text = "Import Line Deletions";
			this.importLineDeletionsToolStripMenuItem.Click += new System.EventHandler(this.importLineDeletionsToolStripMenuItem_Click);
			// 
			// importDespatchesToolStripMenuItem
			// 
			this.importDespatchesToolStripMenuItem.Name = "importDespatchesToolStripMenuItem";
			this.importDespatchesToolStripMenuItem.Size = new System.Drawing.Size(311, 22);
			this.importDespatchesToolStripMenuItem.Text = "Import Despatches";
			this.importDespatchesToolStripMenuItem.Click += new System.EventHandler(this.ToolStripMenuItemImportDespatches_Click);
			// 
			// purchaseOrderProcessingToolStripMenuItem
			// 
			this.purchaseOrderProcessingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.purchaseLedgerOptionsToolStripMenuItem});
			this.purchaseOrderProcessingToolStripMenuItem.Name = "purchaseOrderProcessingToolStripMenuItem";
			this.purchaseOrderProcessingToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
			this.purchaseOrderProcessingToolStripMenuItem.Text = "Purchase Order Processing";
			// 
			// purchaseLedgerOptionsToolStripMenuItem
			// 
			this.purchaseLedgerOptionsToolStripMenuItem.Name = "purchaseLedgerOptionsToolStripMenuItem";
			this.purchaseLedgerOptionsToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
			this.purchaseLedgerOptionsToolStripMenuItem.Text = "Options";
			this.purchaseLedgerOptionsToolStripMenuItem.Click += new System.EventHandler(this.purchaseLedgerOptionsToolStripMenuItem_Click);
			// 
			// ButtonAutomation
			// 
			this.ButtonAutomation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ButtonAutomation.Location = new System.Drawing.Point(85, 11);
			this.ButtonAutomation.Name = "ButtonAutomation";
			this.ButtonAutomation.Size = new System.Drawing.Size(65, 26);
			this.ButtonAutomation.TabIndex = 5;
			this.ButtonAutomation.Text = "Automation";
			this.ButtonAutomation.ToolTipText = "Automation job bags";
			this.ButtonAutomation.UseVisualStyleBackColor = true;
			this.ButtonAutomation.Click += new System.EventHandler(this.ButtonAutomation_Click);
			// 
			// ButtonDiscoverAddons
			// 
			this.ButtonDiscoverAddons.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ButtonDiscoverAddons.Location = new System.Drawing.Point(160, 11);
			this.ButtonDiscoverAddons.Name = "ButtonDiscoverAddons";
			this.ButtonDiscoverAddons.Size = new System.Drawing.Size(97, 26);
			this.ButtonDiscoverAddons.TabIndex = 6;
			this.ButtonDiscoverAddons.Text = "Update Add-ons";
			this.ButtonDiscoverAddons.ToolTipText = "Update the installed add-ons";
			this.ButtonDiscoverAddons.UseVisualStyleBackColor = true;
			this.ButtonDiscoverAddons.Click += new System.EventHandler(this.updateAddonsToolStripMenuItem_Click);
			// 
			// ButtonOptions
			// 
			this.ButtonOptions.ClickedImage = "Clicked";
			this.ButtonOptions.ContextMenuStrip = this.contextMenuStrip2;
			this.ButtonOptions.DisabledImage = "Disabled";
			this.ButtonOptions.FocusedImage = "Focused";
			this.ButtonOptions.HoverImage = "Hover";
			this.ButtonOptions.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ButtonOptions.ImageKey = "Normal";
			this.ButtonOptions.Location = new System.Drawing.Point(268, 11);
			this.ButtonOptions.Name = "ButtonOptions";
			this.ButtonOptions.NormalImage = "Normal";
			this.ButtonOptions.Size = new System.Drawing.Size(110, 26);
			this.ButtonOptions.TabIndex = 2;
			this.ButtonOptions.Text = "Tools";
			this.ButtonOptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ButtonOptions.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.ButtonOptions.UseVisualStyleBackColor = true;
			// 
			// SettingsForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(522, 485);
			this.Name = "SettingsForm";
			this.Text = "Settings";
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
			this.buttonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.panelContent.ResumeLayout(false);
			this.Panel.ResumeLayout(false);
			this.GroupBox1.ResumeLayout(false);
			this.GroupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.linkLicenceRenewal)).EndInit();
			this.GroupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ListModules)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ControlPanel1)).EndInit();
			this.ControlPanel1.ResumeLayout(false);
			this.ContextMenuStripLicenseOptions.ResumeLayout(false);
			this.contextMenuStrip2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
