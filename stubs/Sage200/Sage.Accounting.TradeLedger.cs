// Stands in for Sage 200's Sage.Accounting.TradeLedger: the trader (customer or supplier account) that both ledgers
// share, its main address, the entries posted to its account (with the invoice/credit note instruments and their
// nominal and tax analysis, the bank instruments that post receipts and payments, and the reversal of an entry), and
// the types of trading account (ledger) entries, whose values are the
// SYSTraderTranTypeID of posted ledger transactions.
using System;
using System.Data;
using Sage.Accounting.CashBook;
using Sage.Accounting.Common;
using Sage.Accounting.SystemManager;
using Sage.Accounting.TaxModule;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting.TradeLedger
{
    public enum TradingAccountEntryTypeEnum
    {
        tatInvoice = 1,
        tatCreditNote = 2,
        tatReceipt = 3,
        tatPayment = 4,
        DebitCreditAdjustment = 5,
        CreditDebitAdjustment = 6,
        SalesInvoice = tatInvoice,
        SalesCredit = tatCreditNote
    }

    /// <summary>
    /// A customer or supplier account. The ledgers map the key, account number and name onto their own tables'
    /// columns; the columns below are the same in both.
    /// </summary>
    public abstract class Trader : BusinessObject
    {
        protected Field _OnHold;
        protected Field _TaxCode;
        protected Field _CountryCode;
        protected Field _AddressLine1;
        protected Field _AddressLine2;
        protected Field _AddressLine3;
        protected Field _AddressLine4;
        protected Field _City;
        protected Field _County;
        protected Field _PostCode;
        protected Field _Country;
        protected Field _DefaultNominal;

        /// <summary>The account's key (its trading account).</summary>
        public abstract DbKey TradingAccountID { get; }
        public abstract string Reference { get; set; }
        public abstract string Name { get; set; }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool OnHold { get { return _OnHold.GetBoolean(); } set { _OnHold.Value = value; } }

        [MetaDataField(FieldPropertyName = "_TaxCode", ColumnName = "SYSTaxRateID", DbType = DbType.Int64)]
        public virtual DbKey DefaultTaxCodeDbKey { get { return _TaxCode.GetDbKey(); } set { _TaxCode.Value = value; } }

        public virtual TaxCode DefaultTaxCode
        {
            get { return (TaxCode)GetForeignObject(new TaxCode(), DefaultTaxCodeDbKey); }
            set { DefaultTaxCodeDbKey = value?.SYSTaxRate; }
        }

        [MetaDataField(FieldPropertyName = "_DefaultNominal", ColumnName = "DefaultNominalAccountID", DbType = DbType.Int64)]
        public virtual DbKey DefaultNominalCodeDbKey { get { return _DefaultNominal.GetDbKey(); } set { _DefaultNominal.Value = value; } }

        /// <summary>The nominal account the account's invoices and credit notes post to by default, or null.</summary>
        public virtual NominalSpecification DefaultNominalCode => ((NominalLedger.NominalCode)GetForeignObject(new NominalLedger.NominalCode(), DefaultNominalCodeDbKey))?.NominalSpecification;

        [MetaDataField(FieldPropertyName = "_CountryCode", ColumnName = "SYSCountryCodeID", DbType = DbType.Int64)]
        public virtual DbKey CountryCodeDbKey { get { return _CountryCode.GetDbKey(); } set { _CountryCode.Value = value; } }

        public virtual CountryCode CountryCode
        {
            get { return (CountryCode)GetForeignObject(new CountryCode(), CountryCodeDbKey); }
            set { CountryCodeDbKey = value?.SYSCountryCode; }
        }

        [MetaDataField(DbType = DbType.String)]
        public virtual string AddressLine1 { get { return _AddressLine1.GetString(); } set { _AddressLine1.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string AddressLine2 { get { return _AddressLine2.GetString(); } set { _AddressLine2.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string AddressLine3 { get { return _AddressLine3.GetString(); } set { _AddressLine3.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string AddressLine4 { get { return _AddressLine4.GetString(); } set { _AddressLine4.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string City { get { return _City.GetString(); } set { _City.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string County { get { return _County.GetString(); } set { _County.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string PostCode { get { return _PostCode.GetString(); } set { _PostCode.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string Country { get { return _Country.GetString(); } set { _Country.Value = value; } }

        /// <summary>The account's trading details; the stand-in's accounts all trade in the company's base currency.</summary>
        public TradingAccount TradingAccount => new TradingAccount();

        /// <summary>The account's main address (its address fields).</summary>
        public TraderAddress MainAddress => new TraderAddress(this);
    }

    public class TradingAccount
    {
        public Currency Currency { get; } = new Currency { ThisIsBaseCurrency = true };
    }

    /// <summary>A trader's main address: reads and writes the trader's own address fields.</summary>
    public class TraderAddress
    {
        private readonly Trader _trader;
        public TraderAddress(Trader trader) { _trader = trader; }

        public string AddressLine1 { get { return _trader.AddressLine1; } set { _trader.AddressLine1 = value; } }
        public string AddressLine2 { get { return _trader.AddressLine2; } set { _trader.AddressLine2 = value; } }
        public string AddressLine3 { get { return _trader.AddressLine3; } set { _trader.AddressLine3 = value; } }
        public string AddressLine4 { get { return _trader.AddressLine4; } set { _trader.AddressLine4 = value; } }
        public string City { get { return _trader.City; } set { _trader.City = value; } }
        public string County { get { return _trader.County; } set { _trader.County = value; } }
        public string PostCode { get { return _trader.PostCode; } set { _trader.PostCode = value; } }
        public string Country { get { return _trader.Country; } set { _trader.Country = value; } }
        public CountryCode CountryCode { get { return _trader.CountryCode; } set { _trader.CountryCode = value; } }
    }

    /// <summary>
    /// An entry posted to a trader's account. Values are signed: entries that credit the account are negative (sales
    /// ledger credit notes and receipts, purchase ledger credit notes and payments). Each ledger maps it onto its
    /// own posted-transaction table.
    /// </summary>
    public abstract class PostedTradingAccountEntry : BusinessObject
    {
        protected Field _URN;
        protected Field _EntryType;
        protected Field _TransactionOrigin;
        protected Field _InstrumentNo;
        protected Field _SecondReferenceNo;
        protected Field _InstrumentDate;
        protected Field _DueDate;
        protected Field _PostedDate;
        protected Field _DocumentNetValue;
        protected Field _DocumentTaxValue;
        protected Field _DocumentGrossValue;
        protected Field _DocumentOutstandingValue;

        /// <summary>The entry's own key.</summary>
        public DbKey AccountEntryID => PrimaryKey.GetDbKey();
        public abstract DbKey TraderDbKey { get; set; }
        /// <summary>Whether an entry of this type credits the account in this ledger.</summary>
        protected abstract bool Credits(Sage.Accounting.TradingAccountEntryTypeEnum type);

        [MetaDataField(FieldPropertyName = "_URN", ColumnName = "UniqueReferenceNumber", DbType = DbType.Int64)]
        public virtual long URN { get { return _URN.GetInt64(); } set { _URN.Value = value; } }

        [MetaDataField(FieldPropertyName = "_EntryType", ColumnName = "SYSTraderTranTypeID", DbType = DbType.Int64)]
        public virtual Sage.Accounting.TradingAccountEntryTypeEnum EntryType { get { return (Sage.Accounting.TradingAccountEntryTypeEnum)_EntryType.GetInt32(); } set { _EntryType.Value = value; } }

        public string EntryTypeString => EntryType.ToString();

        [MetaDataField(DbType = DbType.Int64)]
        public virtual Sage.Accounting.SalesLedger.TransactionOrigin TransactionOrigin { get { return (Sage.Accounting.SalesLedger.TransactionOrigin)_TransactionOrigin.GetInt32(); } set { _TransactionOrigin.Value = value; } }

        [MetaDataField(FieldPropertyName = "_InstrumentNo", ColumnName = "TransactionReference", DbType = DbType.String)]
        public virtual string InstrumentNo { get { return _InstrumentNo.GetString(); } set { _InstrumentNo.Value = value; } }

        [MetaDataField(FieldPropertyName = "_InstrumentNo", ColumnName = "TransactionReference", DbType = DbType.String)]
        public virtual string DocumentNo => InstrumentNo;

        [MetaDataField(FieldPropertyName = "_SecondReferenceNo", ColumnName = "SecondReference", DbType = DbType.String)]
        public virtual string SecondReferenceNo { get { return _SecondReferenceNo.GetString(); } set { _SecondReferenceNo.Value = value; } }

        [MetaDataField(FieldPropertyName = "_InstrumentDate", ColumnName = "TransactionDate", DbType = DbType.DateTime)]
        public virtual DateTime InstrumentDate { get { return _InstrumentDate.GetDateTime(); } set { _InstrumentDate.Value = value; } }

        [MetaDataField(FieldPropertyName = "_InstrumentDate", ColumnName = "TransactionDate", DbType = DbType.DateTime)]
        public virtual DateTime TransactionDate => InstrumentDate;

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DueDate { get { return _DueDate.GetDateTime(); } set { _DueDate.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime PostedDate { get { return _PostedDate.GetDateTime(); } set { _PostedDate.Value = value; } }

        [MetaDataField(FieldPropertyName = "_DocumentNetValue", ColumnName = "DocumentGoodsValue", DbType = DbType.Decimal)]
        public virtual decimal DocumentNetValue { get { return _DocumentNetValue.GetDecimal(); } set { _DocumentNetValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DocumentTaxValue { get { return _DocumentTaxValue.GetDecimal(); } set { _DocumentTaxValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DocumentGrossValue { get { return _DocumentGrossValue.GetDecimal(); } set { _DocumentGrossValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DocumentOutstandingValue { get { return _DocumentOutstandingValue.GetDecimal(); } set { _DocumentOutstandingValue.Value = value; } }

        /// <summary>Posts this (new) entry to the trader's account with the next URN of the ledger.</summary>
        internal void Post(DbKey trader, Sage.Accounting.TradingAccountEntryTypeEnum type, string reference, string secondReference, DateTime date, decimal net, decimal tax)
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                decimal sign = Credits(type) ? -1 : 1;
                TraderDbKey = trader;
                EntryType = type;
                TransactionOrigin = (Sage.Accounting.SalesLedger.TransactionOrigin)type;
                CompanyStore.EnsureSchema(Map, null);
                URN = Convert.ToInt64(CompanyStore.Rows("SELECT COALESCE(MAX([UniqueReferenceNumber]), 0) + 1 FROM [" + Map.Table + "]")[0][0]);
                InstrumentNo = reference;
                SecondReferenceNo = secondReference;
                InstrumentDate = date;
                DueDate = date;
                PostedDate = Sage.Common.Clock.Today;
                DocumentNetValue = sign * Math.Abs(net);
                DocumentTaxValue = sign * Math.Abs(tax);
                DocumentGrossValue = DocumentOutstandingValue = DocumentNetValue + DocumentTaxValue;
                Update();
                transaction.Commit();
            }
        }

        /// <summary>Takes an allocated amount off the entry's outstanding value.</summary>
        internal void Allocate(decimal amount)
        {
            decimal left = Math.Abs(DocumentOutstandingValue) - Math.Abs(amount);
            if (left < 0) throw new InvalidOperationException("Entry " + URN + " has only " + Math.Abs(DocumentOutstandingValue) + " outstanding to allocate.");
            DocumentOutstandingValue = Math.Sign(DocumentOutstandingValue) * left;
            Update();
        }

        /// <summary>An instrument that posts the opposite of a receipt or payment and allocates the two together.</summary>
        public Instrument CreateReverseBankSettlementInstrument() => new ReversalInstrument(this);

        /// <summary>An instrument that posts the opposite of an invoice or credit note and allocates the two together.</summary>
        public Instrument CreateReverseNotificationInstrument() => new ReversalInstrument(this);

        private class ReversalInstrument : Instrument
        {
            private readonly PostedTradingAccountEntry _entry;
            public ReversalInstrument(PostedTradingAccountEntry entry) { _entry = entry; }

            public override void Update()
            {
                Sage.Accounting.TradingAccountEntryTypeEnum type;
                switch (_entry.EntryType)
                {
                    case Sage.Accounting.TradingAccountEntryTypeEnum.tatInvoice: type = Sage.Accounting.TradingAccountEntryTypeEnum.tatCreditNote; break;
                    case Sage.Accounting.TradingAccountEntryTypeEnum.tatCreditNote: type = Sage.Accounting.TradingAccountEntryTypeEnum.tatInvoice; break;
                    case Sage.Accounting.TradingAccountEntryTypeEnum.tatReceipt: type = Sage.Accounting.TradingAccountEntryTypeEnum.tatPayment; break;
                    case Sage.Accounting.TradingAccountEntryTypeEnum.tatPayment: type = Sage.Accounting.TradingAccountEntryTypeEnum.tatReceipt; break;
                    default: throw new InvalidOperationException("Entry " + _entry.URN + " is not an invoice, credit note, receipt or payment.");
                }
                using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                {
                    PostedTradingAccountEntry reversal = (PostedTradingAccountEntry)Activator.CreateInstance(_entry.GetType());
                    reversal.Post(_entry.TraderDbKey, type, _entry.InstrumentNo, "Reversal of " + _entry.URN, Sage.Common.Clock.Today, _entry.DocumentNetValue, _entry.DocumentTaxValue);
                    decimal amount = Math.Min(Math.Abs(_entry.DocumentOutstandingValue), Math.Abs(reversal.DocumentOutstandingValue));
                    _entry.Allocate(amount);
                    reversal.Allocate(amount);
                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>A line of an instrument's nominal analysis: the account and the goods amount posted to it.</summary>
    public class NominalAnalysisItem
    {
        public NominalSpecification NominalSpecification { get; set; }
        public decimal Amount { get; set; }
        public string Narrative { get; set; }
    }

    /// <summary>A line of an instrument's tax analysis: the goods under one tax code and the tax on them.</summary>
    public class TaxAnalysisItem
    {
        public TaxCode TaxCode { get; set; }
        public decimal Goods { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>Set while the caller adjusts the tax amount itself (no recalculation from the goods).</summary>
        public bool CalculationFlag { get; set; }
    }

    /// <summary>An instrument's analysis lines; a new instrument starts with one blank line.</summary>
    public class AnalysisItems<T> : System.Collections.Generic.List<T> where T : new()
    {
        public AnalysisItems() { Add(new T()); }

        public object AddNew()
        {
            T item = new T();
            Add(item);
            return item;
        }
    }

    public class NominalAnalysisItems : AnalysisItems<NominalAnalysisItem> { }

    public class TaxAnalysisItems : AnalysisItems<TaxAnalysisItem> { }

    /// <summary>
    /// An invoice or credit note to a trader's account: its nominal and tax analysis must add up to its net and tax
    /// values, and updating it posts the entry (net and tax) to the account.
    /// </summary>
    public abstract class TradingInstrument : Instrument
    {
        private readonly Sage.Accounting.TradingAccountEntryTypeEnum _type;
        protected TradingInstrument(Sage.Accounting.TradingAccountEntryTypeEnum type) { _type = type; }

        public Trader Trader { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal NetValue { get; set; }
        /// <summary>The goods value: the net value.</summary>
        public decimal GoodsValue { get { return NetValue; } set { NetValue = value; } }
        public decimal TaxValue { get; set; }
        /// <summary>Why the instrument is held in query, if it is.</summary>
        public string Queried { get; set; }
        public NominalAnalysisItems NominalAnalysisItems { get; } = new NominalAnalysisItems();
        public TaxAnalysisItems TaxAnalysisItems { get; } = new TaxAnalysisItems();
        public CurrencyCoordinator CurrencyCoordinator { get; } = new CurrencyCoordinator();
        public CurrencyRates DocumentToBaseCurrencyRate { get; } = new CurrencyRates();

        /// <summary>The URN the instrument was posted under (0 before it is posted).</summary>
        public Sage.Accounting.NominalLedger.PostingReference PostingReference => new Sage.Accounting.NominalLedger.PostingReference { URN = ActualPostedAccountEntry?.URN ?? 0 };

        /// <summary>The entry the instrument posted.</summary>
        public PostedTradingAccountEntry ActualPostedAccountEntry { get; private set; }

        /// <summary>Project costing analysis posted with the instrument (purchase instruments).</summary>
        internal Sage.Accounting.ProjectCosting.Integration.PCProjectPurchaseAnalysisCoordinator ProjectCoordinator { get; set; }

        protected abstract PostedTradingAccountEntry NewEntry();

        public override void Validate()
        {
            if (Trader == null || Trader.TradingAccountID.IsNull) throw new InvalidOperationException("The account to post to is needed.");
            if (string.IsNullOrEmpty(InstrumentNo)) throw new InvalidOperationException("The reference is needed.");
            decimal nominal = 0, goods = 0, tax = 0;
            foreach (NominalAnalysisItem item in NominalAnalysisItems)
            {
                if (item.Amount != 0 && item.NominalSpecification == null) throw new InvalidOperationException("Each nominal analysis line needs a nominal account.");
                nominal += item.Amount;
            }
            foreach (TaxAnalysisItem item in TaxAnalysisItems)
            {
                if ((item.Goods != 0 || item.TaxAmount != 0) && item.TaxCode == null) throw new InvalidOperationException("Each tax analysis line needs a tax code.");
                goods += item.Goods;
                tax += item.TaxAmount;
            }
            decimal projects = ProjectCoordinator != null && ProjectCoordinator.UseDetails ? ProjectCoordinator.GoodsValue : 0;
            if (nominal + projects != NetValue) throw new InvalidOperationException("The nominal analysis (" + (nominal + projects) + ") does not match the net value (" + NetValue + ").");
            if (goods != NetValue) throw new InvalidOperationException("The tax analysis goods (" + goods + ") do not match the net value (" + NetValue + ").");
            if (tax != TaxValue) throw new InvalidOperationException("The tax analysis (" + tax + ") does not match the tax value (" + TaxValue + ").");
        }

        public override void Update()
        {
            Validate();
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                PostedTradingAccountEntry entry = NewEntry();
                entry.Post(Trader.TradingAccountID, _type, InstrumentNo, SecondReferenceNo, InstrumentDate, NetValue, TaxValue);
                if (DueDate != DateTime.MinValue) { entry.DueDate = DueDate; entry.Update(); }
                ProjectCoordinator?.Post(entry);
                transaction.Commit();
                ActualPostedAccountEntry = entry;
            }
        }
    }

    /// <summary>An invoice or credit note (as opposed to a bank instrument).</summary>
    public abstract class TradingNotificationInstrument : TradingInstrument
    {
        protected TradingNotificationInstrument(Sage.Accounting.TradingAccountEntryTypeEnum type) : base(type) { }
    }

    /// <summary>A receipt or payment through a bank, posted to the trader's account by <see cref="Update"/>.</summary>
    public abstract class TradingBankInstrument : Instrument
    {
        private readonly Sage.Accounting.TradingAccountEntryTypeEnum _type;
        protected TradingBankInstrument(Sage.Accounting.TradingAccountEntryTypeEnum type) { _type = type; }

        public Trader Trader { get; set; }
        public Bank Bank { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public decimal NetValue { get; set; }

        /// <summary>The entry the instrument posted.</summary>
        public PostedTradingAccountEntry ActualPostedAccountEntry { get; private set; }

        protected abstract PostedTradingAccountEntry NewEntry();

        public override void Validate()
        {
            if (Trader == null || Trader.TradingAccountID.IsNull) throw new InvalidOperationException("The account to post to is needed.");
            if (Bank == null || Bank.CBBankAccountID.IsNull) throw new InvalidOperationException("The bank account to post to is needed.");
        }

        public override void Update()
        {
            Validate();
            PostedTradingAccountEntry entry = NewEntry();
            entry.Post(Trader.TradingAccountID, _type, InstrumentNo, SecondReferenceNo, InstrumentDate, NetValue, 0);
            ActualPostedAccountEntry = entry;
        }
    }
}

namespace Sage.Accounting
{
    /// <summary>The same entry types as Sage.Accounting.TradeLedger's, under the name the ledger coordinators use.</summary>
    public enum TradingAccountEntryTypeEnum
    {
        tatInvoice = 1,
        tatCreditNote = 2,
        tatReceipt = 3,
        tatPayment = 4,
        DebitCreditAdjustment = 5,
        CreditDebitAdjustment = 6,
        SalesInvoice = tatInvoice,
        SalesCredit = tatCreditNote
    }
}
