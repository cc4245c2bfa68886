namespace Draroro.Sage200.Views.Carriers;

/// <summary>
/// This class represents the properties and methods of a PersistentObject in the Sage ObjectStore.
/// 
/// Version: 1.0
/// </summary>
[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "CARSOPDespatch")]
public class OrderShipmentView : Sage.ObjectStore.PersistentObject
{
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_SOPDESPATCHTECEIPTID = "SOPDespatchReceiptID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CARRIER = "Carrier";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CARSOPDESPATCHID = "CARSOPDespatchID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_SERVICE = "Service";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CARSOPDESPATCHCARTONID = "CARSOPDespatchCartonID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_BOL = "BOL";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_LOCATIONCODE = "LocationCode";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_TRACKINGCODE = "TrackingCode";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_IDENTIFICATIONNO = "IdentificationNo";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_ITEMCODE = "ItemCode";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_QUANTITY = "Quantity";
	
	#region Fields
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _SOPDespatchReceiptID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Carrier;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _CARSOPDespatchID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Service;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _CARSOPDespatchCartonID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _BOL;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _LocationCode;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _TrackingCode;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _IdentificationNo;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _ItemCode;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Quantity;
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatch",
	ColumnName = @"SOPDespatchReceiptID",
	FieldPropertyName = @"_SOPDespatchReceiptID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey SOPDespatchReceiptID
	{
		get
		{
			return _SOPDespatchReceiptID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatch",
	ColumnName = @"Carrier",
	FieldPropertyName = @"_Carrier",
	DbType = System.Data.DbType.String,
	Precision = 64)]
	public string Carrier
	{
		get
		{
			return _Carrier.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatch",
	ColumnName = @"CARSOPDespatchID",
	FieldPropertyName = @"_CARSOPDespatchID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey CARSOPDespatchID
	{
		get
		{
			return _CARSOPDespatchID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatch",
	ColumnName = @"Service",
	FieldPropertyName = @"_Service",
	DbType = System.Data.DbType.String,
	Precision = 64)]
	public string Service
	{
		get
		{
			return _Service.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCarton",
	ColumnName = @"CARSOPDespatchCartonID",
	FieldPropertyName = @"_CARSOPDespatchCartonID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey CARSOPDespatchCartonID
	{
		get
		{
			return _CARSOPDespatchCartonID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCarton",
	ColumnName = @"BOL",
	FieldPropertyName = @"_BOL",
	DbType = System.Data.DbType.String,
	Precision = 30)]
	public string BOL
	{
		get
		{
			return _BOL.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCarton",
	ColumnName = @"LocationCode",
	FieldPropertyName = @"_LocationCode",
	DbType = System.Data.DbType.String,
	Precision = 15)]
	public string LocationCode
	{
		get
		{
			return _LocationCode.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCarton",
	ColumnName = @"TrackingCode",
	FieldPropertyName = @"_TrackingCode",
	DbType = System.Data.DbType.String,
	Precision = 64)]
	public string TrackingCode
	{
		get
		{
			return _TrackingCode.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCarton",
	ColumnName = @"IdentificationNo",
	FieldPropertyName = @"_IdentificationNo",
	DbType = System.Data.DbType.String,
	Precision = 64)]
	public string IdentificationNo
	{
		get
		{
			return _IdentificationNo.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCartonContent",
	ColumnName = @"ItemCode",
	FieldPropertyName = @"_ItemCode",
	DbType = System.Data.DbType.String,
	Precision = 64)]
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
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CARSOPDespatchCartonContent",
	ColumnName = @"Quantity",
	FieldPropertyName = @"_Quantity",
	DbType = System.Data.DbType.Decimal,
	Precision = 18,
	Scale = 5)]
	public decimal Quantity
	{
		get
		{
			return _Quantity.GetDecimal();
		}
	}
	#endregion
}
