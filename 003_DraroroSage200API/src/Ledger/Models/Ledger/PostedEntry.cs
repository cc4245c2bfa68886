/*
 * Flattens a posted trading account entry from the Sage trade ledger into a plain object, copying
 * its references, dates and document-level values. The account number is not read from the entry
 * but comes from the caller.
 */
using System;

namespace Draroro.Sage200.API.Models.Ledger
{
    public class PostedEntry
    {
        public long URN { get; set; }
        public long AccountEntryID { get; set; }
        public string AccountNumber { get; set; }
        public string EntryType { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime PostedDate { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }
        public decimal GrossValue { get; set; }
        public decimal OutstandingValue { get; set; }

        public PostedEntry()
        {
        }

        public PostedEntry(Sage.Accounting.TradeLedger.PostedTradingAccountEntry entry, string accountNumber)
        {
            URN = entry.URN;
            // A missing or database-null entry ID becomes 0, so an entry without an account entry
            // link shows ID 0 instead of failing the conversion.
            AccountEntryID = entry.AccountEntryID == null || entry.AccountEntryID.IsNull ? 0 : entry.AccountEntryID.ToInt64(null);
            AccountNumber = accountNumber;
            EntryType = entry.EntryTypeString;
            InstrumentNo = entry.InstrumentNo;
            SecondReferenceNo = entry.SecondReferenceNo;
            InstrumentDate = entry.InstrumentDate;
            DueDate = entry.DueDate;
            PostedDate = entry.PostedDate;
            // Net, tax, gross and outstanding values all come from the entry's Document
            // properties.
            NetValue = entry.DocumentNetValue;
            TaxValue = entry.DocumentTaxValue;
            GrossValue = entry.DocumentGrossValue;
            OutstandingValue = entry.DocumentOutstandingValue;
        }
    }
}
