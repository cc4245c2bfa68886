using System;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.Exceptions.Commercials;
using Sage.Accounting.PersistentObjects;
using Sage.Common.Security;
using Sage.Common.Utilities;
using Sage.Common.ExceptionHandling;
using Sage.MMSBusinessService;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitView
	/// </summary>
	[PersistentObject(TableName="ObbezoKit")]
	public class ObbezoKitView : PersistentObject {

		#region ObbezoKitID

		/// <summary>
		/// Stores the name of the ObbezoKitID field
		/// </summary>
		public const string FIELD_SICONKITID = "ObbezoKitID";

		/// <summary>
		/// Stores the ObbezoKitID field object
		/// </summary>
		protected Field _ObbezoKitID;

		/// <summary>
		/// Itemised OBBEZO Kit 
		/// </summary>
		[MetaDataField(TableName="ObbezoKit", ColumnName="ObbezoKitID", FieldPropertyName="_ObbezoKitID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoKitID {
			// Key of the kit row. ObbezoKitLine rows refer to it through the same column name.
			get { 
				return _ObbezoKitID.GetDbKey(); 
			}
		}


		#endregion

		#region ItemID

		/// <summary>
		/// Stores the name of the ItemID field
		/// </summary>
		public const string FIELD_ITEMID = "ItemID";

		/// <summary>
		/// Stores the ItemID field object
		/// </summary>
		protected Field _ItemID;

		/// <summary>
		/// Kit Item 
		/// </summary>
		[MetaDataField(TableName="ObbezoKit", ColumnName="ItemID", FieldPropertyName="_ItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ItemID {
			// Stock item that the kit represents, read-only.
			get { 
				return _ItemID.GetDbKey(); 
			}
		}


		#endregion

	}

}
