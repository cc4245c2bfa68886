/*
 * Maps rows of the QUAVONEXAnalysisCodeFilter table to an object-store entity. Each column value
 * is held in a protected Field and read or written through a typed property. The primary key is
 * exposed read-only as a DbKey. Child QUAVONEXAnalysisCodeInFilter rows are joined on
 * QUAVONEXAnalysisCodeFilterID and loaded on first access into a transient field that caches them.
 */
using System;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.Data;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Draroro.Sage200
{
	/// <summary>
	/// The child relationship matches this table's key column to the same-named column on the child
	/// table, and the child persistent-object provider handles both inserting and deleting the
	/// children.
	/// </summary>
	[PersistentObject(TableName="QUAVONEXAnalysisCodeFilter", Name="QUAVONEXAnalysisCodeFilter")]
	[ChildRelationship(ParentKey="QUAVONEXAnalysisCodeFilterID", ChildObject="QUAVONEXAnalysisCodeInFilter", ChildKey="QUAVONEXAnalysisCodeFilterID", InsertOperation=InsertOperation.ChildPersistentObjectProvider, DeleteOperation=DeleteOperation.ChildPersistentObjectProvider)]
	[DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentQUAVONEXAnalysisCodeFilter : PersistentObject
	{
		#region Constructors

		public PersistentQUAVONEXAnalysisCodeFilter() : base() { }

		/// <summary>
		/// Passes the connection data and metadata type straight to PersistentObject, so the base
		/// class decides how they are used.
		/// </summary>
		public PersistentQUAVONEXAnalysisCodeFilter(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }

		#endregion

		#region Fields

		#region QUAVONEXAnalysisCodeFilter

		/// <summary>
		/// This constant holds the property name, while the column behind it is
		/// QUAVONEXAnalysisCodeFilterID.
		/// </summary>
		public const string FIELD_TLTDANALYSISCODEFILTER = "QUAVONEXAnalysisCodeFilter";
		protected Field _QUAVONEXAnalysisCodeFilter;

		/// <summary>
		/// Because the key is marked read-only, primary, indexed and unique, the property has only
		/// a getter.
		/// </summary>
		[MetaDataField(ColumnName="QUAVONEXAnalysisCodeFilterID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.Developer, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=System.Data.DbType.Int64, Precision=11)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual DbKey QUAVONEXAnalysisCodeFilter
		{
			// GetDbKey wraps the stored Int64 key as a DbKey, unlike EntityDbKey, which is
			// returned as a plain long.
			get { return this._QUAVONEXAnalysisCodeFilter.GetDbKey(); }
		}

		#endregion

		#region EntityType

		public const string FIELD_ENTITYTYPE = "EntityType";
		protected Field _EntityType;

		[MetaDataField(DbType=System.Data.DbType.String)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string EntityType
		{
			get { return this._EntityType.GetString(); }
			set { this._EntityType.Value = value; }
		}

		#endregion

		#region EntityDbKey

		public const string FIELD_ENTITYDBKEY = "EntityDbKey";
		protected Field _EntityDbKey;

		[MetaDataField(DbType=System.Data.DbType.Int64, Precision=15, FormatMask="-9999.99")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual long EntityDbKey
		{
			// GetInt64 reads the Int64 column, so this entity key comes back as a raw number
			// rather than a DbKey.
			get { return this._EntityDbKey.GetInt64(); }
			set { this._EntityDbKey.Value = value; }
		}

		#endregion

		#region ClassDbKey

		public const string FIELD_CLASSDBKEY = "ClassDbKey";
		protected Field _ClassDbKey;

		/// <summary>
		/// This is the only field in the class that declares a DefaultValue, and its default is 0.
		/// </summary>
		[MetaDataField(DbType=System.Data.DbType.Int32, Precision=15, DefaultValue=0, FormatMask="-9999.99")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int ClassDbKey
		{
			get { return this._ClassDbKey.GetInt32(); }
			set { this._ClassDbKey.Value = value; }
		}

		#endregion

		#region SlotIndex

		public const string FIELD_SLOTINDEX = "SlotIndex";
		protected Field _SlotIndex;

		[MetaDataField(DbType=System.Data.DbType.Int32, Precision=15, FormatMask="-9999.99")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int SlotIndex
		{
			get { return this._SlotIndex.GetInt32(); }
			set { this._SlotIndex.Value = value; }
		}

		#endregion

		#region Value

		public const string FIELD_VALUE = "Value";
		protected Field _Value;

		[MetaDataField(DbType=System.Data.DbType.String)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Value
		{
			get { return this._Value.GetString(); }
			set { this._Value.Value = value; }
		}

		#endregion

		#endregion

		#region Dependencies

		#region QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject

		public const string FIELD_TLTDANALYSISCODEINFILTER_TLTDANALYSISCODEFILTEROBJECT = "QUAVONEXAnalysisCodeInFilters";
		protected Field _QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject;

		/// <summary>
		/// IsTransient and DbType.Object mark this as an in-memory holder for the child collection
		/// rather than a stored column, and FieldPropertyName links the metadata to the protected
		/// field.
		/// </summary>
		[MetaDataField(FieldPropertyName="_QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject", DbType=System.Data.DbType.Object, IsNullable=true, IsTransient=true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXAnalysisCodeInFilters QUAVONEXAnalysisCodeInFilters
		{
			get
			{
				// On the first read the field is null, so GetForeignObjects fetches the children
				// whose key matches this object's key and stores them in ValueRaw. Later reads
				// skip the fetch for as long as the field stays non-null.
				if (this._QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject.IsNull) { this._QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject.ValueRaw = this.GetForeignObjects(new PersistentQUAVONEXAnalysisCodeInFilters(), "QUAVONEXAnalysisCodeFilter", "QUAVONEXAnalysisCodeFilter"); }
				// The cast holds because the cached value always comes from a
				// PersistentQUAVONEXAnalysisCodeInFilters instance.
				return (PersistentQUAVONEXAnalysisCodeInFilters)this._QUAVONEXAnalysisCodeInFilter_QUAVONEXAnalysisCodeFilterObject.Value;
			}
		}

		#endregion

		#endregion

	}
}
