/*
 * A Windows Forms dialog that gathers the options for balancing a customer's account against the
 * sales ledger and runs that work through BalanceAccountCoordinator. Check-box handlers keep
 * dependent inputs enabled, disabled or cleared in step with the box that governs them. They also
 * relabel each reference field with a sample of how a prefix or suffix will look. On Run, the
 * control values are copied into an options object, validated and confirmed with the user, then
 * handed to the coordinator with the base form's Runner. Collected errors are shown in a list;
 * otherwise a completion message appears.
 */
namespace Draroro.Sage200.Forms.SalesLedger
{
	using System;
	using System.Windows.Forms;

	using Sage.Accounting.CashBook;

	using Draroro.Sage200.Coordinators.SalesLedger;
	using Draroro.Sage200.Licensing;
	using Draroro.Sage200.Models;

	public partial class BalanceLedgerForm : BaseLicensedForm
	{
		public BalanceLedgerForm() : base( LicenseTypeEnum.SiteSpecific )
		{
			InitializeComponent();
			// Defaults are applied only after InitializeComponent, because they set controls that
			// it creates.
			LoadDefaults();
		}

		/// <summary>
		/// Cash book starts off, and original date, reference and second reference start on with
		/// suffix mode. The prefix boxes are left at their designer state.
		/// </summary>
		private void LoadDefaults()
		{
			this.fieldCustomer.Customer = null;
			this.fieldInvoices.Checked = true;
			this.fieldCreditNotes.Checked = true;
			this.fieldReturnsAll.Checked = true;

			this.fieldUseCashBook.Checked = false;
			this.fieldUseOriginalTransactionDate.Checked = true;

			this.fieldUseOriginalReference.Checked = true;
			this.fieldRefSuffix.Checked = true;

			this.fieldUseOriginalSecondReference.Checked = true;
			this.fieldRefSecondRefSuffix.Checked = true;
		}

		private void fieldUseCashBook_CheckedChanged( object sender, EventArgs e )
		{
			// The bank picker is usable only when the cash book is used, and it is emptied when
			// disabled so that options.Bank reads null.
			this.fieldBank.Enabled = this.fieldUseCashBook.Checked;
			if( !this.fieldBank.Enabled )
			{
				this.fieldBank.Bank = null;
			}
		}

		private void fieldUseOriginalTransactionDate_CheckedChanged( object sender, EventArgs e )
		{
			// A date can be typed only when the original transaction date is not kept, and the
			// field is cleared when disabled.
			this.fieldTransactionDate.Enabled = !this.fieldUseOriginalTransactionDate.Checked;
			if( !this.fieldTransactionDate.Enabled )
			{
				this.fieldTransactionDate.Clear();
			}
		}

		private void fieldReturnsAll_CheckedChanged( object sender, EventArgs e )
		{
			// The two range fields matter only when All is unchecked, so they are disabled while
			// All is checked.
			this.fieldReturnsTo.Enabled = !this.fieldReturnsAll.Checked;
			this.fieldReturnsFromSuffix.Enabled = !this.fieldReturnsAll.Checked;
		}

		/// <summary>
		/// Greys out both buttons and the main group so the options cannot change or be resubmitted
		/// while busy is true.
		/// </summary>
		protected override void SetBusy(bool busy)
		{
			this.buttonRun.Enabled = !busy;
			this.buttonCancel.Enabled = !busy;
			this.groupMain.Enabled = !busy;
		}

