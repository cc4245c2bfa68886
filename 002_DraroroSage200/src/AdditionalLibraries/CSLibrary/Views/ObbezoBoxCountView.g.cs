using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    [PersistentObjectAttribute(TableName = "ObbezoWABSOPDespatchReceipt")]
    public class ObbezoBoxCountView : PersistentObject
    {
        #region Fields
        public const string FIELD_SICONWABSOPDESPATCHRECEIPTID = "ObbezoWABSOPDespatchReceiptID";
        protected Field _ObbezoWABSOPDespatchReceiptID;
        public const string FIELD_SOPDESPATCHRECEIPTID = "SOPDespatchReceiptID";
        protected Field _SOPDespatchReceiptID;
        public const string FIELD_NUMBEROFBOXES = "NumberOfBoxes";
        protected Field _NumberOfBoxes;
        #endregion

        #region Properties
        [MetaDataFieldAttribute(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "ObbezoWABSOPDespatchReceiptID", FieldPropertyName = "_ObbezoWABSOPDespatchReceiptID", DbType = DbType.Int64)]
        public DbKey ObbezoWABSOPDespatchReceiptID
        {
            get
            {
                return _ObbezoWABSOPDespatchReceiptID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", FieldPropertyName = "_SOPDespatchReceiptID", DbType = DbType.Int64)]
        public DbKey SOPDespatchReceiptID
        {
            get
            {
                return _SOPDespatchReceiptID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "NumberOfBoxes", FieldPropertyName = "_NumberOfBoxes", DbType = DbType.Int32)]
        public int NumberOfBoxes
        {
            get
            {
                return _NumberOfBoxes.GetInt32();
            }
        }

        #endregion

    }
}
