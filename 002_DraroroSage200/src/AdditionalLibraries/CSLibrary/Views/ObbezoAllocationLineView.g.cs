using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    [PersistentObjectAttribute(TableName = "ObbezoAllocationLine")]
    public class ObbezoAllocationLineView : PersistentObject
    {
        #region Fields
        public const string FIELD_SICONALLOCATIONLINEID = "ObbezoAllocationLineID";
        protected Field _ObbezoAllocationLineID;
        public const string FIELD_ALLOCATIONID = "AllocationID";
        protected Field _AllocationID;
        public const string FIELD_TYPEID = "TypeID";
        protected Field _TypeID;
        public const string FIELD_FOREIGNID = "ForeignID";
        protected Field _ForeignID;
        public const string FIELD_ITEMID = "ItemID";
        protected Field _ItemID;
        public const string FIELD_WAREHOUSEITEMID = "WarehouseItemID";
        protected Field _WarehouseItemID;
        public const string FIELD_REFERENCE = "Reference";
        protected Field _Reference;
        public const string FIELD_SECONDREF = "SecondRef";
        protected Field _SecondRef;
        #endregion

        #region Properties
        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "ObbezoAllocationLineID", FieldPropertyName = "_ObbezoAllocationLineID", DbType = DbType.Int64)]
        public DbKey ObbezoAllocationLineID
        {
            get
            {
                return _ObbezoAllocationLineID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "AllocationID", FieldPropertyName = "_AllocationID", DbType = DbType.Int64)]
        public DbKey AllocationID
        {
            get
            {
                return _AllocationID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "TypeID", FieldPropertyName = "_TypeID", DbType = DbType.Int64)]
        public DbKey TypeID
        {
            get
            {
                return _TypeID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "ForeignID", FieldPropertyName = "_ForeignID", DbType = DbType.Int64)]
        public DbKey ForeignID
        {
            get
            {
                return _ForeignID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "ItemID", FieldPropertyName = "_ItemID", DbType = DbType.Int64)]
        public DbKey ItemID
        {
            get
            {
                return _ItemID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "WarehouseItemID", FieldPropertyName = "_WarehouseItemID", DbType = DbType.Int64)]
        public DbKey WarehouseItemID
        {
            get
            {
                return _WarehouseItemID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "Reference", FieldPropertyName = "_Reference", DbType = DbType.String)]
        public string Reference
        {
            get
            {
                return _Reference.GetString();
            }
        }

        [MetaDataFieldAttribute(TableName = "ObbezoAllocationLine", ColumnName = "SecondRef", FieldPropertyName = "_SecondRef", DbType = DbType.String)]
        public string SecondRef
        {
            get
            {
                return _SecondRef.GetString();
            }
        }

        #endregion

    }
}