		private async void buttonRun_Click(object sender, EventArgs e)
		{
			try
			{
				BalanceAccountOptions options = new BalanceAccountOptions();
				options.Trader = this.fieldCustomer.Customer;
				options.Invoices = this.fieldInvoices.Checked;
				options.CreditNotes = this.fieldCreditNotes.Checked;
				options.All = this.fieldReturnsAll.Checked;
				options.FromURN = this.fieldReturnsTo.Text;
				options.ToURN = this.fieldReturnsFromSuffix.Text;
				options.UseCashBook = this.fieldUseCashBook.Checked;
				options.Bank = this.fieldBank.Bank;
				options.UseOriginalTransactionDate = this.fieldUseOriginalTransactionDate.Checked;
				options.TransactionDate = this.fieldTransactionDate.Date;
				options.UseOriginalReference = this.fieldUseOriginalReference.Checked;
				options.PrefixReference = this.fieldRefPrefix.Checked;
				options.SuffixReference = this.fieldRefSuffix.Checked;
				options.PrefixSuffixReference = this.fieldReference.Text;
				options.UseOriginalSecondReference = this.fieldUseOriginalSecondReference.Checked;
				options.PrefixSecondReference = this.fieldRefSecondRefPrefix.Checked;
				options.SuffixSecondReference = this.fieldRefSecondRefSuffix.Checked;
				options.PrefixSuffixSecondReference = this.fieldReferenceSecond.Text;
				// Validate runs before the confirmation prompt; any exception from it or from
				// later steps is reported by the catch through Utils.Alert.
				options.Validate();

				// Button2 makes No the default, so pressing Enter declines the long run.
				if (MessageBox.Show( "This will process the customer statements.\r\n\r\nThis could a very long time\r\n\r\nAre you sure you want to proceed?\r\n\r\n", "Balance Customer(s) with Ledger", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) == DialogResult.Yes )
				{
					BalanceAccountCoordinator coordinator = new BalanceAccountCoordinator(options);
					// The handler is async void, so awaiting here lets the form keep pumping
					// messages; Errors is read only after the run finishes.
					await coordinator.RunAsync(this.Runner);

					if (coordinator.Errors.Count > 0)
					{
						// The using block disposes the error list form once its modal dialog
						// closes.
						using (GenericErrorListForm form = new GenericErrorListForm(coordinator.Errors))
						{
							form.ShowDialog();
						}
					}
					else
					{
						MessageBox.Show( "Customer Statement Balancing Complete", "Balance Customer(s) with Ledger", MessageBoxButtons.OK, MessageBoxIcon.Information );
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Alert(ex);
			}
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			// Setting DialogResult on a form shown modally closes it with Cancel.
			this.DialogResult = DialogResult.Cancel;
		}

		private void fieldRefSuffix_CheckedChanged( object sender, EventArgs e )
		{
			SetReferenceExample();
		}

		private void fieldRefPrefix_CheckedChanged( object sender, EventArgs e )
		{
			SetReferenceExample();
		}

		private void fieldUseOriginalReference_CheckedChanged( object sender, EventArgs e )
		{
			SetReferenceExample();
		}

		/// <summary>
		/// Prefix takes precedence over suffix: with both checked the label shows "AIN-123:". If
		/// neither is checked, the label keeps its previous text.
		/// </summary>
		private void SetReferenceExample()
		{
			this.fieldRefPrefix.Enabled = this.fieldUseOriginalReference.Checked;
			this.fieldRefSuffix.Enabled = this.fieldUseOriginalReference.Checked;
			if ( !this.fieldUseOriginalReference.Checked )
			{
				this.labelReference.Text = "Reference:";
				return;
			}
			if ( this.fieldRefPrefix.Checked )
			{
				this.labelReference.Text = "AIN-123:";
				return;
			}
			if ( this.fieldRefSuffix.Checked )
			{
				this.labelReference.Text = "123-AIN:";
			}
		}

		private void fieldRefSecondRefSuffix_CheckedChanged( object sender, EventArgs e )
		{
			SetSecondReferenceExample();
		}

		private void fieldRefSecondRefPrefix_CheckedChanged( object sender, EventArgs e )
		{
			SetSecondReferenceExample();
		}

		private void fieldUseOriginalSecondReference_CheckedChanged( object sender, EventArgs e )
		{
			SetSecondReferenceExample();
		}

		/// <summary>
		/// Mirrors SetReferenceExample for the second reference, including prefix precedence and
		/// the unchanged label when neither box is checked.
		/// </summary>
		private void SetSecondReferenceExample()
		{
			this.fieldRefSecondRefPrefix.Enabled = this.fieldUseOriginalSecondReference.Checked;
			this.fieldRefSecondRefSuffix.Enabled = this.fieldUseOriginalSecondReference.Checked;
			if ( !this.fieldUseOriginalSecondReference.Checked )
			{
				this.labelReferenceSecond.Text = "Reference:";
				return;
			}
			if ( this.fieldRefSecondRefPrefix.Checked )
			{
				this.labelReferenceSecond.Text = "HMG-123:";
				return;
			}
			if ( this.fieldRefSecondRefSuffix.Checked )
			{
				this.labelReferenceSecond.Text = "123-HMG:";
			}
		}
	}
}
