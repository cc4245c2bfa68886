/*
 * Maps rows of the ObbezoPreallocation table onto a read-only persistent object with typed
 * getters. Each column follows one pattern: a public string constant holding a name, a protected
 * Field member, and a get-only property whose MetaDataField attribute ties the table column, the
 * member name and the database type together. Each getter reads its value out of the matching
 * Field with the accessor for that type, such as GetDbKey, GetDecimal, GetBoolean or GetDateTime.
 * No collection class is defined here, so the view has no joins of its own.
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
	/// The PersistentObject attribute binds the whole class to the ObbezoPreallocation table. Every
	/// property below names that same table in its MetaDataField attribute, so all values come from
	/// one row.
	/// </summary>
	[PersistentObject(TableName = "ObbezoPreallocation")]
	public class ObbezoPreallocationView : PersistentObject
	{
		/// <summary>
		/// The constant gives the field name as a string for code that refers to the column without
		/// a compiled property. The protected Field beside it is the member named by
		/// FieldPropertyName in the property's attribute, so the two names must stay identical.
		/// </summary>
		public const string FIELD_SICONPREALLOCATIONID = "ObbezoPreallocationID";
		protected Field _ObbezoPreallocationID;

		public const string FIELD_INFOREIGNID = "InForeignID";
		protected Field _InForeignID;

		public const string FIELD_OUTFOREIGNID = "OutForeignID";
		protected Field _OutForeignID;

		public const string FIELD_PREALLOCATEDQUANTITY = "PreallocatedQuantity";
		protected Field _PreallocatedQuantity;

		public const string FIELD_ALLOCATEDQUANTITY = "AllocatedQuantity";
		protected Field _AllocatedQuantity;

		public const string FIELD_COMPLETED = "Completed";
		protected Field _Completed;

		public const string FIELD_DELETED = "Deleted";
		protected Field _Deleted;

		public const string FIELD_STOCKITEMID = "StockItemID";
		protected Field _StockItemID;

		public const string FIELD_STOCKCODE = "StockCode";
		protected Field _StockCode;

		public const string FIELD_LASTUPDATEDDATETIME = "LastUpdatedDateTime";
		protected Field _LastUpdatedDateTime;

		public const string FIELD_DELETEDDATETIME = "DeletedDateTime";
		protected Field _DeletedDateTime;

		/// <summary>
		/// Key columns are declared as Int64 and exposed as DbKey through GetDbKey, not as raw long
		/// values. The property has no setter, so callers cannot change the key through this view.
		/// </summary>
		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "ObbezoPreallocationID", FieldPropertyName = "_ObbezoPreallocationID", DbType = DbType.Int64)]
		public DbKey ObbezoPreallocationID
		{
			get { return _ObbezoPreallocationID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "InForeignID", FieldPropertyName = "_InForeignID", DbType = DbType.Int64)]
		public DbKey InForeignID
		{
			get { return _InForeignID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "OutForeignID", FieldPropertyName = "_OutForeignID", DbType = DbType.Int64)]
		public DbKey OutForeignID
		{
			get { return _OutForeignID.GetDbKey(); }
		}

		/// <summary>
		/// The quantity getters return the stored decimal as it is, with no rounding or conversion.
		/// They give no view of how PreallocatedQuantity and AllocatedQuantity relate to each
		/// other.
		/// </summary>
		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "PreallocatedQuantity", FieldPropertyName = "_PreallocatedQuantity", DbType = DbType.Decimal, Scale = 18, Precision = 5)]
		public decimal PreallocatedQuantity
		{
			get { return _PreallocatedQuantity.GetDecimal(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "AllocatedQuantity", FieldPropertyName = "_AllocatedQuantity", DbType = DbType.Decimal, Scale = 18, Precision = 5)]
		public decimal AllocatedQuantity
		{
			get { return _AllocatedQuantity.GetDecimal(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "Completed", FieldPropertyName = "_Completed", DbType = DbType.Boolean)]
		public bool Completed
		{
			get { return _Completed.GetBoolean(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "Deleted", FieldPropertyName = "_Deleted", DbType = DbType.Boolean)]
		public bool Deleted
		{
			get { return _Deleted.GetBoolean(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "StockItemID", FieldPropertyName = "_StockItemID", DbType = DbType.Int64)]
		public DbKey StockItemID
		{
			get { return _StockItemID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "StockCode", FieldPropertyName = "_StockCode", DbType = DbType.String)]
		public string StockCode
		{
			get { return _StockCode.GetString(); }
		}

		/// <summary>
		/// These date getters call GetDateTime with no IsNull check, unlike the nullable dates in
		/// the reserve stock view. Their result for a null column depends on Field.
		/// </summary>
		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "LastUpdatedDateTime", FieldPropertyName = "_LastUpdatedDateTime", DbType = DbType.DateTime)]
		public DateTime LastUpdatedDateTime
		{
			get { return _LastUpdatedDateTime.GetDateTime(); }
		}

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "DeletedDateTime", FieldPropertyName = "_DeletedDateTime", DbType = DbType.DateTime)]
		public DateTime DeletedDateTime
		{
			get { return _DeletedDateTime.GetDateTime(); }
		}

		/// <summary>
		/// The constant and the property both use the name SOPOrderReturnLine, but the mapped
		/// column is SOPOrderReturnLineID. Code that filters by column name must use the column
		/// from the attribute, not this constant.
		/// </summary>
		public const string FIELD_SOPORDERRETURNLINE = "SOPOrderReturnLine";
		protected Field _SOPOrderReturnLine;

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "SOPOrderReturnLineID", FieldPropertyName = "_SOPOrderReturnLine", DbType = DbType.Int64)]
		public DbKey SOPOrderReturnLine
		{
			get { return _SOPOrderReturnLine.GetDbKey(); }
		}

		/// <summary>
		/// This flag and IsIssued follow the same pattern as the other boolean columns. Each is
		/// read through GetBoolean from its own Field.
		/// </summary>
		public const string FIELD_ISPICKINGSLIP = "IsPickingSlip";
		protected Field _IsPickingSlip;

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "IsPickingSlip", FieldPropertyName = "_IsPickingSlip", DbType = DbType.Boolean)]
		public bool IsPickingSlip
		{
			get { return _IsPickingSlip.GetBoolean(); }
		}

		public const string FIELD_ISISSUED = "IsIssued";
		protected Field _IsIssued;

		[MetaDataField(TableName = "ObbezoPreallocation", ColumnName = "IsIssued", FieldPropertyName = "_IsIssued", DbType = DbType.Boolean)]
		public bool IsIssued
		{
			get { return _IsIssued.GetBoolean(); }
		}

	}
}
