using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    [PersistentObjectAttribute(TableName = "ObbezoWABBox")]
    public class ObbezoBoxesView : PersistentObject
    {
        #region Fields
        public const string FIELD_SICONWABBOXID = "ObbezoWABBoxID";
        protected Field _ObbezoWABBoxID;
        public const string FIELD_SOPDESPATCHRECEIPTID = "SOPDespatchReceiptID";
        protected Field _SOPDespatchReceiptID;
        public const string FIELD_SHIPPINGTYPEID = "ShippingTypeID";
        protected Field _ShippingTypeID;
        public const string FIELD_IDENTIFICATIONNO = "IdentificationNo";
        protected Field _IdentificationNo;
        public const string FIELD_HEIGHT = "Height";
        protected Field _Height;
        public const string FIELD_LENGTH = "Length";
        protected Field _Length;
        public const string FIELD_WIDTH = "Width";
        protected Field _Width;
        public const string FIELD_WEIGHT = "Weight";
        protected Field _Weight;
        #endregion

        #region Properties
        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "ObbezoWABBoxID", FieldPropertyName = "_ObbezoWABBoxID", DbType = DbType.Int64)]
        public DbKey ObbezoWABBoxID
        {
            get
            {
                return _ObbezoWABBoxID.GetDbKey();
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

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "ShippingTypeID", FieldPropertyName = "_ShippingTypeID", DbType = DbType.Int64)]
        public DbKey ShippingTypeID
        {
            get
            {
                return _ShippingTypeID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "IdentificationNo", FieldPropertyName = "_IdentificationNo", DbType = DbType.String)]
        public string IdentificationNo
        {
            get
            {
                return _IdentificationNo.GetString();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "Height", FieldPropertyName = "_Height", DbType = DbType.Decimal, Precision = 19, Scale = 2)]
        public decimal Height
        {
            get
            {
                return _Height.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "Length", FieldPropertyName = "_Length", DbType = DbType.Decimal, Precision = 19, Scale = 2)]
        public decimal Length
        {
            get
            {
                return _Length.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "Width", FieldPropertyName = "_Width", DbType = DbType.Decimal, Precision = 19, Scale = 2)]
        public decimal Width
        {
            get
            {
                return _Width.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoWABBox", ColumnName = "Weight", FieldPropertyName = "_Weight", DbType = DbType.Decimal, Precision = 19, Scale = 2)]
        public decimal Weight
        {
            get
            {
                return _Weight.GetDecimal();
            }
        }


        #endregion

        #region Additions
        public string BoxItemJoinField
        {
            get
            {
                switch ((long)ShippingTypeID)
                {
                    case 0:
                        return TableNames.ObbezoBoxMailingCarrier;
                    case 1:
                        return TableNames.ObbezoBoxCourier;
                    case 2:
                        return TableNames.ObbezoBoxDespatchNote;
                    case 3:
                        return TableNames.ObbezoBoxDistance;
                    case 4:
                        return TableNames.ObbezoBoxStockCarrier;
                    case 5:
                        return TableNames.ObbezoBoxesNoTransport;
                    default:
                        break;
                }
                return null; 
            }
        }

        #endregion
    }
}
