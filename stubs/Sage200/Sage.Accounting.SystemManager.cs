// Stands in for Sage 200's System Manager objects (Sage.Accounting.SystemManager): country codes, stored in the
// company's SYSCountryCode table. Only what the add-on calls.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SYSCountryCode")]
    public class PersistentCountryCode : BusinessObject
    {
        protected Field _SYSCountryCode;
        protected Field _Code;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_SYSCountryCode", ColumnName = "SYSCountryCodeID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SYSCountryCode => _SYSCountryCode.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Code { get { return _Code.GetString(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }
}

namespace Sage.Accounting.SystemManager
{
    public class CountryCode : PersistentCountryCode { }

    public class CountryCodes : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new CountryCode());
        public new CountryCode First => (CountryCode)base.First;
    }

    public class CountryCodeFactory
    {
        public static CountryCodeFactory Factory { get; } = new CountryCodeFactory();

        /// <summary>The country code with this code (e.g. "GB"), or null.</summary>
        public CountryCode Fetch(string code)
        {
            CountryCodes codes = new CountryCodes();
            codes.Query.Filters.Add(new Filter("Code", code));
            codes.Find();
            return codes.First;
        }
    }
}
