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
	[PersistentObject(TableName = "ObbezoCRMPersonStatus")]
	public class ObbezoCRMPersonStatusView : PersistentObject {
		
      #region Fields
      public const string FIELD_SICONCRMPERSONSTATUSID = "ObbezoCRMPersonStatusID";
		/// <summary> The field associated with the data field _ObbezoCRMPersonStatusID.</summary>
		protected Field _ObbezoCRMPersonStatusID = null;
      public const string FIELD_PERSONSTATUSNUMBER = "PersonStatusNumber";
		/// <summary> The field associated with the data field _PersonStatusNumber.</summary>
		protected Field _PersonStatusNumber = null;
      public const string FIELD_PERSONSTATUSDESCRIPTION = "PersonStatusDescription";
		/// <summary> The field associated with the data field _PersonStatusDescription.</summary>
		protected Field _PersonStatusDescription = null;
      public const string FIELD_DELETED = "Deleted";
		/// <summary> The field associated with the data field _Deleted.</summary>
		protected Field _Deleted = null;
		#endregion
		

		#region Properties
      /// <summary>
      /// Returns the value of the _ObbezoCRMPersonStatusID data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMPersonStatus", ColumnName = "ObbezoCRMPersonStatusID", FieldPropertyName = "_ObbezoCRMPersonStatusID", DbType = DbType.Int64)]
		public DbKey ObbezoCRMPersonStatusID  { 
				get {
					return _ObbezoCRMPersonStatusID.GetDbKey();
				} 
			}
      /// <summary>
      /// Returns the value of the _PersonStatusNumber data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMPersonStatus", ColumnName = "PersonStatusNumber", FieldPropertyName = "_PersonStatusNumber", DbType = DbType.Int32)]
		public int PersonStatusNumber  { 
				get {
					return _PersonStatusNumber.GetInt32();
				} 
			}
      /// <summary>
      /// Returns the value of the _PersonStatusDescription data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMPersonStatus", ColumnName = "PersonStatusDescription", FieldPropertyName = "_PersonStatusDescription", DbType = DbType.String, Precision = 64)]
		public string PersonStatusDescription  { 
				get {
					return _PersonStatusDescription.GetString();
				} 
			}
      /// <summary>
      /// Returns the value of the _Deleted data store for reading.
      /// </summary>
      [MetaDataField(TableName = "ObbezoCRMPersonStatus", ColumnName = "Deleted", FieldPropertyName = "_Deleted", DbType = DbType.Boolean)]
		public bool Deleted  { 
				get {
					return _Deleted.GetBoolean();
				} 
			}
		#endregion
		
	}
	#endregion
	
}
