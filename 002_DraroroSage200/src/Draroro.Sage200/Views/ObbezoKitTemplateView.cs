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
	/// Summary description for ObbezoKitTemplateView
	/// </summary>
	[PersistentObject(TableName="ObbezoKitTemplate")]
	public class ObbezoKitTemplateView : PersistentObject {

		#region ObbezoKitTemplateID

		/// <summary>
		/// Stores the name of the ObbezoKitTemplateID field
		/// </summary>
		public const string FIELD_SICONKITTEMPLATEID = "ObbezoKitTemplateID";

		/// <summary>
		/// Stores the ObbezoKitTemplateID field object
		/// </summary>
		protected Field _ObbezoKitTemplateID;

		/// <summary>
		/// Obbezo Kit Template 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplate", ColumnName="ObbezoKitTemplateID", FieldPropertyName="_ObbezoKitTemplateID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoKitTemplateID {
			// Template key. Template lines refer to it through the ObbezoKitTemplateID column.
			get { 
				return _ObbezoKitTemplateID.GetDbKey(); 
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
		/// Item 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplate", ColumnName="ItemID", FieldPropertyName="_ItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ItemID {
			// Stock item of the kit. The join to StockItem matches on this column.
			get { 
				return _ItemID.GetDbKey(); 
			}
		}


		#endregion

		#region Code

		/// <summary>
		/// Stores the name of the Code field
		/// </summary>
		public const string FIELD_CODE = "Code";

		/// <summary>
		/// Stores the Code field object
		/// </summary>
		protected Field _Code;

		/// <summary>
		/// Code 
		/// </summary>
		[MetaDataField(TableName="StockItem", ColumnName="Code", FieldPropertyName="_Code", DbType=DbType.String)]
		public string Code {
			// Read from StockItem. It needs the join that ObbezoKitTemplateViews adds in its Joins
			// getter.
			get { 
				return _Code.GetString(); 
			}
		}


		#endregion

	}

}
