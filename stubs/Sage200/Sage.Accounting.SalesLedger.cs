// Stands in for Sage 200's sales ledger (Sage.Accounting.SalesLedger): customer accounts, stored in the company's
// SLCustomerAccount table; the entries posted to them (SLPostedCustomerTran), bank receipts and payments, and the
// allocation of entries against each other. Only what the add-on calls.
using System;
using System.Data;
using System.Linq;
using Sage.Accounting.TradeLedger;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SLCustomerAccount")]
    public class PersistentSLCustomerAccount : Trader
    {
        protected Field _SLCustomerAccount;
        protected Field _CustomerAccountNumber;
        protected Field _CustomerAccountName;

        [MetaDataField(FieldPropertyName = "_SLCustomerAccount", ColumnName = "SLCustomerAccountID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SLCustomerAccount => _SLCustomerAccount.GetDbKey();

        public override DbKey TradingAccountID => SLCustomerAccount;

        [MetaDataField(FieldPropertyName = "_CustomerAccountNumber", ColumnName = "CustomerAccountNumber", DbType = DbType.String)]
        public override string Reference { get { return _CustomerAccountNumber.GetString(); } set { _CustomerAccountNumber.Value = value; } }

        [MetaDataField(FieldPropertyName = "_CustomerAccountName", ColumnName = "CustomerAccountName", DbType = DbType.String)]
        public override string Name { get { return _CustomerAccountName.GetString(); } set { _CustomerAccountName.Value = value; } }
    }
}

namespace Sage.Accounting.SalesLedger
{
    public class Customer : PersistentSLCustomerAccount, Common.IAnalysisCodedEntity
    {
        public Common.AnalysisCodeMappingCollection AnalysisCodeMappings => Common.AnalysisCodeMappingCollection.For(typeof(Customer).FullName);
    }

    public class Customers : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new Customer());
        public new Customer First => (Customer)base.First;
    }

    public class CustomerFactory
    {
        public static CustomerFactory Factory { get; } = new CustomerFactory();

        /// <summary>The customer with this account number, or null.</summary>
        public Customer Fetch(string reference)
        {
            Customers customers = new Customers();
            customers.Query.Filters.Add(new Filter("Reference", reference));
            customers.Find();
            return customers.First;
        }

        public Customer Fetch(DbKey key)
        {
            Customer customer = new Customer();
            return customer.Read(key) ? customer : null;
        }
    }

    public class CustomersFactory
    {
        public static CustomersFactory Factory { get; } = new CustomersFactory();
        public Customers CreateNew() => new Customers();
    }
}

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SLPostedCustomerTran")]
    public class PersistentSLPostedCustomerTran : PostedTradingAccountEntry
    {
        protected Field _SLPostedCustomerTran;
        protected Field _Customer;
        protected Field _CustomerObject;

        [MetaDataField(FieldPropertyName = "_SLPostedCustomerTran", ColumnName = "SLPostedCustomerTranID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SLPostedCustomerTran => _SLPostedCustomerTran.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Customer", ColumnName = "SLCustomerAccountID", DbType = DbType.Int64, LinkedFieldName = "Customer")]
        public virtual DbKey CustomerDbKey { get { return _Customer.GetDbKey(); } set { _CustomerObject.Value = null; _Customer.Value = value; } }

        [MetaDataField(FieldPropertyName = "_CustomerObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "CustomerDbKey")]
        public virtual SalesLedger.Customer Customer => (SalesLedger.Customer)(_CustomerObject.IsNull ? _CustomerObject.ValueRaw = GetForeignObject(new SalesLedger.Customer(), CustomerDbKey) : _CustomerObject.Value);

        public override DbKey TraderDbKey { get { return CustomerDbKey; } set { CustomerDbKey = value; } }

        protected override bool Credits(TradingAccountEntryTypeEnum type) => type == TradingAccountEntryTypeEnum.tatCreditNote || type == TradingAccountEntryTypeEnum.tatReceipt;
    }
}

namespace Sage.Accounting.SalesLedger
{
    /// <summary>Where a posted entry came from; the first four match the entry types.</summary>
    public enum TransactionOrigin { ldInvoice = 1, ldCreditNote = 2, ldReceipt = 3, ldPayment = 4, ldFinanceCharge = 7, ldDebitNote = 8 }

    public class PostedSalesAccountEntry : PersistentSLPostedCustomerTran
    {
        /// <summary>The posted transaction itself (the key of Sage's SLPostedCustomerTran).</summary>
        public DbKey SLPostedCustomerTranID => SLPostedCustomerTran;

        // The names SOP's invoice posting finds an invoice's entry by: its reference, and its date.
        [MetaDataField(FieldPropertyName = "_InstrumentNo", ColumnName = "TransactionReference", DbType = DbType.String)]
        public virtual string MatchedToRef => InstrumentNo;

        [MetaDataField(FieldPropertyName = "_InstrumentDate", ColumnName = "TransactionDate", DbType = DbType.DateTime)]
        public virtual DateTime AccountingDate => InstrumentDate;
    }

    public class PostedSalesAccountEntries : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PostedSalesAccountEntry());
        public new PostedSalesAccountEntry First => (PostedSalesAccountEntry)base.First;
    }

    public class PostedSalesAccountEntryFactory
    {
        public static PostedSalesAccountEntryFactory Factory { get; } = new PostedSalesAccountEntryFactory();

        public PostedSalesAccountEntry Fetch(DbKey key)
        {
            PostedSalesAccountEntry entry = new PostedSalesAccountEntry();
            return entry.Read(key) ? entry : null;
        }

        /// <summary>The entry with this unique reference number, or null.</summary>
        public PostedSalesAccountEntry FetchByURN(long urn)
        {
            PostedSalesAccountEntries entries = new PostedSalesAccountEntries();
            entries.Query.Filters.Add(new Filter("URN", urn));
            entries.Find();
            return entries.First;
        }
    }

    public class PostedSalesAccountEntriesFactory
    {
        public static PostedSalesAccountEntriesFactory Factory { get; } = new PostedSalesAccountEntriesFactory();

        public PostedSalesAccountEntries CreateNew() => new PostedSalesAccountEntries();

        /// <summary>The account's entries that still have a value outstanding (to find once filtered further).</summary>
        public PostedSalesAccountEntries FetchOutstandingAllocations(DbKey customer)
        {
            PostedSalesAccountEntries entries = new PostedSalesAccountEntries();
            entries.Query.Filters.Add(new Filter("CustomerDbKey", customer));
            entries.Query.Filters.Add(new Filter("DocumentOutstandingValue", FilterOperator.NotEqual, 0m));
            return entries;
        }
    }

    public class SalesInvoiceInstrument : TradingNotificationInstrument
    {
        public SalesInvoiceInstrument() : base(TradingAccountEntryTypeEnum.tatInvoice) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedSalesAccountEntry();
    }

    public class SalesCreditNoteInstrument : TradingNotificationInstrument
    {
        public SalesCreditNoteInstrument() : base(TradingAccountEntryTypeEnum.tatCreditNote) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedSalesAccountEntry();
    }

    public class SalesInvoiceInstrumentFactory
    {
        public static SalesInvoiceInstrumentFactory Factory { get; } = new SalesInvoiceInstrumentFactory();
        public SalesInvoiceInstrument CreateNew() => new SalesInvoiceInstrument();
    }

    public class SalesCreditNoteInstrumentFactory
    {
        public static SalesCreditNoteInstrumentFactory Factory { get; } = new SalesCreditNoteInstrumentFactory();
        public SalesCreditNoteInstrument CreateNew() => new SalesCreditNoteInstrument();
    }

    public class SalesBankReceiptInstrument : TradingBankInstrument
    {
        public SalesBankReceiptInstrument() : base(TradingAccountEntryTypeEnum.tatReceipt) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedSalesAccountEntry();
    }

    public class SalesBankPaymentInstrument : TradingBankInstrument
    {
        public SalesBankPaymentInstrument() : base(TradingAccountEntryTypeEnum.tatPayment) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedSalesAccountEntry();
    }

    public class SalesBankReceiptInstrumentFactory
    {
        public static SalesBankReceiptInstrumentFactory Factory { get; } = new SalesBankReceiptInstrumentFactory();
        public SalesBankReceiptInstrument CreateNew() => new SalesBankReceiptInstrument();
    }

    public class SalesBankPaymentInstrumentFactory
    {
        public static SalesBankPaymentInstrumentFactory Factory { get; } = new SalesBankPaymentInstrumentFactory();
        public SalesBankPaymentInstrument CreateNew() => new SalesBankPaymentInstrument();
    }

    /// <summary>A customer's outstanding entry as the allocation screen lists it, with the amount to allocate to it.</summary>
    public class SalesAllocationEntryView : PostedSalesAccountEntry
    {
        [MetaDataField(FieldPropertyName = "_SLPostedCustomerTran", ColumnName = "SLPostedCustomerTranID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey UID => SLPostedCustomerTran;

        public decimal AllocateThisTime { get; set; }
    }

    public class SalesAllocationEntryViews : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SalesAllocationEntryView());
    }

    /// <summary>Allocates a customer's debit entries against credit entries of the same total.</summary>
    public class SalesAllocationAdjustment
    {
        private SalesAllocationEntryViews _debits;
        private SalesAllocationEntryViews _credits;

        public Customer Customer { get; set; }
        public DateTime AllocationDate { get; set; }

        public SalesAllocationEntryViews DebitEntries => _debits ?? (_debits = Entries());
        public SalesAllocationEntryViews CreditEntries => _credits ?? (_credits = Entries());

        private SalesAllocationEntryViews Entries()
        {
            SalesAllocationEntryViews entries = new SalesAllocationEntryViews();
            entries.Query.Filters.Add(new Filter("CustomerDbKey", Customer?.SLCustomerAccount));
            entries.Query.Filters.Add(new Filter("DocumentOutstandingValue", FilterOperator.NotEqual, 0m));
            return entries;
        }

        public void ResetDebitAllocationHandler(SalesAllocationEntryViews entries) => _debits = entries;
        public void ResetCreditAllocationHandler(SalesAllocationEntryViews entries) => _credits = entries;

        public decimal DebitAllocateThisTimeTotal => Total(_debits);
        public decimal CreditAllocateThisTimeTotal => Total(_credits);

        private static decimal Total(SalesAllocationEntryViews entries) => entries == null ? 0 : entries.Cast<SalesAllocationEntryView>().Sum(e => e.AllocateThisTime);

        public void Validate()
        {
            if (DebitAllocateThisTimeTotal == 0) throw new InvalidOperationException("There is nothing to allocate.");
            if (DebitAllocateThisTimeTotal != CreditAllocateThisTimeTotal)
                throw new InvalidOperationException("The debits to allocate (" + DebitAllocateThisTimeTotal + ") do not match the credits (" + CreditAllocateThisTimeTotal + ").");
        }

        /// <summary>Takes each entry's amount to allocate off its outstanding value.</summary>
        public void Allocate()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (SalesAllocationEntryView entry in DebitEntries.Cast<SalesAllocationEntryView>().Concat(CreditEntries.Cast<SalesAllocationEntryView>()))
                    if (entry.AllocateThisTime != 0) entry.Allocate(entry.AllocateThisTime);
                transaction.Commit();
            }
        }
    }

    public class SalesAllocationAdjustmentFactory
    {
        public static SalesAllocationAdjustmentFactory Factory { get; } = new SalesAllocationAdjustmentFactory();
        public SalesAllocationAdjustment CreateNew() => new SalesAllocationAdjustment();
    }
}
