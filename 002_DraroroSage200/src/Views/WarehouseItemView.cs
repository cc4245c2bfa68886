namespace Draroro.Sage200.Views;

/// <summary>
/// This class represents the properties and methods of a PersistentObject in the Sage ObjectStore.
/// 
/// Version: 1.0
/// </summary>
[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "WarehouseItem")]
public class WarehouseItemView : Sage.ObjectStore.PersistentObject
{
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_ITEMID = "ItemID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CODE = "Code";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_NAME = "Name";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_PRODUCTGROUPID = "ProductGroupID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_STOCKITEMSTATUSID = "StockItemStatusID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_WAREHOUSEID = "WarehouseID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_WAREHOUSENAME = "WarehouseName";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_WAREHOUSEITEMID = "WarehouseItemID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_UNCONFIRMEDQTYINSTOCK = "UnconfirmedQtyInStock";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CONFIRMEDQTYINSTOCK = "ConfirmedQtyInStock";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_QUANTITYALLOCATEDSOP = "QuantityAllocatedSOP";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_QUANTITYALLOCATEDSTOCK = "QuantityAllocatedStock";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_QUANTITYALLOCATEDBOM = "QuantityAllocatedBOM";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_QUANTITYRESERVED = "QuantityReserved";
	
	#region Fields
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ItemID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Code;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Name;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ProductGroupID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _StockItemStatusID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _WarehouseID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _WarehouseName;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _WarehouseItemID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _UnconfirmedQtyInStock;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ConfirmedQtyInStock;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _QuantityAllocatedSOP;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _QuantityAllocatedStock;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _QuantityAllocatedBOM;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _QuantityReserved;
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"StockItem",
	ColumnName = @"ItemID",
	FieldPropertyName = @"_ItemID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey ItemID
	{
		get
		{
			return _ItemID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"StockItem",
	ColumnName = @"Code",
	FieldPropertyName = @"_Code",
	DbType = System.Data.DbType.String,
	Precision = 66)]
	public string Code
	{
		get
		{
			return _Code.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"StockItem",
	ColumnName = @"Name",
	FieldPropertyName = @"_Name",
	DbType = System.Data.DbType.String,
	Precision = 66)]
	public string Name
	{
		get
		{
			return _Name.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"StockItem",
	ColumnName = @"ProductGroupID",
	FieldPropertyName = @"_ProductGroupID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey ProductGroupID
	{
		get
		{
			return _ProductGroupID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"StockItem",
	ColumnName = @"StockItemStatusID",
	FieldPropertyName = @"_StockItemStatusID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey StockItemStatusID
	{
		get
		{
			return _StockItemStatusID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"WarehouseItemID",
	FieldPropertyName = @"_WarehouseItemID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey WarehouseItemID
	{
		get
		{
			return _WarehouseItemID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"WarehouseID",
	FieldPropertyName = @"_WarehouseID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey WarehouseID
	{
		get
		{
			return _WarehouseID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"Warehouse",
	ColumnName = @"Name",
	FieldPropertyName = @"_WarehouseName",
	DbType = System.Data.DbType.String,
	Precision = 66)]
	public string WarehouseName
	{
		get
		{
			return _WarehouseName.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"UnconfirmedQtyInStock",
	FieldPropertyName = @"_UnconfirmedQtyInStock",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal UnconfirmedQtyInStock
	{
		get
		{
			return _UnconfirmedQtyInStock.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"ConfirmedQtyInStock",
	FieldPropertyName = @"_ConfirmedQtyInStock",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal ConfirmedQtyInStock
	{
		get
		{
			return _ConfirmedQtyInStock.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"QuantityAllocatedSOP",
	FieldPropertyName = @"_QuantityAllocatedSOP",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal QuantityAllocatedSOP
	{
		get
		{
			return _QuantityAllocatedSOP.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"QuantityAllocatedStock",
	FieldPropertyName = @"_QuantityAllocatedStock",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal QuantityAllocatedStock
	{
		get
		{
			return _QuantityAllocatedStock.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"QuantityAllocatedBOM",
	FieldPropertyName = @"_QuantityAllocatedBOM",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal QuantityAllocatedBOM
	{
		get
		{
			return _QuantityAllocatedBOM.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"WarehouseItem",
	ColumnName = @"QuantityReserved",
	FieldPropertyName = @"_QuantityReserved",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal QuantityReserved
	{
		get
		{
			return _QuantityReserved.GetDecimal();
		}
	}
	
	public decimal QuantityInStock
	{
		get
		{
			return ConfirmedQtyInStock + UnconfirmedQtyInStock;
		}
	}
	
	public decimal Allocated
	{
		get
		{
			return QuantityAllocatedSOP + QuantityAllocatedStock + QuantityAllocatedBOM;
		}
	}
	
	public decimal FreeStock
	{
		get
		{
			return QuantityInStock - Allocated;
		}
	}
	#endregion
}
