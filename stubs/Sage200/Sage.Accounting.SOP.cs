// Stands in for Sage 200's sales order processing objects (Sage.Accounting.SOP), stored in the company's SOP tables.
// Only what the add-on calls so far.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SOPOrderReturnLine")]
    public class PersistentSOPOrderReturnLine : BusinessObject
    {
        protected Field _SOPOrderReturnLine;
        protected Field _SOPOrderReturn;
        protected Field _PrintSequenceNumber;
        protected Field _ItemCode;
        protected Field _UnitSellingPrice;

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLine => _SOPOrderReturnLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturn.Value = value; } }

        [MetaDataField(DbType = DbType.Int16)]
        public virtual short PrintSequenceNumber { get { return _PrintSequenceNumber.GetInt16(); } set { _PrintSequenceNumber.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemCode { get { return _ItemCode.GetString(); } set { _ItemCode.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal UnitSellingPrice { get { return _UnitSellingPrice.GetDecimal(); } set { _UnitSellingPrice.Value = value; } }
    }
}

namespace Sage.Accounting.SOP
{
    public class SOPOrderReturnLine : PersistentSOPOrderReturnLine { }
}

namespace Sage.Accounting.SOP
{
    /// <summary>A sales document; only its analysis code mappings so far.</summary>
    public class SOPReturn
    {
        public Common.AnalysisCodeMappingCollection AnalysisCodeMappings => Common.AnalysisCodeMappingCollection.For("SOP Document");
    }
}
