namespace Draroro.Sage200
{
	/// <summary>
	/// This object is responsible for StocktakeCountSheetItemDbKey, TraceableItemDbKey, IdentificationNo, Expected, Actual and Posted
	/// </summary>
	[global::Sage.ObjectStore.Builder.ParentRelationship(ChildKey="StocktakeCountSheetItemID", ParentKey="StocktakeCountShtItemID", ParentObject="Draroro.Sage200.Stock.StocktakeCountSheetItem", DeleteOperation=global::Sage.ObjectStore.Builder.DeleteOperation.DeleteIfNoReferencesExist, InsertOperation=global::Sage.ObjectStore.Builder.InsertOperation.OnSave, ParentTable="StocktakeCountSheetItem")]
	[global::Sage.ObjectStore.Builder.ParentRelationship(ChildKey="TraceableItemID", ParentKey="TraceableItemID", ParentObject="Draroro.Sage200.Stock.TraceableItem", DeleteOperation=global::Sage.ObjectStore.Builder.DeleteOperation.DeleteIfNoReferencesExist, InsertOperation=global::Sage.ObjectStore.Builder.InsertOperation.OnSave, ParentTable="TraceableItem")]
	[global::Sage.ObjectStore.Builder.PersistentObject(Name="QUAVONEXStockTakeTraceItem", TableName="QUAVONEXStockTakeTraceItem")]
	[global::System.Runtime.Serialization.DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentQUAVONEXStockTakeTraceItem : global::Sage.ObjectStore.PersistentObject
	{
		/// <summary>
		/// Field name for the <see cref="QUAVONEXStockTakeTraceItem"/> property.
		/// </summary>
		public const string FIELD_TLTDSTOCKTAKETRACEITEM = "QUAVONEXStockTakeTraceItem";
		/// <summary>
		/// Field for the <see cref="QUAVONEXStockTakeTraceItem"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _QUAVONEXStockTakeTraceItem;
		/// <summary>
		/// Field name for the <see cref="StocktakeCountSheetItemDbKey"/> property.
		/// </summary>
		public const string FIELD_STOCKTAKECOUNTSHEETITEMDBKEY = "StocktakeCountSheetItemDbKey";
		/// <summary>
		/// Field for the <see cref="StocktakeCountSheetItemDbKey"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _StocktakeCountSheetItem;
		/// <summary>
		/// Field name for the <see cref="StocktakeCountSheetItem"/> property.
		/// </summary>
		public const string FIELD_STOCKTAKECOUNTSHEETITEMOBJECT = "StocktakeCountSheetItem";
		/// <summary>
		/// Field for the <see cref="StocktakeCountSheetItem"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _StocktakeCountSheetItemObject;
		/// <summary>
		/// Field name for the <see cref="TraceableItemDbKey"/> property.
		/// </summary>
		public const string FIELD_TRACEABLEITEMDBKEY = "TraceableItemDbKey";
		/// <summary>
		/// Field for the <see cref="TraceableItemDbKey"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _TraceableItem;
		/// <summary>
		/// Field name for the <see cref="TraceableItem"/> property.
		/// </summary>
		public const string FIELD_TRACEABLEITEMOBJECT = "TraceableItem";
		/// <summary>
		/// Field for the <see cref="TraceableItem"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _TraceableItemObject;
		/// <summary>
		/// Field name for the <see cref="IdentificationNo"/> property.
		/// </summary>
		public const string FIELD_IDENTIFICATIONNO = "IdentificationNo";
		/// <summary>
		/// Field for the <see cref="IdentificationNo"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _IdentificationNo;
		/// <summary>
		/// Field name for the <see cref="Expected"/> property.
		/// </summary>
		public const string FIELD_EXPECTED = "Expected";
		/// <summary>
		/// Field for the <see cref="Expected"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _Expected;
		/// <summary>
		/// Field name for the <see cref="Actual"/> property.
		/// </summary>
		public const string FIELD_ACTUAL = "Actual";
		/// <summary>
		/// Field for the <see cref="Actual"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _Actual;
		/// <summary>
		/// Field name for the <see cref="Posted"/> property.
		/// </summary>
		public const string FIELD_POSTED = "Posted";
		/// <summary>
		/// Field for the <see cref="Posted"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _Posted;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentQUAVONEXStockTakeTraceItem"/> class.
		/// </summary>
		public PersistentQUAVONEXStockTakeTraceItem() : 
				base()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentQUAVONEXStockTakeTraceItem"/> class.
		/// </summary>
		/// <param name="connectionData">The connection data.</param>
		/// <param name="metaDataType">Type of the object meta data.</param>
		public PersistentQUAVONEXStockTakeTraceItem(global::Sage.ObjectStore.ConnectionData connectionData, global::System.Type metaDataType) : 
				base(connectionData, metaDataType)
		{
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(ColumnName="QUAVONEXStockTakeTraceItemID", IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=global::System.Data.DbType.Int64, IsReadOnly=true, AllowOverwrite=global::Sage.ObjectStore.Builder.AllowOverwriteType.Equals, Precision=11)]
		/// <summary>
		/// Represents the QUAVONEXStockTakeTraceItemID database column.
		/// </summary>
		public virtual global::Sage.Common.Data.DbKey QUAVONEXStockTakeTraceItem
		{
			get
			{
				return _QUAVONEXStockTakeTraceItem.GetDbKey();
			}
		}
		
		/// <summary>
		/// Represents the StocktakeCountSheetItemID database column.
		/// </summary>
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(LinkedFieldName="StocktakeCountSheetItem", FieldPropertyName="_StocktakeCountSheetItem", ColumnName="StocktakeCountSheetItemID", DefaultValue=0, FormatMask="-9999.99", DbType=global::System.Data.DbType.Int64, Precision=15)]
		public virtual global::Sage.Common.Data.DbKey StocktakeCountSheetItemDbKey
		{
			get
			{
				return _StocktakeCountSheetItem.GetDbKey();
			}
			set
			{
				if(value != _StocktakeCountSheetItem.GetDbKey())
				{
					_StocktakeCountSheetItemObject.Value = null;
				}
				
				_StocktakeCountSheetItem.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(LinkedFieldName="StocktakeCountSheetItemDbKey", FieldPropertyName="_StocktakeCountSheetItemObject", IsNullable=true, IsTransient=true, DbType=global::System.Data.DbType.Object)]
		public virtual global::Sage.Accounting.PersistentStocktakeCountSheetItem StocktakeCountSheetItem
		{
			get
			{
				if(_StocktakeCountSheetItemObject.IsNull)
				{
					_StocktakeCountSheetItemObject.ValueRaw = GetForeignObject(new global::Sage.Accounting.PersistentStocktakeCountSheetItem(), _StocktakeCountSheetItem.GetDbKey());
				}
				
				return (global::Sage.Accounting.PersistentStocktakeCountSheetItem)_StocktakeCountSheetItemObject.Value;
			}
			set
			{
				_StocktakeCountSheetItemObject.Value = value;
				if(value == null)
				{
					_StocktakeCountSheetItem.Value = null;
				}
				else
				{
					_StocktakeCountSheetItem.Value = StocktakeCountSheetItem.PrimaryKey.Value;
				}
			}
		}
		
		/// <summary>
		/// Represents the TraceableItemID database column.
		/// </summary>
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(LinkedFieldName="TraceableItem", FieldPropertyName="_TraceableItem", ColumnName="TraceableItemID", IsNullable=true, FormatMask="-9999.99", DbType=global::System.Data.DbType.Int64, Precision=15)]
		public virtual global::Sage.Common.Data.DbKey TraceableItemDbKey
		{
			get
			{
				return _TraceableItem.GetDbKey();
			}
			set
			{
				if(value != _TraceableItem.GetDbKey())
				{
					_TraceableItemObject.Value = null;
				}
				
				_TraceableItem.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(LinkedFieldName="TraceableItemDbKey", FieldPropertyName="_TraceableItemObject", IsNullable=true, IsTransient=true, DbType=global::System.Data.DbType.Object)]
		public virtual global::Sage.Accounting.PersistentTraceableItem TraceableItem
		{
			get
			{
				if(_TraceableItemObject.IsNull)
				{
					_TraceableItemObject.ValueRaw = GetForeignObject(new global::Sage.Accounting.PersistentTraceableItem(), _TraceableItem.GetDbKey());
				}
				
				return (global::Sage.Accounting.PersistentTraceableItem)_TraceableItemObject.Value;
			}
			set
			{
				_TraceableItemObject.Value = value;
				if(value == null)
				{
					_TraceableItem.Value = null;
				}
				else
				{
					_TraceableItem.Value = TraceableItem.PrimaryKey.Value;
				}
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(DbType=global::System.Data.DbType.String)]
		public virtual global::System.String IdentificationNo
		{
			get
			{
				return _IdentificationNo.GetString();
			}
			set
			{
				_IdentificationNo.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(DefaultValue=0, FormatScale=5, DbType=global::System.Data.DbType.Decimal, Precision=18, Scale=5)]
		public virtual global::System.Decimal Expected
		{
			get
			{
				return _Expected.GetDecimal();
			}
			set
			{
				_Expected.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(DefaultValue=0, FormatScale=5, DbType=global::System.Data.DbType.Decimal, Precision=18, Scale=5)]
		public virtual global::System.Decimal Actual
		{
			get
			{
				return _Actual.GetDecimal();
			}
			set
			{
				_Actual.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(IsNullable=true, DbType=global::System.Data.DbType.DateTime)]
		public virtual global::System.DateTime Posted
		{
			get
			{
				return _Posted.GetDateTime();
			}
			set
			{
				_Posted.Value = value;
			}
		}
	}
	
	/// <summary>
	/// The collection of <see cref="PersistentQUAVONEXStockTakeTraceItem"/> objects.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentQUAVONEXStockTakeTraceItems : global::Sage.ObjectStore.PersistentObjectCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentQUAVONEXStockTakeTraceItems"/> class.
		/// </summary>
		public PersistentQUAVONEXStockTakeTraceItems() : 
				base()
		{
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		/// <summary>
		/// Gets and sets the <see cref="PersistentQUAVONEXStockTakeTraceItem"/> object at the specified index.
		/// </summary>
		public virtual PersistentQUAVONEXStockTakeTraceItem this[int index]
		{
			get
			{
				return (PersistentQUAVONEXStockTakeTraceItem)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public override global::Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if((object)Query.Owner == null)
				{
					Query.Owner = new PersistentQUAVONEXStockTakeTraceItem();
				}
				
				return Query.Owner;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		/// <summary>
		/// Returns the first <see cref="PersistentQUAVONEXStockTakeTraceItem"/> object in the collection, or null if the collection is empty.
		/// </summary>
		public virtual PersistentQUAVONEXStockTakeTraceItem First
		{
			get
			{
				return (PersistentQUAVONEXStockTakeTraceItem)base.First;
			}
		}
	}
}
