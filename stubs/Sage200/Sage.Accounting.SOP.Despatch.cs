// Stands in for Sage 200's SOP despatches (Sage.Accounting.SOP despatch/receipt notes and their lines) and the record of
// which traceable bin item a despatch line took (Sage.Accounting.Stock.TraceSOPDespRcptLine), stored in the company's
// SOPDespatchReceipt, SOPDespatchReceiptLine and TraceSOPDespRcptLine tables. Only what the add-on calls.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SOPDespatchReceipt")]
    public class PersistentSOPDespatchReceipt : BusinessObject
    {
        protected Field _SOPDespatchReceipt;
        protected Field _DocumentNo;

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceipt => _SOPDespatchReceipt.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string DocumentNo { get { return _DocumentNo.GetString(); } set { _DocumentNo.Value = value; } }
    }

    [PersistentObject(TableName = "SOPDespatchReceiptLine")]
    public class PersistentSOPDespatchReceiptLine : BusinessObject
    {
        protected Field _SOPDespatchReceiptLine;
        protected Field _SOPDespatchReceipt;
        protected Field _DespatchReceiptQuantity;
        protected Field _OrderReturnNo;

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceiptLine", ColumnName = "SOPDespatchReceiptLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptLine => _SOPDespatchReceiptLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptDbKey { get { return _SOPDespatchReceipt.GetDbKey(); } set { _SOPDespatchReceipt.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DespatchReceiptQuantity { get { return _DespatchReceiptQuantity.GetDecimal(); } set { _DespatchReceiptQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnNo { get { return _OrderReturnNo.GetString(); } set { _OrderReturnNo.Value = value; } }
    }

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

namespace Sage.Accounting.SOP
{
    public class SOPDespatchReceipt : PersistentSOPDespatchReceipt { }

    public class SOPDespatchReceipts : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchReceipt());
    }

    public class SOPDespatchReceiptLine : PersistentSOPDespatchReceiptLine { }

    public class SOPDespatchReceiptLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchReceiptLine());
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
