// Stands in for Sage 200's nominal ledger objects (Sage.Accounting.NominalLedger), stored in the company's
// NLNominalAccount table, and an account's number / cost centre / department (Sage.Accounting.Common.NominalSpecification).
// Only what the add-on calls so far.
using System.Data;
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
}
