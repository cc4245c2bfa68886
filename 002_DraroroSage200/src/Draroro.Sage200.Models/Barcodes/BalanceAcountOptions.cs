/*
 * Collects the choices for balancing a customer or supplier account: the trader, the document
 * types, the URN range, an optional cashbook bank, the transaction date and the reference text.
 * Validate checks them together and throws a DataException with a user-facing message at the first
 * missing choice.
 */
using Sage.Accounting.TradeLedger;
using System;
using System.Data;

namespace Draroro.Sage200.Models
{
    public class BalanceAccountOptions
    {
        public Trader Trader { get; set; }
        public bool Invoices { get; set; }
        public bool CreditNotes { get; set; }
        public bool All { get; set; }
        public string FromURN { get; set; }
        public string ToURN { get; set; }
        /// <summary>
        /// This is a public field, not a property. Its default DateTime.MinValue is what Validate
        /// treats as no date entered.
        /// </summary>
        public DateTime TransactionDate;
        public bool UseCashBook { get; set; }
        public Sage.Accounting.CashBook.Bank Bank { get; set; }
        public bool UseOriginalTransactionDate { get; set; }
        public bool UseOriginalReference { get; set; }
        public string PrefixSuffixReference { get; set; }
        public bool PrefixReference { get; set; }
        public bool SuffixReference { get; set; }
        public bool UseOriginalSecondReference { get; set; }
        public string PrefixSuffixSecondReference { get; set; }
        public bool PrefixSecondReference { get; set; }
        public bool SuffixSecondReference { get; set; }

        public void Validate()
        {
            if (Trader == null || Trader.PrimaryKey.IsNull)
            {
                throw new DataException("Cannot balance the account until a customer or supplier has been selected");
            }
            // The URN range is needed only when All is false. Both ends must be non-empty, but
            // their order is not checked.
            if (!All)
            {
                if (string.IsNullOrEmpty(FromURN) || String.IsNullOrEmpty(ToURN))
                {
                    throw new DataException("Please select a URN range");
                }
            }

            if (!Invoices && !CreditNotes)
            {
                throw new DataException("You must select to process invoices and/or credit notes");
            }

            if (UseCashBook)
            {
                if ((Bank == null) || Bank.CBBankAccountID.IsNull)
                {
                    throw new DataException("Please enter the bank account to use for the cashbook entries");
                }
            }
            // A date is required only when the original transaction dates are not kept.
            if ((!UseOriginalTransactionDate) && (TransactionDate == DateTime.MinValue))
            {
                throw new DataException("Please enter the date to use on the transactions");
            }
            // This passes when the original reference is kept or prefix/suffix text is given. The
            // PrefixReference and SuffixReference flags are not checked here.
            if (!(UseOriginalReference || !String.IsNullOrEmpty(PrefixSuffixReference)))
            {
                throw new DataException("Please enter the prefix/suffix text that should be applied to the reference");
            }
            if (!(UseOriginalSecondReference || !String.IsNullOrEmpty(PrefixSuffixSecondReference)))
            {
                throw new DataException("Please enter the prefix/suffix text that should be applied to the second reference");
            }
        }
    }
}
