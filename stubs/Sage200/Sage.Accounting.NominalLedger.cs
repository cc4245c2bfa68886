// Stands in for Sage 200's nominal ledger objects (Sage.Accounting.NominalLedger), stored in the company's
// NLNominalAccount table, an account's number / cost centre / department (Sage.Accounting.Common.NominalSpecification),
// and manual journals, posted as NLPostedNominalTran rows under one URN. Only what the add-on calls so far.
using System.Data;
using System.Linq;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting.NominalLedger
{
    [PersistentObject(TableName = "NLNominalAccount")]
    public class NominalCode : BusinessObject
    {
        protected Field _NominalCode, _Reference, _CostCentre, _Department, _Name;

        [MetaDataField(FieldPropertyName = "_NominalCode", ColumnName = "NLNominalAccountID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey NominalCodeDbKey => _NominalCode.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Reference", ColumnName = "AccountNumber", DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string CostCentre { get { return _CostCentre.GetString(); } set { _CostCentre.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Department { get { return _Department.GetString(); } set { _Department.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }

        public virtual Common.NominalSpecification NominalSpecification => new Common.NominalSpecification(Reference, CostCentre, Department);
    }

    public class NominalCodes : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new NominalCode());
        public new NominalCode First => (NominalCode)base.First;
    }

    public class NominalCodesFactory
    {
        public static NominalCodesFactory Factory { get; } = new NominalCodesFactory();

        public NominalCodes CreateNew() => new NominalCodes();
    }

    public class NominalCodeFactory
    {
        public static NominalCodeFactory Factory { get; } = new NominalCodeFactory();

        /// <summary>The account with this number, cost centre and department, or null.</summary>
        public NominalCode FetchAllowNull(Common.NominalSpecification specification)
        {
            NominalCodes codes = new NominalCodes();
            codes.Query.Filters.Add(new Filter("Reference", specification.AccountNumber));
            codes.Query.Filters.Add(new Filter("CostCentre", specification.CostCentre ?? ""));
            codes.Query.Filters.Add(new Filter("Department", specification.Department ?? ""));
            codes.Find();
            return codes.First;
        }
    }
}

namespace Sage.Accounting.Common
{
    public class NominalSpecification
    {
        public NominalSpecification(string accountNumber, string costCentre, string department)
        {
            AccountNumber = accountNumber;
            CostCentre = costCentre;
            Department = department;
        }

        public string AccountNumber { get; set; }
        public string CostCentre { get; set; }
        public string Department { get; set; }
    }

    public class NominalSpecificationFactory
    {
        public static NominalSpecificationFactory Factory { get; } = new NominalSpecificationFactory();
        public NominalSpecification CreateNew(string accountNumber, string costCentre, string department) => new NominalSpecification(accountNumber, costCentre, department);
    }
}

namespace Sage.Accounting
{
    /// <summary>Whether a nominal entry carries input tax, output tax or none.</summary>
    public enum TaxTypeEnum { NotApplicable, InputTax, OutputTax }
}

namespace Sage.Accounting.NominalLedger
{
    /// <summary>An entry posted to a nominal account (NLPostedNominalTran): positive debits, negative credits.</summary>
    [PersistentObject(TableName = "NLPostedNominalTran")]
    public class PostedNominalEntry : BusinessObject
    {
        protected Field _NLPostedNominalTran, _URN, _AccountNumber, _CostCentre, _Department, _TransactionDate, _Reference, _Narrative, _Value, _TaxCode, _TaxType;

        [MetaDataField(FieldPropertyName = "_NLPostedNominalTran", ColumnName = "NLPostedNominalTranID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey NLPostedNominalTran => _NLPostedNominalTran.GetDbKey();
        [MetaDataField(FieldPropertyName = "_URN", ColumnName = "UniqueReferenceNumber", DbType = DbType.Int64)]
        public virtual long URN { get { return _URN.GetInt64(); } set { _URN.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string AccountNumber { get { return _AccountNumber.GetString(); } set { _AccountNumber.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string CostCentre { get { return _CostCentre.GetString(); } set { _CostCentre.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string Department { get { return _Department.GetString(); } set { _Department.Value = value; } }
        [MetaDataField(DbType = DbType.DateTime)]
        public virtual System.DateTime TransactionDate { get { return _TransactionDate.GetDateTime(); } set { _TransactionDate.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string Narrative { get { return _Narrative.GetString(); } set { _Narrative.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Value", ColumnName = "GoodsValueInBaseCurrency", DbType = DbType.Decimal)]
        public virtual decimal Value { get { return _Value.GetDecimal(); } set { _Value.Value = value; } }
        [MetaDataField(FieldPropertyName = "_TaxCode", ColumnName = "SYSTaxRateID", DbType = DbType.Int64)]
        public virtual DbKey TaxCodeDbKey { get { return _TaxCode.GetDbKey(); } set { _TaxCode.Value = value; } }
        [MetaDataField(DbType = DbType.Int32)]
        public virtual TaxTypeEnum TaxType { get { return (TaxTypeEnum)_TaxType.GetInt32(); } set { _TaxType.Value = value; } }
    }

    public class PostedNominalEntries : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PostedNominalEntry());
    }

    /// <summary>A line of a manual journal: a debit or a credit to a nominal account.</summary>
    public class NominalJournalEntry
    {
        public Common.NominalSpecification NominalSpecification { get; set; }
        public TaxTypeEnum TaxType { get; set; }
        public Sage.Accounting.TaxModule.TaxCode TaxCode { get; set; }
        public string Narrative { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
    }

    public class PostingReference
    {
        public long URN { get; internal set; }
    }

    /// <summary>A manual nominal journal: its lines must balance; updating it posts them under one URN.</summary>
    public class NominalManualJournalInstrument : Common.Instrument
    {
        private readonly System.Collections.Generic.List<NominalJournalEntry> _entries = new System.Collections.Generic.List<NominalJournalEntry>();

        public string InstrumentItemNarrative { get; set; }
        public string BatchReference { get; set; }
        public System.DateTime InstrumentDate { get; set; }
        public PostingReference PostingReference { get; } = new PostingReference();

        public NominalJournalEntry CreateNewInstrumentItem()
        {
            var entry = new NominalJournalEntry();
            _entries.Add(entry);
            return entry;
        }

        public override void Validate()
        {
            if (_entries.Count < 2) throw new System.InvalidOperationException("A journal needs at least two lines.");
            foreach (NominalJournalEntry entry in _entries)
                if (entry.NominalSpecification == null || string.IsNullOrEmpty(entry.NominalSpecification.AccountNumber))
                    throw new System.InvalidOperationException("Each journal line needs a nominal account.");
            decimal debits = _entries.Sum(e => e.DebitAmount), credits = _entries.Sum(e => e.CreditAmount);
            if (debits != credits) throw new System.InvalidOperationException("The journal does not balance: debits " + debits + ", credits " + credits + ".");
        }

        public override void Update()
        {
            Validate();
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                CompanyStore.EnsureSchema(new PostedNominalEntry().Map, null);
                long urn = System.Convert.ToInt64(CompanyStore.Rows("SELECT COALESCE(MAX([UniqueReferenceNumber]), 0) + 1 FROM [NLPostedNominalTran]")[0][0]);
                foreach (NominalJournalEntry entry in _entries)
                {
                    new PostedNominalEntry
                    {
                        URN = urn, AccountNumber = entry.NominalSpecification.AccountNumber, CostCentre = entry.NominalSpecification.CostCentre,
                        Department = entry.NominalSpecification.Department, TransactionDate = InstrumentDate, Reference = BatchReference,
                        Narrative = entry.Narrative ?? InstrumentItemNarrative, Value = entry.DebitAmount - entry.CreditAmount,
                        TaxCodeDbKey = entry.TaxCode?.SYSTaxRate, TaxType = entry.TaxType,
                    }.Update();
                }
                transaction.Commit();
                PostingReference.URN = urn;
            }
        }
    }

    public class NominalManualJournalInstrumentFactory
    {
        public static NominalManualJournalInstrumentFactory Factory { get; } = new NominalManualJournalInstrumentFactory();
        public NominalManualJournalInstrument CreateNew() => new NominalManualJournalInstrument();
    }
}
