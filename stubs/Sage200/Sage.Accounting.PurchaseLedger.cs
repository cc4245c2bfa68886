// Stands in for Sage 200's purchase ledger (Sage.Accounting.PurchaseLedger): supplier accounts, stored in the
// company's PLSupplierAccount table. Only what the add-on calls.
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
    public class Supplier : PersistentPLSupplierAccount { }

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
