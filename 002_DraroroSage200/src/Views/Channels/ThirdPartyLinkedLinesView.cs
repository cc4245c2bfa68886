namespace Draroro.Sage200.Views.Channels;

/// <summary>
/// This class represents the properties and methods of a PersistentObject in the Sage ObjectStore.
/// 
/// Version: 1.0
/// </summary>
[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "SOPOrderReturnLine")]
public class ThirdPartyLinkedLinesView : Sage.ObjectStore.PersistentObject
{
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_SOPORDERRETURNID = "SOPOrderReturnID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_SOPORDERRETURNLINEID = "SOPOrderReturnLineID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_ITEMCODE = "ItemCode";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_UNITSELLINGPRICE = "UnitSellingPrice";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_UNITDISCOUNTVALUE = "UnitDiscountValue";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_LINEQUANTITY = "LineQuantity";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_ALLOCATEDQUANTITY = "AllocatedQuantity";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_DESPATCHRECEIPTQUANTITY = "DespatchReceiptQuantity";

	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_THIRDPARTYQUANTITY = "ThirdPartyQuantity";

	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_THIRDPARTYORDERACTIONDBKEY = "ThirdPartyOrderActionDbKey";

	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_THIRDPARTYCANCELLEDQUANTITY = "ThirdPartyCancelledQuantity";

	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_THIRDPARTYSHIPPEDQUANTITY = "ThirdPartyShippedQuantity";

	#region Fields
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _SOPOrderReturnID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _SOPOrderReturnLineID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ItemCode;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _UnitSellingPrice;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _UnitDiscountValue;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _LineQuantity;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _AllocatedQuantity;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _DespatchReceiptQuantity;

	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ThirdPartyQuantity;

	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ThirdPartyOrderActionDbKey;

	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ThirdPartyCancelledQuantity;

	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ThirdPartyShippedQuantity;

	#endregion
	
	#region Properties
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"SOPOrderReturnID",
	FieldPropertyName = @"_SOPOrderReturnID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey SOPOrderReturnID
	{
		get
		{
			return _SOPOrderReturnID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"SOPOrderReturnLineID",
	FieldPropertyName = @"_SOPOrderReturnLineID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey SOPOrderReturnLineID
	{
		get
		{
			return _SOPOrderReturnLineID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"ItemCode",
	FieldPropertyName = @"_ItemCode",
	DbType = System.Data.DbType.String,
	Precision = 20)]
	public string ItemCode
	{
		get
		{
			return _ItemCode.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"UnitSellingPrice",
	FieldPropertyName = @"_UnitSellingPrice",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal UnitSellingPrice
	{
		get
		{
			return _UnitSellingPrice.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"UnitDiscountValue",
	FieldPropertyName = @"_UnitDiscountValue",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal UnitDiscountValue
	{
		get
		{
			return _UnitDiscountValue.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"LineQuantity",
	FieldPropertyName = @"_LineQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal LineQuantity
	{
		get
		{
			return _LineQuantity.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"AllocatedQuantity",
	FieldPropertyName = @"_AllocatedQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal AllocatedQuantity
	{
		get
		{
			return _AllocatedQuantity.GetDecimal();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"SOPOrderReturnLine",
	ColumnName = @"DespatchReceiptQuantity",
	FieldPropertyName = @"_DespatchReceiptQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal DespatchReceiptQuantity
	{
		get
		{
			return _DespatchReceiptQuantity.GetDecimal();
		}
	}

	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderLine3PL",
	ColumnName = @"Quantity",
	FieldPropertyName = @"_ThirdPartyQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal ThirdPartyQuantity
	{
		get
		{
			return _ThirdPartyQuantity.GetDecimal();
		}
	}

	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrder3PL",
	ColumnName = @"OrderActionDbKey",
	FieldPropertyName = @"_ThirdPartyOrderActionDbKey",
	DbType = System.Data.DbType.Int64)]
	public long ThirdPartyOrderActionDbKey
	{
		get
		{
			return _ThirdPartyOrderActionDbKey.GetInt64();
		}
	}

	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderLine3PL",
	ColumnName = @"CancelledQuantity",
	FieldPropertyName = @"_ThirdPartyCancelledQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal ThirdPartyCancelledQuantity
	{
		get
		{
			return _ThirdPartyCancelledQuantity.GetDecimal();
		}
	}

	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderLine3PL",
	ColumnName = @"ShippedQuantity",
	FieldPropertyName = @"_ThirdPartyShippedQuantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 19,
	Scale = 5)]
	public decimal ThirdPartyShippedQuantity
	{
		get
		{
			return _ThirdPartyShippedQuantity.GetDecimal();
		}
	}

	#endregion
}
