// Stands in for Sage 200's purchase ledger (Sage.Accounting.PurchaseLedger): supplier accounts, stored in the
// company's PLSupplierAccount table; the entries posted to them (PLPostedSupplierTran) and bank payments and
// receipts. Only what the add-on calls.
using System.Data;
using Sage.Accounting.TradeLedger;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "PLSupplierAccount")]
    public class PersistentPLSupplierAccount : Trader
    {
        protected Field _PLSupplierAccount;
        protected Field _SupplierAccountNumber;
        protected Field _SupplierAccountName;

        [MetaDataField(FieldPropertyName = "_PLSupplierAccount", ColumnName = "PLSupplierAccountID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey PLSupplierAccount => _PLSupplierAccount.GetDbKey();

        public override DbKey TradingAccountID => PLSupplierAccount;

        [MetaDataField(FieldPropertyName = "_SupplierAccountNumber", ColumnName = "SupplierAccountNumber", DbType = DbType.String)]
        public override string Reference { get { return _SupplierAccountNumber.GetString(); } set { _SupplierAccountNumber.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SupplierAccountName", ColumnName = "SupplierAccountName", DbType = DbType.String)]
        public override string Name { get { return _SupplierAccountName.GetString(); } set { _SupplierAccountName.Value = value; } }
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    public class Supplier : PersistentPLSupplierAccount, Common.IAnalysisCodedEntity
    {
        public Common.AnalysisCodeMappingCollection AnalysisCodeMappings => Common.AnalysisCodeMappingCollection.For(typeof(Supplier).FullName);
    }

    public class Suppliers : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new Supplier());
        public new Supplier First => (Supplier)base.First;
    }

    public class SupplierFactory
    {
        public static SupplierFactory Factory { get; } = new SupplierFactory();

        /// <summary>The supplier with this account number, or null.</summary>
        public Supplier Fetch(string reference)
        {
            Suppliers suppliers = new Suppliers();
            suppliers.Query.Filters.Add(new Filter("Reference", reference));
            suppliers.Find();
            return suppliers.First;
        }

        public Supplier Fetch(DbKey key)
        {
            Supplier supplier = new Supplier();
            return supplier.Read(key) ? supplier : null;
        }
    }

    public class SuppliersFactory
    {
        public static SuppliersFactory Factory { get; } = new SuppliersFactory();
        public Suppliers CreateNew() => new Suppliers();
    }
}

namespace Sage.Accounting
{
    [PersistentObject(TableName = "PLPostedSupplierTran")]
    public class PersistentPLPostedSupplierTran : PostedTradingAccountEntry
    {
        protected Field _PLPostedSupplierTran;
        protected Field _Supplier;
        protected Field _SupplierObject;

        [MetaDataField(FieldPropertyName = "_PLPostedSupplierTran", ColumnName = "PLPostedSupplierTranID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey PostedPurchaseAccountEntry => _PLPostedSupplierTran.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Supplier", ColumnName = "PLSupplierAccountID", DbType = DbType.Int64, LinkedFieldName = "Supplier")]
        public virtual DbKey SupplierDbKey { get { return _Supplier.GetDbKey(); } set { _SupplierObject.Value = null; _Supplier.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SupplierObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "SupplierDbKey")]
        public virtual PurchaseLedger.Supplier Supplier => (PurchaseLedger.Supplier)(_SupplierObject.IsNull ? _SupplierObject.ValueRaw = GetForeignObject(new PurchaseLedger.Supplier(), SupplierDbKey) : _SupplierObject.Value);

        public override DbKey TraderDbKey { get { return SupplierDbKey; } set { SupplierDbKey = value; } }

        protected override bool Credits(TradingAccountEntryTypeEnum type) => type == TradingAccountEntryTypeEnum.tatCreditNote || type == TradingAccountEntryTypeEnum.tatPayment;
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    public class PostedPurchaseAccountEntry : PersistentPLPostedSupplierTran { }

    public class PostedPurchaseAccountEntries : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PostedPurchaseAccountEntry());
        public new PostedPurchaseAccountEntry First => (PostedPurchaseAccountEntry)base.First;
    }

    public class PostedPurchaseAccountEntryFactory
    {
        public static PostedPurchaseAccountEntryFactory Factory { get; } = new PostedPurchaseAccountEntryFactory();

        /// <summary>The entry with this unique reference number, or null.</summary>
        public PostedPurchaseAccountEntry FetchByURN(long urn)
        {
            PostedPurchaseAccountEntries entries = new PostedPurchaseAccountEntries();
            entries.Query.Filters.Add(new Filter("URN", urn));
            entries.Find();
            return entries.First;
        }
    }

    public class PostedPurchaseAccountEntriesFactory
    {
        public static PostedPurchaseAccountEntriesFactory Factory { get; } = new PostedPurchaseAccountEntriesFactory();
        public PostedPurchaseAccountEntries CreateNew() => new PostedPurchaseAccountEntries();
    }

    public class PurchaseInvoiceInstrument : TradingNotificationInstrument
    {
        public PurchaseInvoiceInstrument() : base(TradingAccountEntryTypeEnum.tatInvoice) { }
        public Supplier Supplier { get { return (Supplier)Trader; } set { Trader = value; } }
        protected override PostedTradingAccountEntry NewEntry() => new PostedPurchaseAccountEntry();
    }

    public class PurchaseCreditNoteInstrument : TradingNotificationInstrument
    {
        public PurchaseCreditNoteInstrument() : base(TradingAccountEntryTypeEnum.tatCreditNote) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedPurchaseAccountEntry();
    }

    public class PurchaseInvoiceInstrumentFactory
    {
        public static PurchaseInvoiceInstrumentFactory Factory { get; } = new PurchaseInvoiceInstrumentFactory();
        public PurchaseInvoiceInstrument CreateNew() => new PurchaseInvoiceInstrument();
    }

    public class PurchaseCreditNoteInstrumentFactory
    {
        public static PurchaseCreditNoteInstrumentFactory Factory { get; } = new PurchaseCreditNoteInstrumentFactory();
        public PurchaseCreditNoteInstrument CreateNew() => new PurchaseCreditNoteInstrument();
    }

    public class PurchaseBankPaymentInstrument : TradingBankInstrument
    {
        public PurchaseBankPaymentInstrument() : base(TradingAccountEntryTypeEnum.tatPayment) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedPurchaseAccountEntry();
    }

    public class PurchaseBankReceiptInstrument : TradingBankInstrument
    {
        public PurchaseBankReceiptInstrument() : base(TradingAccountEntryTypeEnum.tatReceipt) { }
        protected override PostedTradingAccountEntry NewEntry() => new PostedPurchaseAccountEntry();
    }

    public class PurchaseBankPaymentInstrumentFactory
    {
        public static PurchaseBankPaymentInstrumentFactory Factory { get; } = new PurchaseBankPaymentInstrumentFactory();
        public PurchaseBankPaymentInstrument CreateNew() => new PurchaseBankPaymentInstrument();
    }

    public class PurchaseBankReceiptInstrumentFactory
    {
        public static PurchaseBankReceiptInstrumentFactory Factory { get; } = new PurchaseBankReceiptInstrumentFactory();
        public PurchaseBankReceiptInstrument CreateNew() => new PurchaseBankReceiptInstrument();
    }
}
