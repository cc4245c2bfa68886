// Stands in for Sage 200's cash book (Sage.Accounting.CashBook): bank accounts, stored in the company's
// CBBankAccount table. Only what the add-on calls.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "CBBankAccount")]
    public class PersistentBank : BusinessObject
    {
        protected Field _CBBankAccount;
        protected Field _Reference;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_CBBankAccount", ColumnName = "CBBankAccountID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey CBBankAccountID => _CBBankAccount.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }
}

namespace Sage.Accounting.CashBook
{
    public class Bank : PersistentBank { }

    public class Banks : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new Bank());
        public new Bank First => (Bank)base.First;
    }

    public class BankFactory
    {
        public static BankFactory Factory { get; } = new BankFactory();

        /// <summary>The bank account with this reference, or null.</summary>
        public Bank FetchBankWithReference(string reference)
        {
            Banks banks = new Banks();
            banks.Query.Filters.Add(new Filter("Reference", reference));
            banks.Find();
            return banks.First;
        }
    }
}
