/*
 * Maps sales order return lines into a read-only persistent object and adds dimensions and a
 * volume drawn from other tables, as each column's metadata attribute names its source table. Each
 * public property reads its value from a protected Field that the attribute binds by name through
 * FieldPropertyName. Dimensions come back as nullable decimals, so a missing value stays null.
 * CalculatedVolume builds a volume from the three dimensions and does not read the stored Volume
 * column.
 */
using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    /// <summary>
    /// SOPOrderReturnLine is the base table. Columns taken from SOPStandardItemLink or
    /// ObbezoDistStockItem name that table in their own MetaDataFieldAttribute instead.
    /// </summary>
    [PersistentObjectAttribute(TableName = "SOPOrderReturnLine")]
    public class SOPLineVolumeView : PersistentObject
    {
        /// <summary>
        /// Each FIELD_ constant holds the column name, so callers can use it in filters. Its paired
        /// protected Field must match the FieldPropertyName given in the property's attribute, or
        /// that property has nothing to read.
        /// </summary>
        public const string FIELD_SOPORDERRETURNID = "SOPOrderReturnID";
        protected Field _SOPOrderReturnID;
        public const string FIELD_SOPORDERRETURNLINEID = "SOPOrderReturnLineID";
        protected Field _SOPOrderReturnLineID;
        public const string FIELD_ITEMCODE = "ItemCode";
        protected Field _ItemCode;
        public const string FIELD_ITEMID = "ItemID";
        protected Field _ItemID;
        public const string FIELD_LENGTH = "Length";
        protected Field _Length;
        public const string FIELD_WIDTH = "Width";
        protected Field _Width;
        public const string FIELD_HEIGHT = "Height";
        protected Field _Height;
        public const string FIELD_VOLUME = "Volume";
        protected Field _Volume;

        [MetaDataFieldAttribute(TableName = "SOPOrderReturnLine", ColumnName = "SOPOrderReturnID", FieldPropertyName = "_SOPOrderReturnID", DbType = DbType.Int64, Precision = 15)]
        public long SOPOrderReturnID
        {
            get
            {
                return _SOPOrderReturnID.GetInt64();
            }
        }

        [MetaDataFieldAttribute(TableName = "SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", FieldPropertyName = "_SOPOrderReturnLineID", DbType = DbType.Int64, Precision = 15)]
        public long SOPOrderReturnLineID
        {
            get
            {
                return _SOPOrderReturnLineID.GetInt64();
            }
        }

        [MetaDataFieldAttribute(TableName = "SOPOrderReturnLine", ColumnName = "ItemCode", FieldPropertyName = "_ItemCode", DbType = DbType.String, Precision = 30)]
        public string ItemCode
        {
            get
            {
                return _ItemCode.GetString();
            }
        }

        /// <summary>
        /// ItemID is read from SOPStandardItemLink, not the base table, and is returned as a DbKey
        /// rather than a long.
        /// </summary>
        [MetaDataFieldAttribute(TableName = "SOPStandardItemLink", ColumnName = "ItemID", FieldPropertyName = "_ItemID", DbType = DbType.Int64, Precision = 15)]
        public DbKey ItemID
        {
            get
            {
                return _ItemID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoDistStockItem", ColumnName = "Length", FieldPropertyName = "_Length", DbType = DbType.Decimal, Precision = 11)]
        public decimal? Length
        {
            get
            {
                // IsNull is checked before GetDecimal so an absent dimension yields null instead
                // of a number.
                return _Length.IsNull ? null : (decimal?)_Length.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoDistStockItem", ColumnName = "Width", FieldPropertyName = "_Width", DbType = DbType.Decimal, Precision = 11)]
        public decimal? Width
        {
            get
            {
                return _Width.IsNull ? null : (decimal?)_Width.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoDistStockItem", ColumnName = "Height", FieldPropertyName = "_Height", DbType = DbType.Decimal, Precision = 11)]
        public decimal? Height
        {
            get
            {
                return _Height.IsNull ? null : (decimal?)_Height.GetDecimal();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoDistStockItem", ColumnName = "Volume", FieldPropertyName = "_Volume", DbType = DbType.Decimal, Precision = 11)]
        public decimal? Volume
        {
            get
            {
                return _Volume.IsNull ? null : (decimal?)_Volume.GetDecimal();
            }
        }

        public decimal CalculatedVolume()
        {
            // A null, zero or negative dimension returns 0, so callers cannot tell a missing
            // dimension from a zero volume.
            if (!Length.HasValue || !Width.HasValue || !Height.HasValue || Length.Value <= 0 || Width.Value <= 0 || Height.Value <= 0)
            {
                return 0;
            }

            // The product is divided by 1,000,000. For example, 200 × 100 × 50 gives 1,000,000,
            // which returns 1, and 10 × 10 × 10 returns 0.001.
            return (Length.Value * Width.Value * Height.Value) / 1000000;
        }

        public SOPLineVolumeView()
        {
        }
    }
}
