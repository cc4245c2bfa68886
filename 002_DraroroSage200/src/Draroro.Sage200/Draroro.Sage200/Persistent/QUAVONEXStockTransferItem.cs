/*
 * Maps the QUAVONEXStockTransferItem table: one line of a stock transfer, naming a stock item, a
 * quantity and up to three bins (source, destination and transfer). Each link is kept as a pair: a
 * DbKey property over the ID column, and a transient object property that loads the linked row
 * from that key on first read and caches it. Setting a key clears the cached object when the key
 * differs; setting an object stores it and copies its primary key, or clears the key when null.
 * Source, stock item and transfer keys default to 0, while the destination and transfer bin keys
 * are nullable with no default.
 */
using System;
using System.ComponentModel;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.PersistentObjects;
using Sage.Accounting.Common.Forms;
using Sage.Common.Data;

namespace Draroro.Sage200
{
    // Five parent links: BinItem is linked three times, once each through DestinationBinItemID,
    // SourceBinItemID and TransferBinItemID; StockItem through StockItemID to ItemID; and
    // QUAVONEXStockTransfer through its ID. All five set CascadeAll for insert and delete.
    [PersistentObject(TableName = "QUAVONEXStockTransferItem", Name = "QUAVONEXStockTransferItem")]
    [System.Runtime.Serialization.DataContractAttribute (IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    [ParentRelationship(
         ParentObject = "Draroro.Sage200.Stock.BinItem"
        ,ParentKey = "BinItemID"
        ,ChildKey = "DestinationBinItemID"
        ,InsertOperation = InsertOperation.CascadeAll
        ,DeleteOperation = DeleteOperation.CascadeAll
        ,ParentTable = "BinItem"
    )]
    [ParentRelationship(
        ParentObject = "Draroro.Sage200.Stock.BinItem",
        ParentKey = "BinItemID",
        ChildKey = "SourceBinItemID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll,
        ParentTable = "BinItem")]
    [ParentRelationship(
        ParentObject = "Draroro.Sage200.Stock.BinItem",
        ParentKey = "BinItemID",
        ChildKey = "TransferBinItemID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll,
        ParentTable = "BinItem")]
    [ParentRelationship(
        ParentObject = "Draroro.Sage200.Stock.StockItem",
        ParentKey = "ItemID",
        ChildKey = "StockItemID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll,
        ParentTable = "StockItem")]
    [ParentRelationship(ParentObject = "QUAVONEXStockTransfer",
        ParentKey = "QUAVONEXStockTransferID",
        ChildKey = "QUAVONEXStockTransferID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll)]
    public class PersistentQUAVONEXStockTransferItem : PersistentObject
    {
        #region Metadata
        public const String FIELD_TLTDSTOCKTRANSFERITEM = "QUAVONEXStockTransferItem";
        protected Field    _QUAVONEXStockTransferItem;
        // Primary key of the transfer line, read-only and unique, with a getter only.
        [MetaDataField(
            ColumnName = "QUAVONEXStockTransferItemID"
            ,IsReadOnly = true
            ,AllowOverwrite = AllowOverwriteType.AdminOnly
            ,IsPrimaryKey = true
            ,IsIndexed = true
            ,IsUnique = true
            ,DbType = System.Data.DbType.Int64
                        ,Precision = 11
                        ,FormatMask = "-9999.99"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey QUAVONEXStockTransferItem
        {
            get
            {
                return _QUAVONEXStockTransferItem.GetDbKey() ;
            }
        }
        public const String FIELD_TLTDSTOCKTRANSFERDBKEY = "QUAVONEXStockTransferDbKey";
        protected Field    _QUAVONEXStockTransfer;
        // Foreign key to the parent transfer, default 0, linked by name to the
        // QUAVONEXStockTransfer object property.
        [MetaDataField(
            FieldPropertyName = "_QUAVONEXStockTransfer"
            ,ColumnName = "QUAVONEXStockTransferID"
            ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,DefaultValue=0
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="QUAVONEXStockTransfer"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey QUAVONEXStockTransferDbKey
        {
            get
            {
                return _QUAVONEXStockTransfer.GetDbKey() ;
            }
            set
            {
                // A changed key, for example 12 replacing 10, drops the cached transfer so the
                // next read loads transfer 12 rather than returning transfer 10.
                if( value != _QUAVONEXStockTransfer.GetDbKey() )
                {
                    _QUAVONEXStockTransferObject.Value = null ;
                }
                _QUAVONEXStockTransfer.Value = value ;
            }
        }
        public const String FIELD_TLTDSTOCKTRANSFEROBJECT = "QUAVONEXStockTransfer";
        protected Sage.ObjectStore.Field                   _QUAVONEXStockTransferObject;
        [MetaDataField(
            FieldPropertyName = "_QUAVONEXStockTransferObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "QUAVONEXStockTransferDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXStockTransfer QUAVONEXStockTransfer
        {
            get
            {
                if( _QUAVONEXStockTransferObject.IsNull )
                {
                    // Lazy load: on first read the transfer whose key matches
                    // QUAVONEXStockTransferID fills the blank instance and is cached in the
                    // transient field.
                    _QUAVONEXStockTransferObject.ValueRaw = GetForeignObject(new PersistentQUAVONEXStockTransfer(), _QUAVONEXStockTransfer.GetDbKey()) ;
                }
                return (PersistentQUAVONEXStockTransfer)_QUAVONEXStockTransferObject.Value ;
            }
            set
            {
                // Stores the object before touching the key, so the QUAVONEXStockTransfer read at
                // the end returns this object rather than reloading by the old key.
                _QUAVONEXStockTransferObject.Value = value ;
                // A null transfer clears the key too; returning here keeps the code from reading
                // PrimaryKey on null.
                if( value == null )
                {
                    _QUAVONEXStockTransfer.Value = null ;
                    return ;
                }
                // The key column, not the transient object, is what persists the link, so the
                // primary key is copied across.
                _QUAVONEXStockTransfer.Value = this.QUAVONEXStockTransfer.PrimaryKey.Value ;
            }
        }
        public const String FIELD_STOCKITEMDBKEY = "StockItemDbKey";
        protected Field    _StockItem;
        // Stock item key, default 0; the object property it is linked to is typed as
        // Sage.Accounting.PersistentStockItem.
        [MetaDataField(
            FieldPropertyName = "_StockItem"
            ,ColumnName = "StockItemID"
            ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,DefaultValue=0
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="StockItem"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey StockItemDbKey
        {
            get
            {
                return _StockItem.GetDbKey() ;
            }
            set
            {
                // Same rule as the transfer key: only a different key discards the cached stock
                // item.
                if( value != _StockItem.GetDbKey() )
                {
                    _StockItemObject.Value = null ;
                }
                _StockItem.Value = value ;
            }
        }
        public const String FIELD_STOCKITEMOBJECT = "StockItem";
        protected Sage.ObjectStore.Field                   _StockItemObject;
        [MetaDataField(
            FieldPropertyName = "_StockItemObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "StockItemDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual Sage.Accounting.PersistentStockItem StockItem
        {
            get
            {
                if( _StockItemObject.IsNull )
                {
                    // Fetches the stock item by the StockItemID value on first read and keeps it
                    // cached.
                    _StockItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentStockItem(), _StockItem.GetDbKey()) ;
                }
                return (Sage.Accounting.PersistentStockItem)_StockItemObject.Value ;
            }
            set
            {
                // Object first, then key: the StockItem getter at the end finds the object just
                // stored and reads its primary key; null clears both.
                _StockItemObject.Value = value ;
                if( value == null )
                {
                    _StockItem.Value = null ;
                    return ;
                }
                _StockItem.Value = StockItem.PrimaryKey.Value ;
            }
        }
        public const String FIELD_SOURCEBINITEMDBKEY = "SourceBinItemDbKey";
        protected Field    _SourceBinItem;
        // Source bin key; like the stock item and transfer keys, it is not nullable and defaults
        // to 0.
        [MetaDataField(
            FieldPropertyName = "_SourceBinItem"
            ,ColumnName = "SourceBinItemID"
            ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,DefaultValue=0
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="SourceBinItem"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey SourceBinItemDbKey
        {
            get
            {
                return _SourceBinItem.GetDbKey() ;
            }
            set
            {
                // Changing the source bin key invalidates the cached source bin, so a later read
                // reflects the new key.
                if( value != _SourceBinItem.GetDbKey() )
                {
                    _SourceBinItemObject.Value = null ;
                }
                _SourceBinItem.Value = value ;
            }
        }
        public const String FIELD_SOURCEBINITEMOBJECT = "SourceBinItem";
        protected Sage.ObjectStore.Field                   _SourceBinItemObject;
        [MetaDataField(
            FieldPropertyName = "_SourceBinItemObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "SourceBinItemDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual Sage.Accounting.PersistentBinItem SourceBinItem
        {
            get
            {
                if( _SourceBinItemObject.IsNull )
                {
                    // Loads the source bin by the current SourceBinItemID through a blank
                    // PersistentBinItem and caches it.
                    _SourceBinItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentBinItem(), _SourceBinItem.GetDbKey()) ;
                }
                return (Sage.Accounting.PersistentBinItem)_SourceBinItemObject.Value ;
            }
            set
            {
                // Keeps object and key in step: a bin stores its primary key in SourceBinItemID,
                // and null empties both.
                _SourceBinItemObject.Value = value ;
                if( value == null )
                {
                    _SourceBinItem.Value = null ;
                    return ;
                }
                _SourceBinItem.Value = SourceBinItem.PrimaryKey.Value ;
            }
        }
        public const String FIELD_DESTINATIONBINITEMDBKEY = "DestinationBinItemDbKey";
        protected Field    _DestinationBinItem;
        // Unlike the source bin, the destination bin key is nullable and has no default, so the
        // column may hold null when no destination is set.
        [MetaDataField(
            FieldPropertyName = "_DestinationBinItem"
            ,ColumnName = "DestinationBinItemID"
                        ,IsNullable = true
                        ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="DestinationBinItem"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey DestinationBinItemDbKey
        {
            get
            {
                return _DestinationBinItem.GetDbKey() ;
            }
            set
            {
                // A new destination key clears the cached destination bin before the key is
                // written, so the cache cannot outlive the key it was loaded for.
                if( value != _DestinationBinItem.GetDbKey() )
                {
                    _DestinationBinItemObject.Value = null ;
                }
                _DestinationBinItem.Value = value ;
            }
        }
        public const String FIELD_DESTINATIONBINITEMOBJECT = "DestinationBinItem";
        protected Sage.ObjectStore.Field                   _DestinationBinItemObject;
        [MetaDataField(
            FieldPropertyName = "_DestinationBinItemObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "DestinationBinItemDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual Sage.Accounting.PersistentBinItem DestinationBinItem
        {
            get
            {
                if( _DestinationBinItemObject.IsNull )
                {
                    // Lazy load of the destination bin from DestinationBinItemID, cached until the
                    // key changes or the object is set.
                    _DestinationBinItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentBinItem(), _DestinationBinItem.GetDbKey()) ;
                }
                return (Sage.Accounting.PersistentBinItem)_DestinationBinItemObject.Value ;
            }
            set
            {
                // Setting a destination bin writes its primary key; setting null clears the key,
                // which this nullable column allows.
                _DestinationBinItemObject.Value = value ;
                if( value == null )
                {
                    _DestinationBinItem.Value = null ;
                    return ;
                }
                _DestinationBinItem.Value = DestinationBinItem.PrimaryKey.Value ;
            }
        }
        public const String FIELD_TRANSFERBINITEMDBKEY = "TransferBinItemDbKey";
        protected Field    _TransferBinItem;
        // Transfer bin key, nullable with no default like the destination key, and the third link
        // to the BinItem table.
        [MetaDataField(
            FieldPropertyName = "_TransferBinItem"
            ,ColumnName = "TransferBinItemID"
                        ,IsNullable = true
                        ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="TransferBinItem"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey TransferBinItemDbKey
        {
            get
            {
                return _TransferBinItem.GetDbKey() ;
            }
            set
            {
                // Dropping the cached transfer bin on a changed key makes the next TransferBinItem
                // read load the newly keyed bin.
                if( value != _TransferBinItem.GetDbKey() )
                {
                    _TransferBinItemObject.Value = null ;
                }
                _TransferBinItem.Value = value ;
            }
        }
        public const String FIELD_TRANSFERBINITEMOBJECT = "TransferBinItem";
        protected Sage.ObjectStore.Field                   _TransferBinItemObject;
        [MetaDataField(
            FieldPropertyName = "_TransferBinItemObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "TransferBinItemDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual Sage.Accounting.PersistentBinItem TransferBinItem
        {
            get
            {
                if( _TransferBinItemObject.IsNull )
                {
                    // First read loads the transfer bin from TransferBinItemID through a blank
                    // PersistentBinItem; later reads reuse it.
                    _TransferBinItemObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentBinItem(), _TransferBinItem.GetDbKey()) ;
                }
                return (Sage.Accounting.PersistentBinItem)_TransferBinItemObject.Value ;
            }
            set
            {
                // The three bin setters share one order: cache the object, clear the key for null,
                // otherwise copy the object's primary key.
                _TransferBinItemObject.Value = value ;
                if( value == null )
                {
                    _TransferBinItem.Value = null ;
                    return ;
                }
                _TransferBinItem.Value = TransferBinItem.PrimaryKey.Value ;
            }
        }
        public const String FIELD_QUANTITY = "Quantity";
        protected Field    _Quantity;
        // Decimal with precision 18 and scale 5: at most 13 digits before the point and 5 after,
        // so 2.5 is held as 2.50000 and a sixth decimal place does not fit; default 0.
        [MetaDataField(
            DbType = System.Data.DbType.Decimal
            ,Precision=18
            ,Scale=5
      ,FormatScale=5
      ,DefaultValue=0
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        #endregion Metadata
        public virtual decimal Quantity
        {
            get
            {
                return _Quantity.GetDecimal() ;
            }
            set
            {
                _Quantity.Value = value ;
            }
        }

        #region Constructors
        public PersistentQUAVONEXStockTransferItem() : base()
        {
        }
        // Passes the connection data and metadata type on to PersistentObject; nothing further is
        // set up here.
        public PersistentQUAVONEXStockTransferItem(Sage.ObjectStore.ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType)
        {
        }
        #endregion Constructors
      } // class PersistentQUAVONEXStockTransferItem

}
