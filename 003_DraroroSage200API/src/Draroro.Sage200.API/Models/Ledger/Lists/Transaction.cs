/*
 * Maps a posted ledger transaction from either an SLPostedCustomerTran or a PLPostedSupplierTran
 * into one list shape, so both kinds can be returned as the same type. Each source constructor
 * runs Mapper.Copy first and then sets TransactionID and AccountNumber by hand from the source's
 * own ID and account fields, whose names differ between the two source types. The parameterless
 * constructor leaves every property at its default.
 */
using Sage.Accounting.DataModel;
using System;

namespace Draroro.Sage200.API.Models.Ledger.Lists
{
    public class Transaction
    {
        public long TransactionID { get; set; }

        public string AccountNumber { get; set; }

        public long UniqueReferenceNumber { get; set; }

        public string URN { get; set; }

        public string TransactionTypeName { get; set; }

        public string TransactionTypeShortName { get; set; }

        public string TransactionReference { get; set; }

        public string SecondReference { get; set; }

        public DateTime TransactionDate { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime PostedDate { get; set; }

        public decimal NetValue { get; set; }

        public decimal TaxValue { get; set; }

        public decimal BaseGrossValue { get; set; }

        public decimal GoodsValueInAccountCurrency { get; set; }

        public decimal AllocatedValue { get; set; }

        public decimal OutstandingValue { get; set; }

        public string AllocationStatus { get; set; }

        public bool IsOutstanding { get; set; }

        public string QueryCode { get; set; }

        public string CurrencyISOCode { get; set; }

        public string UserName { get; set; }

        public Transaction()
        {

        }
        public Transaction(SLPostedCustomerTran source)
        {
            Mapper.Copy(source, this);
            // These assignments come after the copy, so they win over anything Mapper.Copy set for
            // the same properties.
            this.TransactionID = source.SLPostedCustomerTranID;
            this.AccountNumber = source.CustomerAccountNumber;
        }
        public Transaction(PLPostedSupplierTran source)
        {
            Mapper.Copy(source, this);
            this.TransactionID = source.PLPostedSupplierTranID;
            this.AccountNumber = source.SupplierAccountNumber;
        }
    }
}
