// Stands in for Sage 200's sales ledger (Sage.Accounting.SalesLedger): customer accounts, stored in the company's
// SLCustomerAccount table. Only what the add-on calls.
using System.Data;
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
    public class Customer : PersistentSLCustomerAccount { }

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
