// Stands in for Sage 200's Sage.Accounting.TaxModule: tax (VAT) codes, stored in the company's SYSTaxRate table.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SYSTaxRate")]
    public class PersistentTaxCode : BusinessObject
    {
        protected Field _SYSTaxRate;
        protected Field _Code;
        protected Field _Name;
        protected Field _TaxRate;

        [MetaDataField(FieldPropertyName = "_SYSTaxRate", ColumnName = "SYSTaxRateID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SYSTaxRate => _SYSTaxRate.GetDbKey();

        [MetaDataField(DbType = DbType.Int16)]
        public virtual short Code { get { return _Code.GetInt16(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }

        /// <summary>The rate in percent.</summary>
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TaxRate { get { return _TaxRate.GetDecimal(); } set { _TaxRate.Value = value; } }
    }
}

namespace Sage.Accounting.TaxModule
{
    public class TaxCode : PersistentTaxCode
    {
        public decimal Rate => TaxRate;
    }

    public class TaxCodes : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new TaxCode());
        public new TaxCode First => (TaxCode)base.First;
    }

    public class TaxCodeFactory
    {
        public static TaxCodeFactory Factory { get; } = new TaxCodeFactory();

        /// <summary>The tax code with this code number, or null.</summary>
        public TaxCode FetchTaxCodeWithCode(short code)
        {
            TaxCodes codes = new TaxCodes();
            codes.Query.Filters.Add(new Filter("Code", code));
            codes.Find();
            return codes.First;
        }
    }
}
