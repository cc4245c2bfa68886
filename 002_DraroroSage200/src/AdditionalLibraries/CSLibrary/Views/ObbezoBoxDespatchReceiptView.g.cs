using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    [PersistentObjectAttribute(TableName = "ObbezoWABBoxDespatchReceipt")]
    public class ObbezoBoxDespatchReceiptView : PersistentObject
    {
        #region Fields
        public const string FIELD_SICONWABBOXDESPATCHRECEIPTID = "ObbezoWABBoxDespatchReceiptID";
        protected Field _ObbezoWABBoxDespatchReceiptID;
        public const string FIELD_SOPDESPATCHRECEIPTID = "SOPDespatchReceiptID";
        protected Field _SOPDespatchReceiptID;
        public const string FIELD_SICONWABBOXID = "ObbezoWABBoxID";
        protected Field _ObbezoWABBoxID;
        #endregion

        #region Properties
        [MetaDataFieldAttribute(TableName = "ObbezoWABBoxDespatchReceipt", ColumnName = "ObbezoWABBoxDespatchReceiptID", FieldPropertyName = "_ObbezoWABBoxDespatchReceiptID", DbType = DbType.Int64)]
        public DbKey ObbezoWABBoxDespatchReceiptID
        {
            get
            {
                return _ObbezoWABBoxDespatchReceiptID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBoxDespatchReceipt", ColumnName = "SOPDespatchReceiptID", FieldPropertyName = "_SOPDespatchReceiptID", DbType = DbType.Int64)]
        public DbKey SOPDespatchReceiptID
        {
            get
            {
                return _SOPDespatchReceiptID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBoxDespatchReceipt", ColumnName = "ObbezoWABBoxID", FieldPropertyName = "_ObbezoWABBoxID", DbType = DbType.Int64)]
        public DbKey ObbezoWABBoxID
        {
            get
            {
                return _ObbezoWABBoxID.GetDbKey();
            }
        }

        #endregion

    }
}
