/*
 * Provides a typed query collection and a flattened view over reserve-stock headers and their
 * lines. The collection creates its owner object lazily and adds one join the first time Joins is
 * read, so a query returns one object per joined row. Each property on the view carries a
 * MetaDataField attribute naming the ObbezoReserveStock table or the ObbezoReserveStockLine table.
 * Line columns whose names clash with header columns are exposed with a Line_ prefix. Nullable
 * date columns are turned into DateTime? by checking IsNull before the value is read.
 */
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;

namespace Draroro.Sage200.Views
{
	/// <summary>
	/// A typed wrapper over ViewCollection that hands out ObbezoReserveStockView items instead of
	/// plain PersistentObject items. It adds no query logic beyond setting up the owner and the
	/// join.
	/// </summary>
	public class ObbezoReserveStockViews : ViewCollection
	{
		/// <summary>
		/// The first read creates an ObbezoReserveStockView and stores it in Query.Owner. Later
		/// reads return that same instance, so the owner is shared by every use of this query. If
		/// something else set Query.Owner beforehand, that object is returned unchanged.
		/// </summary>
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new ObbezoReserveStockView();
				}
				return Query.Owner;
			}
		}

	 	/// <summary>
	 	/// The join is added only when the base collection holds none, so reading Joins many times
	 	/// never stacks duplicate joins. The four arguments are values returned by ma.egt for the
	 	/// given numbers. Once anything is in base.Joins, this getter adds nothing further, so a
	 	/// join added elsewhere first stops this one from being added.
	 	/// </summary>
	 	public override Joins Joins 
		{ 
			get 
			{ 
				if (base.Joins.Count == 0)
					base.Joins.Add(new Join(global::ma.egt(32302), global::ma.egt(31182), global::ma.egt(31223), global::ma.egt(31223)));
				return base.Joins; 
			} 
		} 

		/// <summary>
		/// The indexer casts the base element to ObbezoReserveStockView. An element of any other
		/// type makes the cast throw InvalidCastException, and out-of-range indexes fail in the
		/// base indexer.
		/// </summary>
		public virtual ObbezoReserveStockView this[int index]
		{
			get
			{
				return (ObbezoReserveStockView)base[index];
			}
		}

		/// <summary>
		/// Casts base.First to the typed view. A null result stays null, because casting a null
		/// reference yields null.
		/// </summary>
		public virtual ObbezoReserveStockView First
		{
			get{ return (ObbezoReserveStockView)base.First; }
		}
		
	}

	/// <summary>
	/// The class attribute names only ObbezoReserveStock, yet about half the properties are mapped
	/// to ObbezoReserveStockLine. Those line values are present only when the collection's join is
	/// in place. Each object therefore pairs one header with one of its lines.
	/// </summary>
	[PersistentObject(TableName = "ObbezoReserveStock")]
	public class ObbezoReserveStockView : PersistentObject
	{
		/// <summary>
		/// The constant values match the property names, not always the column names. For the Line_
		/// fields they differ from the underlying column, for example Line_Status against the
		/// Status column of the line table.
		/// </summary>
		public const string FIELD_SICONRESERVESTOCKID = "ObbezoReserveStockID";
		protected Field _ObbezoReserveStockID;

		public const string FIELD_CUSTOMERID = "CustomerID";
		protected Field _CustomerID;

		public const string FIELD_DEFAULTWAREHOUSEID = "DefaultWarehouseID";
		protected Field _DefaultWarehouseID;

		public const string FIELD_RESERVENUMBER = "ReserveNumber";
		protected Field _ReserveNumber;

		public const string FIELD_STATUS = "Status";
		protected Field _Status;

		public const string FIELD_STATUSENUMDESCRIPTION = "StatusEnumDescription";
		protected Field _StatusEnumDescription;

		public const string FIELD_DOCUMENTDATE = "DocumentDate";
		protected Field _DocumentDate;

		public const string FIELD_REQUESTEDDATE = "RequestedDate";
		protected Field _RequestedDate;

		public const string FIELD_LASTUPDATEDDATE = "LastUpdatedDate";
		protected Field _LastUpdatedDate;

		public const string FIELD_LASTUPDATEDBY = "LastUpdatedBy";
		protected Field _LastUpdatedBy;
		
		/// <summary>
		/// The fields from here on belong to ObbezoReserveStockLine. They appear in this class only
		/// because the view flattens the header and the line into one object.
		/// </summary>
		public const string FIELD_SICONRESERVESTOCKLINEID = "ObbezoReserveStockLineID";
		protected Field _ObbezoReserveStockLineID;

		public const string FIELD_ITEMID = "ItemID";
		protected Field _ItemID;

		public const string FIELD_ITEMCODE = "ItemCode";
		protected Field _ItemCode;

		public const string FIELD_ITEMNAME = "ItemName";
		protected Field _ItemName;

		public const string FIELD_WAREHOUSEID = "WarehouseID";
		protected Field _WarehouseID;

		public const string FIELD_WAREHOUSENAME = "WarehouseName";
		protected Field _WarehouseName;

		public const string FIELD_BINITEMID = "BinItemID";
		protected Field _BinItemID;

		public const string FIELD_BINNAME = "BinName";
		protected Field _BinName;

		public const string FIELD_ALLOCATIONID = "AllocationID";
		protected Field _AllocationID;

		public const string FIELD_LINE_REQUESTEDDATE = "Line_RequestedDate";
		protected Field _Line_RequestedDate;

		public const string FIELD_QUANTITY = "Quantity";
		protected Field _Quantity;

		public const string FIELD_ISSUEDQUANTITY = "IssuedQuantity";
		protected Field _IssuedQuantity;

		public const string FIELD_ORIGINALQUANTITY = "OriginalQuantity";
		protected Field _OriginalQuantity;

		public const string FIELD_LINE_STATUS = "Line_Status";
		protected Field _Line_Status;

		public const string FIELD_LINE_STATUSENUMDESCRIPTION = "Line_StatusEnumDescription";
		protected Field _Line_StatusEnumDescription;

		public const string FIELD_LINE_LASTUPDATEDDATE = "Line_LastUpdatedDate";
		protected Field _Line_LastUpdatedDate;

		public const string FIELD_LINE_LASTUPDATEDBY = "Line_LastUpdatedBy";
		protected Field _Line_LastUpdatedBy;

		public const string FIELD_WAREHOUSEITEMID = "WarehouseItemID";
		protected Field _WarehouseItemID;

		/// <summary>
		/// The header key has no IsNullable flag, unlike CustomerID and DefaultWarehouseID below
		/// it.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "ObbezoReserveStockID", FieldPropertyName = "_ObbezoReserveStockID", DbType = DbType.Int64, Precision = 15)]
		public DbKey ObbezoReserveStockID
		{
			get { return _ObbezoReserveStockID.GetDbKey(); }
		}

		/// <summary>
		/// This column is marked IsNullable, but the getter still calls GetDbKey directly instead
		/// of checking IsNull as the date getters do. The value returned for a null column is left
		/// to DbKey.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "CustomerID", FieldPropertyName = "_CustomerID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey CustomerID
		{
			get { return _CustomerID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "DefaultWarehouseID", FieldPropertyName = "_DefaultWarehouseID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey DefaultWarehouseID
		{
			get { return _DefaultWarehouseID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "ReserveNumber", FieldPropertyName = "_ReserveNumber", DbType = DbType.String, Precision = 66)]
		public string ReserveNumber
		{
			get { return _ReserveNumber.GetString(); }
		}

		/// <summary>
		/// The status is returned as a raw Int32. StatusEnumDescription is a separate string
		/// column, and this class does not tie the number and the text together.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "Status", FieldPropertyName = "_Status", DbType = DbType.Int32)]
		public int Status
		{
			get { return _Status.GetInt32(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "StatusEnumDescription", FieldPropertyName = "_StatusEnumDescription", DbType = DbType.String, Precision = 64)]
		public string StatusEnumDescription
		{
			get { return _StatusEnumDescription.GetString(); }
		}
		
		/// <summary>
		/// Nullable dates are read through IsNull first. A null column yields a null DateTime? and
		/// GetDateTime is not called, so a set date comes back as a value and a missing one as
		/// null.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "DocumentDate", FieldPropertyName = "_DocumentDate", DbType = DbType.DateTime, IsNullable = true)]
		public DateTime? DocumentDate
		{
			get { return _DocumentDate.IsNull ? (DateTime?)null : _DocumentDate.GetDateTime(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "RequestedDate", FieldPropertyName = "_RequestedDate", DbType = DbType.DateTime, IsNullable = true)]
		public DateTime? RequestedDate
		{
			get { return _RequestedDate.IsNull ? (DateTime?)null : _RequestedDate.GetDateTime(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "LastUpdatedDate", FieldPropertyName = "_LastUpdatedDate", DbType = DbType.DateTime, IsNullable = true)]
		public DateTime? LastUpdatedDate
		{
			get { return _LastUpdatedDate.IsNull ? (DateTime?)null : _LastUpdatedDate.GetDateTime(); }
		}
		
		[MetaDataField(TableName = "ObbezoReserveStock", ColumnName = "LastUpdatedBy", FieldPropertyName = "_LastUpdatedBy", DbType = DbType.String, Precision = 66)]
		public string LastUpdatedBy
		{
			get { return _LastUpdatedBy.GetString(); }
		}


		
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "ObbezoReserveStockLineID", FieldPropertyName = "_ObbezoReserveStockLineID", DbType = DbType.Int64, Precision = 15)]
		public DbKey ObbezoReserveStockLineID
		{
			get { return _ObbezoReserveStockLineID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "ItemID", FieldPropertyName = "_ItemID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey ItemID
		{
			get { return _ItemID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "ItemCode", FieldPropertyName = "_ItemCode", DbType = DbType.String, Precision = 66)]
		public string ItemCode
		{
			get { return _ItemCode.GetString(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "ItemName", FieldPropertyName = "_ItemName", DbType = DbType.String, Precision = 66)]
		public string ItemName
		{
			get { return _ItemName.GetString(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "WarehouseID", FieldPropertyName = "_WarehouseID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey WarehouseID
		{
			get { return _WarehouseID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "WarehouseName", FieldPropertyName = "_WarehouseName", DbType = DbType.String, Precision = 66)]
		public string WarehouseName
		{
			get { return _WarehouseName.GetString(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "BinItemID", FieldPropertyName = "_BinItemID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey BinItemID
		{
			get { return _BinItemID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "BinName", FieldPropertyName = "_BinName", DbType = DbType.String, Precision = 66)]
		public string BinName
		{
			get { return _BinName.GetString(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "AllocationID", FieldPropertyName = "_AllocationID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey AllocationID
		{
			get { return _AllocationID.GetDbKey(); }
		}
		
		/// <summary>
		/// Maps the RequestedDate column of the line table. The Line_ prefix on the property and on
		/// the Field keeps it apart from the header's RequestedDate, which has the same column
		/// name.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "RequestedDate", FieldPropertyName = "_Line_RequestedDate", DbType = DbType.DateTime, IsNullable = true)]
		public DateTime? Line_RequestedDate
		{
			get { return _Line_RequestedDate.IsNull ? (DateTime?)null : _Line_RequestedDate.GetDateTime(); }
		}

		/// <summary>
		/// Quantity, IssuedQuantity and OriginalQuantity are each read as they are stored. No
		/// remaining or outstanding amount is computed from them here.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "Quantity", FieldPropertyName = "_Quantity", DbType = DbType.Decimal, Precision = 13)]
		public decimal Quantity
		{
			get { return _Quantity.GetDecimal(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "IssuedQuantity", FieldPropertyName = "_IssuedQuantity", DbType = DbType.Decimal, Precision = 13)]
		public decimal IssuedQuantity
		{
			get { return _IssuedQuantity.GetDecimal(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "OriginalQuantity", FieldPropertyName = "_OriginalQuantity", DbType = DbType.Decimal, Precision = 13)]
		public decimal OriginalQuantity
		{
			get { return _OriginalQuantity.GetDecimal(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "Status", FieldPropertyName = "_Line_Status", DbType = DbType.Int32)]
		public int Line_Status
		{
			get { return _Line_Status.GetInt32(); }
		}

		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "StatusEnumDescription", FieldPropertyName = "_Line_StatusEnumDescription", DbType = DbType.String, Precision = 64)]
		public string Line_StatusEnumDescription
		{
			get { return _Line_StatusEnumDescription.GetString(); }
		}
		
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "LastUpdatedDate", FieldPropertyName = "_Line_LastUpdatedDate", DbType = DbType.DateTime, IsNullable = true)]
		public DateTime? Line_LastUpdatedDate
		{
			get { return _Line_LastUpdatedDate.IsNull ? (DateTime?)null : _Line_LastUpdatedDate.GetDateTime(); }
		}
		
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "LastUpdatedBy", FieldPropertyName = "_Line_LastUpdatedBy", DbType = DbType.String, Precision = 66)]
		public string Line_LastUpdatedBy
		{
			get { return _Line_LastUpdatedBy.GetString(); }
		}

		/// <summary>
		/// A nullable line key read through GetDbKey with no IsNull check, like ItemID and
		/// BinItemID.
		/// </summary>
		[MetaDataField(TableName = "ObbezoReserveStockLine", ColumnName = "WarehouseItemID", FieldPropertyName = "_WarehouseItemID", DbType = DbType.Int64, Precision = 15, IsNullable = true)]
		public DbKey WarehouseItemID
		{
			get { return _WarehouseItemID.GetDbKey(); }
		}

	}
}
