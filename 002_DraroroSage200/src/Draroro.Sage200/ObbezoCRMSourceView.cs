using System;
using System.Data;
using System.Data.SqlTypes;
using System.Text;


using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore.StructuredQuery;
using Sage.Common.Data;

namespace Draroro.Sage200.Views {
	#region Entity
	/// <summary>
	///  Provides a metadata-driven view for persistent objects.
	/// </summary>
	[PersistentObject(TableName = "ObbezoCRMSource")]
	public class ObbezoCRMSourceView : PersistentObject {
		
      #region Fields
      public const string FIELD_SICONCRMSOURCEID = "ObbezoCRMSourceID";
		/// <summary> The field associated with the data field _ObbezoCRMSourceID.</summary>
		protected Field _ObbezoCRMSourceID = null;
      public const string FIELD_SOURCENAME = "SourceName";
		/// <summary> The field associated with the data field _SourceName.</summary>
		protected Field _SourceName = null;
      public const string FIELD_DELETED = "Deleted";
		/// <summary> The field associated with the data field _Deleted.</summary>
		protected Field _Deleted = null;
		#endregion
		

		#region Properties
      /// <summary>
      /// Returns the value of the _ObbezoCRMSourceID data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMSource", ColumnName = "ObbezoCRMSourceID", FieldPropertyName = "_ObbezoCRMSourceID", DbType = DbType.Int64)]
		public DbKey ObbezoCRMSourceID  { 
				get {
					return _ObbezoCRMSourceID.GetDbKey();
				} 
			}
      /// <summary>
      /// Returns the value of the _SourceName data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMSource", ColumnName = "SourceName", FieldPropertyName = "_SourceName", DbType = DbType.String, Precision = 64)]
		public string SourceName  { 
				get {
					return _SourceName.GetString();
				} 
			}
      /// <summary>
      /// Returns the value of the _Deleted data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMSource", ColumnName = "Deleted", FieldPropertyName = "_Deleted", DbType = DbType.Boolean)]
		public bool Deleted  { 
				get {
					return _Deleted.GetBoolean();
				} 
			}
		#endregion
		
	}
	#endregion
	
}
