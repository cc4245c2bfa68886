// Stands in for Sage 200's Sage.Accounting.TradeLedger: the trader (customer or supplier account) that both ledgers
// share, its main address, and the types of trading account (ledger) entries, whose values are the
// SYSTraderTranTypeID of posted ledger transactions.
using System.Data;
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

        /// <summary>The account's main address (its address fields).</summary>
        public TraderAddress MainAddress => new TraderAddress(this);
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
