// Stands in for Sage 200's record of which traceable bin item a SOP despatch line took (Sage.Accounting.Stock.TraceSOPDespRcptLine),
// stored in the company's TraceSOPDespRcptLine table (the despatch notes and their lines are in Sage.Accounting.SOP.cs). Only what the add-on calls.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "TraceSOPDespRcptLine")]
    public class PersistentTraceSOPDespRcptLine : BusinessObject
    {
        protected Field _TraceSOPDespRcptLine;
        protected Field _SOPDespatchReceiptLine;
        protected Field _TraceableBinItem;

        [MetaDataField(FieldPropertyName = "_TraceSOPDespRcptLine", ColumnName = "TraceSOPDespRcptLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TraceSOPDespRcptLine => _TraceSOPDespRcptLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceiptLine", ColumnName = "SOPDespatchReceiptLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptLineDbKey { get { return _SOPDespatchReceiptLine.GetDbKey(); } set { _SOPDespatchReceiptLine.Value = value; } }

        [MetaDataField(FieldPropertyName = "_TraceableBinItem", ColumnName = "TraceableBinItemID", DbType = DbType.Int64)]
        public virtual DbKey TraceableBinItemDbKey { get { return _TraceableBinItem.GetDbKey(); } set { _TraceableBinItem.Value = value; } }
    }
}

namespace Sage.Accounting.Stock
{
    public class TraceSOPDespRcptLine : PersistentTraceSOPDespRcptLine { }

    public class TraceSOPDespRcptLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new TraceSOPDespRcptLine());
    }
}
