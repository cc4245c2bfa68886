namespace Draroro.Sage200.Views.Channels;

/// <summary>
/// This class represents the properties and methods of a PersistentObject in the Sage ObjectStore.
/// 
/// Version: 1.0
/// </summary>
[Sage.ObjectStore.Builder.PersistentObjectAttribute(TableName = "CHZOrderAttribute")]
public class OrderAttributeView : Sage.ObjectStore.PersistentObject
{
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CHZORDERID = "CHZOrderID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_CHZORDERATTRIBUTEID = "CHZOrderAttributeID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_SOPORDERRETURNID = "SOPOrderReturnID";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_TYPE = "Type";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_NAME = "Name";
	
	/// <summary>
	/// Predefined property strings
	/// </summary>
	public const string FIELD_VALUE = "Value";
	
	#region Fields
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _CHZOrderID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _CHZOrderAttributeID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _SOPOrderReturnID;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Type;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Name;
	
	/// <summary>
	/// Column Variable
	/// </summary>
	protected Sage.ObjectStore.Field _Value;
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderAttribute",
	ColumnName = @"CHZOrderID",
	FieldPropertyName = @"_CHZOrderID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey CHZOrderID
	{
		get
		{
			return _CHZOrderID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderAttribute",
	ColumnName = @"CHZOrderAttributeID",
	FieldPropertyName = @"_CHZOrderAttributeID",
	DbType = System.Data.DbType.Int64)]
	public Sage.Common.Data.DbKey CHZOrderAttributeID
	{
		get
		{
			return _CHZOrderAttributeID.GetDbKey();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrder",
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
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderAttribute",
	ColumnName = @"Type",
	FieldPropertyName = @"_Type",
	DbType = System.Data.DbType.String,
	Precision = 64)]
	public string Type
	{
		get
		{
			return _Type.GetString();
		}
	}
	
	/// <summary>
	/// Description of column
	/// </summary>
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderAttribute",
	ColumnName = @"Name",
	FieldPropertyName = @"_Name",
	DbType = System.Data.DbType.String,
	Precision = 64)]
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
	[Sage.ObjectStore.Builder.MetaDataField(TableName = @"CHZOrderAttribute",
	ColumnName = @"Value",
	FieldPropertyName = @"_Value",
	DbType = System.Data.DbType.String,
	Precision = 3998)]
	public string Value
	{
		get
		{
			return _Value.GetString();
		}
	}
	#endregion
}
