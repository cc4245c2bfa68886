/*
 * Exposes each row of the ObbezoWABBoxItem table as a read-only Sage object store record that
 * holds a quantity and a set of 64-bit keys. Each column gets three things: a public name
 * constant, a protected Field that the object store fills when a row is loaded, and a getter that
 * converts that Field to a typed value. The MetaDataFieldAttribute on each getter links the column
 * name to the field by strings alone. If one of these names changes, the column name, the constant
 * and the FieldPropertyName must all be changed together. The class has no setters, so values can
 * only be read through it.
 */
using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	/// <summary>
	/// This TableName and the TableName inside every MetaDataFieldAttribute below name the same
	/// table, so any column added later must repeat the same string.
	/// </summary>
	[PersistentObjectAttribute(TableName = @"ObbezoWABBoxItem")]
	public class ObbezoBoxItemsView : Sage.ObjectStore.PersistentObject
	{
		
		/// <summary>
		/// Public string constants let other code name a column without repeating the literal.
		/// </summary>
		public const string FIELD_SICONWABBOXITEMID = "ObbezoWABBoxItemID";
		
		/// <summary>
		/// Each protected Field is named exactly as the matching FieldPropertyName spells it,
		/// underscore included.
		/// </summary>
		protected Sage.ObjectStore.Field _ObbezoWABBoxItemID;
		
		public const string FIELD_FOREIGNID = "ForeignID";
		
		protected Sage.ObjectStore.Field _ForeignID;
		
		public const string FIELD_QUANTITY = "Quantity";
		
		protected Sage.ObjectStore.Field _Quantity;
		
		public const string FIELD_ITEMID = "ItemID";
		
		protected Sage.ObjectStore.Field _ItemID;
		
		public const string FIELD_BAGID = "BagID";
		
		protected Sage.ObjectStore.Field _BagID;
		
		public const string FIELD_BOXID = "BoxID";
		
		protected Sage.ObjectStore.Field _BoxID;
		
		public const string FIELD_PALLETID = "PalletID";
		
		protected Sage.ObjectStore.Field _PalletID;
		
		public const string FIELD_CONTAINERID = "ContainerID";
		
		protected Sage.ObjectStore.Field _ContainerID;
		
		public const string FIELD_VEHICLEID = "VehicleID";
		
		protected Sage.ObjectStore.Field _VehicleID;
		
		public const string FIELD_TOTEID = "ToteID";
		
		protected Sage.ObjectStore.Field _ToteID;
		
		public const string FIELD_SOPORDERRETURNID = "SOPOrderReturnID";
		
		protected Sage.ObjectStore.Field _SOPOrderReturnID;
		
		/// <summary>
		/// Key columns are Int64 in the database and are handed back wrapped as DbKey through
		/// GetDbKey.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"ObbezoWABBoxItemID", FieldPropertyName = @"_ObbezoWABBoxItemID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoWABBoxItemID
		{
			get
			{
				return _ObbezoWABBoxItemID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"ForeignID", FieldPropertyName = @"_ForeignID", DbType = System.Data.DbType.Int64)]
		public DbKey ForeignID
		{
			get
			{
				return _ForeignID.GetDbKey();
			}
		}
		
		/// <summary>
		/// Precision 19 with Scale 5 leaves 14 digits before the point and 5 after: 12345.6789
		/// fits, while a value with six decimal places exceeds the column's scale. This is the only
		/// column here read as decimal rather than as a DbKey.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"Quantity", FieldPropertyName = @"_Quantity", DbType = System.Data.DbType.Decimal, Precision = 19, Scale = 5)]
		public decimal Quantity
		{
			get
			{
				return _Quantity.GetDecimal();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"ItemID", FieldPropertyName = @"_ItemID", DbType = System.Data.DbType.Int64)]
		public DbKey ItemID
		{
			get
			{
				return _ItemID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"BagID", FieldPropertyName = @"_BagID", DbType = System.Data.DbType.Int64)]
		public DbKey BagID
		{
			get
			{
				return _BagID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"BoxID", FieldPropertyName = @"_BoxID", DbType = System.Data.DbType.Int64)]
		public DbKey BoxID
		{
			get
			{
				return _BoxID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"PalletID", FieldPropertyName = @"_PalletID", DbType = System.Data.DbType.Int64)]
		public DbKey PalletID
		{
			get
			{
				return _PalletID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"ContainerID", FieldPropertyName = @"_ContainerID", DbType = System.Data.DbType.Int64)]
		public DbKey ContainerID
		{
			get
			{
				return _ContainerID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"VehicleID", FieldPropertyName = @"_VehicleID", DbType = System.Data.DbType.Int64)]
		public DbKey VehicleID
		{
			get
			{
				return _VehicleID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"ToteID", FieldPropertyName = @"_ToteID", DbType = System.Data.DbType.Int64)]
		public DbKey ToteID
		{
			get
			{
				return _ToteID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoWABBoxItem", ColumnName = @"SOPOrderReturnID", FieldPropertyName = @"_SOPOrderReturnID", DbType = System.Data.DbType.Int64)]
		public DbKey SOPOrderReturnID
		{
			get
			{
				return _SOPOrderReturnID.GetDbKey();
			}
		}
	}
}
