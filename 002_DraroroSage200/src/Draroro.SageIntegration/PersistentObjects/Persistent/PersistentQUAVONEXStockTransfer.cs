/*
 * Maps one row of the QUAVONEXStockTransfer table to an object-store persistent object, with each
 * column held in a protected Field and exposed through a typed property. There are three warehouse
 * links: source, transfer and destination. Each link pairs a key property with a transient, lazily
 * loaded PersistentWarehouse property, and setting either side keeps the other consistent.
 * Changing the key clears the cached warehouse, and assigning a warehouse copies its primary key
 * into the key field. The item rows are fetched on first access by matching
 * QUAVONEXStockTransferID, and the class attributes declare cascade insert and delete for the
 * items and the warehouse relations.
 */
using System;
using System.ComponentModel;
using System.Text;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.PersistentObjects;
using Sage.Accounting.SalesAndPurchases;
using Sage.Accounting.ProjectCosting;
using System.Runtime.Serialization;

namespace Draroro.Sage200
{
	/// <summary>
	/// Stock Transfer
	/// </summary>
	[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "QUAVONEXStockTransfer", Name = "QUAVONEXStockTransfer")]
	[DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
	[ChildRelationshipAttribute(ParentKey = "QUAVONEXStockTransferID", ChildObject = "QUAVONEXStockTransferItem", ChildKey = "QUAVONEXStockTransferID", InsertOperation = InsertOperation.CascadeInsert, DeleteOperation = DeleteOperation.CascadeDelete)]
	[ParentRelationshipAttribute(ParentObject = "Draroro.Sage200.Stock.Warehouse", ParentKey = "WarehouseID", ChildKey = "DestinationLocationID", InsertOperation = InsertOperation.CascadeInsert, DeleteOperation = DeleteOperation.CascadeDelete, ParentTable = "Warehouse")]
	[ParentRelationshipAttribute(ParentObject = "Draroro.Sage200.Stock.Warehouse", ParentKey = "WarehouseID", ChildKey = "SourceLocationID", InsertOperation = InsertOperation.CascadeInsert, DeleteOperation = DeleteOperation.CascadeDelete, ParentTable = "Warehouse")]
	[ParentRelationshipAttribute(ParentObject = "Draroro.Sage200.Stock.Warehouse", ParentKey = "WarehouseID", ChildKey = "TransferLocationID", InsertOperation = InsertOperation.CascadeInsert, DeleteOperation = DeleteOperation.CascadeDelete, ParentTable = "Warehouse")]
	public class PersistentQUAVONEXStockTransfer : PersistentObject
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PersistentQUAVONEXStockTransfer()
			: base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		public PersistentQUAVONEXStockTransfer(ConnectionData connectionData, Type metaDataType)
            : base(connectionData, metaDataType)
        { }

		
        #region QUAVONEXStockTransfer

        /// <summary>
        /// The field name is "QUAVONEXStockTransfer", but the mapped column is
        /// QUAVONEXStockTransferID, as the attribute on the property below shows.
        /// </summary>
        public const string FIELD_TLTDSTOCKTRANSFER = "QUAVONEXStockTransfer";

        /// <summary>
        /// Holds the Int64 primary key. The property below offers only a getter, matching
        /// IsReadOnly, so this key is not changed through this class.
        /// </summary>
        protected Field _QUAVONEXStockTransfer;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName = "QUAVONEXStockTransferID", IsReadOnly = true, AllowOverwrite = AllowOverwriteType.RequiredAssign, IsPrimaryKey = true, IsIndexed = true, IsUnique = true, DbType = System.Data.DbType.Int64, Precision = 11, FormatMask = "-9999.99")]
		virtual public Sage.Common.Data.DbKey QUAVONEXStockTransfer { get { return _QUAVONEXStockTransfer.GetDbKey(); } }

		#endregion

	
        #region TransferStatus

        public const string FIELD_TRANSFERSTATUS = "TransferStatus";

        protected Field _TransferStatus;

		/// <summary>
		/// Stored as Int32 with a default of 0 and read back through GetInt32.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MetaDataField(DbType = System.Data.DbType.Int32, Precision = 15, DefaultValue = 0, FormatMask = "-9999.99")]
		virtual public int TransferStatus { get { return _TransferStatus.GetInt32(); } set { _TransferStatus.Value = value; } }

		#endregion

	
        #region SourceLocationDbKey

        public const string FIELD_SOURCELOCATIONDBKEY = "SourceLocationDbKey";

        protected Field _SourceLocation;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_SourceLocation", ColumnName = "SourceLocationID", DbType = System.Data.DbType.Int64, Precision = 15, DefaultValue = 0, FormatMask = "-9999.99", LinkedFieldName = "SourceLocation")]
		virtual public Sage.Common.Data.DbKey SourceLocationDbKey
		{
			get { return _SourceLocation.GetDbKey(); }
			// The new key is compared with the current one before it is stored, so that a real
			// change clears the cached warehouse object. For example, moving from key 5 to key 7
			// empties the cache, and the next SourceLocation read loads warehouse 7. Setting 5
			// again while the key is already 5 keeps the cached object. Without this check,
			// SourceLocation would keep returning the old warehouse after the key changed.
			set
			{
				if (value != _SourceLocation.GetDbKey())
				{
					_SourceLocationObject.Value = null;
				}
				_SourceLocation.Value = value;
			}
		}

		#endregion

	
        #region SourceLocation

        public const string FIELD_SOURCELOCATIONOBJECT = "SourceLocation";

        protected Field _SourceLocationObject;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_SourceLocationObject", DbType = System.Data.DbType.Object, IsNullable = true, IsTransient = true, LinkedFieldName = "SourceLocationDbKey")]
		virtual public Sage.Accounting.PersistentWarehouse SourceLocation
		{
			// On the first read, or after the cache is cleared, the warehouse is loaded with
			// GetForeignObject using the current key. It is then stored through ValueRaw, so later
			// reads return the same instance without another fetch.
			get
			{
				if (_SourceLocationObject.IsNull)
				{
					_SourceLocationObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentWarehouse(), _SourceLocation.GetDbKey());
				}
				return (Sage.Accounting.PersistentWarehouse)_SourceLocationObject.Value;
			}
			set
			{
				// The object is stored before the key is derived, which matters for the else
				// branch below.
				_SourceLocationObject.Value = value;
				if (value is null)
				{
					_SourceLocation.Value = null;
				}
				else
				{
					// This reads back through the SourceLocation getter. Because the cache was
					// just filled, the getter returns the value that was passed in and no fetch
					// happens, so the key takes that warehouse's primary key. A null assignment
					// clears the key instead.
					_SourceLocation.Value = SourceLocation.PrimaryKey.Value;
				}
			}
		}

		#endregion

	
        #region TransferLocationDbKey

        public const string FIELD_TRANSFERLOCATIONDBKEY = "TransferLocationDbKey";

        /// <summary>
        /// Unlike the source and destination keys, the TransferLocationID column is declared
        /// nullable and has no default value.
        /// </summary>
        protected Field _TransferLocation;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_TransferLocation", ColumnName = "TransferLocationID", IsNullable = true, DbType = System.Data.DbType.Int64, Precision = 15, FormatMask = "-9999.99", LinkedFieldName = "TransferLocation")]
		virtual public Sage.Common.Data.DbKey TransferLocationDbKey
		{
			get { return _TransferLocation.GetDbKey(); }
			set
			{
				// This follows the same rule as the source key: a different key clears the cached
				// TransferLocation object so that the next read fetches the matching warehouse.
				if (value != _TransferLocation.GetDbKey())
				{
					_TransferLocationObject.Value = null;
				}
				_TransferLocation.Value = value;
			}
		}

		#endregion

	
        #region TransferLocation

        public const string FIELD_TRANSFERLOCATIONOBJECT = "TransferLocation";

        protected Field _TransferLocationObject;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_TransferLocationObject", DbType = System.Data.DbType.Object, IsNullable = true, IsTransient = true, LinkedFieldName = "TransferLocationDbKey")]
		virtual public Sage.Accounting.PersistentWarehouse TransferLocation
		{
			get
			{
				// This loads the transfer warehouse lazily from the current TransferLocationID and
				// caches it until the key setter clears it.
				if (_TransferLocationObject.IsNull)
				{
					_TransferLocationObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentWarehouse(), _TransferLocation.GetDbKey());
				}
				return (Sage.Accounting.PersistentWarehouse)_TransferLocationObject.Value;
			}
			set
			{
				// The object is cached first, so that the TransferLocation read in the else branch
				// returns this value rather than triggering a fetch.
				_TransferLocationObject.Value = value;
				if (value is null)
				{
					_TransferLocation.Value = null;
				}
				else
				{
					_TransferLocation.Value = TransferLocation.PrimaryKey.Value;
				}
			}
		}

		#endregion

	
        #region DestinationLocationDbKey

        public const string FIELD_DESTINATIONLOCATIONDBKEY = "DestinationLocationDbKey";

        /// <summary>
        /// Holds DestinationLocationID, which defaults to 0. It pairs with the transient
        /// _DestinationLocationObject cache below through LinkedFieldName.
        /// </summary>
        protected Field _DestinationLocation;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_DestinationLocation", ColumnName = "DestinationLocationID", DbType = System.Data.DbType.Int64, Precision = 15, DefaultValue = 0, FormatMask = "-9999.99", LinkedFieldName = "DestinationLocation")]
		virtual public Sage.Common.Data.DbKey DestinationLocationDbKey
		{
			get { return _DestinationLocation.GetDbKey(); }
			set
			{
				// A key change clears the cached DestinationLocation object, so a stale warehouse
				// is not returned after the key changes.
				if (value != _DestinationLocation.GetDbKey())
				{
					_DestinationLocationObject.Value = null;
				}
				_DestinationLocation.Value = value;
			}
		}

		#endregion

	
        #region DestinationLocation

        public const string FIELD_DESTINATIONLOCATIONOBJECT = "DestinationLocation";

        protected Field _DestinationLocationObject;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_DestinationLocationObject", DbType = System.Data.DbType.Object, IsNullable = true, IsTransient = true, LinkedFieldName = "DestinationLocationDbKey")]
		virtual public Sage.Accounting.PersistentWarehouse DestinationLocation
		{
			get
			{
				// This fetches the destination warehouse for the current key only when the cache
				// is empty.
				if (_DestinationLocationObject.IsNull)
				{
					_DestinationLocationObject.ValueRaw = GetForeignObject(new Sage.Accounting.PersistentWarehouse(), _DestinationLocation.GetDbKey());
				}
				return (Sage.Accounting.PersistentWarehouse)_DestinationLocationObject.Value;
			}
			set
			{
				// The cache is set before the key so that the DestinationLocation getter in the
				// else branch returns this object. Assigning null also nulls the key.
				_DestinationLocationObject.Value = value;
				if (value is null)
				{
					_DestinationLocation.Value = null;
				}
				else
				{
					_DestinationLocation.Value = DestinationLocation.PrimaryKey.Value;
				}
			}
		}

		#endregion

	
        #region TransferNumber

        public const string FIELD_TRANSFERNUMBER = "TransferNumber";

        protected Field _TransferNumber;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MetaDataField(DbType = System.Data.DbType.String)]
		virtual public string TransferNumber { get { return _TransferNumber.GetString(); } set { _TransferNumber.Value = value; } }

		#endregion

	
        #region Reference2

        public const string FIELD_REFERENCE2 = "Reference2";

        protected Field _Reference2;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MetaDataField(DbType = System.Data.DbType.String)]
		virtual public string Reference2 { get { return _Reference2.GetString(); } set { _Reference2.Value = value; } }

		#endregion

	
        #region UseTransferLocation

        public const string FIELD_USETRANSFERLOCATION = "UseTransferLocation";

        protected Field _UseTransferLocation;

		/// <summary>
		/// This flag is stored on its own. Nothing in this class ties it to whether
		/// TransferLocation is set.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MetaDataField(DbType = System.Data.DbType.Boolean)]
		virtual public bool UseTransferLocation { get { return _UseTransferLocation.GetBoolean(); } set { _UseTransferLocation.Value = value; } }

		#endregion

	
        #region TransferDate

        public const string FIELD_TRANSFERDATE = "TransferDate";

        protected Field _TransferDate;

		/// <summary>
		/// The column is nullable, but the property exposes a non-nullable DateTime read through
		/// GetDateTime.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MetaDataField(IsNullable = true, DbType = System.Data.DbType.DateTime)]
		virtual public System.DateTime TransferDate { get { return _TransferDate.GetDateTime(); } set { _TransferDate.Value = value; } }

		#endregion

	
        #region QUAVONEXStockTransferItem

        /// <summary>
        /// The constant's value is the plural "QUAVONEXStockTransferItems", which matches the
        /// collection property name rather than the child object name.
        /// </summary>
        public const string FIELD_TLTDSTOCKTRANSFERITEM_TLTDSTOCKTRANSFEROBJECT = "QUAVONEXStockTransferItems";

        /// <summary>
        /// This is a transient cache for the child item collection. It has no column of its own,
        /// and it is filled by the getter below.
        /// </summary>
        protected Field _QUAVONEXStockTransferItem_QUAVONEXStockTransferObject;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_QUAVONEXStockTransferItem_QUAVONEXStockTransferObject", DbType = System.Data.DbType.Object, IsNullable = true, IsTransient = true)]
		virtual public PersistentQUAVONEXStockTransferItems QUAVONEXStockTransferItems
		{
			// The item collection is built once through GetForeignObjects, matching this row's
			// QUAVONEXStockTransferID against the items' QUAVONEXStockTransferID, and then cached.
			// There is no setter, so callers change the contents of the returned collection rather
			// than replacing it.
			get
			{
				if (_QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.IsNull)
				{
					_QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.ValueRaw = GetForeignObjects(new PersistentQUAVONEXStockTransferItems(), "QUAVONEXStockTransferID", "QUAVONEXStockTransferID");
				}
				return (PersistentQUAVONEXStockTransferItems)_QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.Value;
			}
		}

		#endregion

	
	}
}
