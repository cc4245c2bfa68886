namespace Draroro.Sage200.Views;

/// <summary>
/// This class represents the properties and methods of a PersistentObject in the Sage ObjectStore.
/// 
/// Version: 1.0
/// </summary>
[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "StockItem")]
public class StockItemView : Sage.ObjectStore.PersistentObject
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
	#endregion
}
