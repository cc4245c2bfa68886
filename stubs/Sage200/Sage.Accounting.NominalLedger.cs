// Stands in for Sage 200's nominal ledger objects (Sage.Accounting.NominalLedger), stored in the company's
// NLNominalAccount table. Only what the add-on calls so far.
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
    }
}
