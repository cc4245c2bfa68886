using System;
using System.ComponentModel;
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
	/// Summary description for ObbezoKitComponentUsageView
	/// </summary>
	[PersistentObject(TableName="ObbezoKitTemplateLine")]
	public class ObbezoKitComponentUsageView : PersistentObject {

		#region ComponentItemID

		/// <summary>
		/// Stores the name of the ComponentItemID field
		/// </summary>
		public const string FIELD_COMPONENTITEMID = "ComponentItemID";

		/// <summary>
		/// Stores the ComponentItemID field object
		/// </summary>
		protected Field _ComponentItemID;

		/// <summary>
		/// ItemID 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplateLine", ColumnName="ItemID", FieldPropertyName="_ComponentItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ComponentItemID {
			// Maps the ItemID column of ObbezoKitTemplateLine. The property is renamed so it can
			// sit beside KitItemID, which maps another ItemID column.
			get { 
				return _ComponentItemID.GetDbKey(); 
			}
		}


		#endregion

		#region KitItemID

		/// <summary>
		/// Stores the name of the KitItemID field
		/// </summary>
		public const string FIELD_KITITEMID = "KitItemID";

		/// <summary>
		/// Stores the KitItemID field object
		/// </summary>
		protected Field _KitItemID;

		/// <summary>
		/// ItemID 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplate", ColumnName="ItemID", FieldPropertyName="_KitItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey KitItemID {
			// Read from ObbezoKitTemplate, not this view's own table. The value depends on the
			// collection's joins bringing that table in.
			get { 
				return _KitItemID.GetDbKey(); 
			}
		}


		#endregion

		#region ComponentCode

		/// <summary>
		/// Stores the name of the ComponentCode field
		/// </summary>
		public const string FIELD_COMPONENTCODE = "ComponentCode";

		/// <summary>
		/// Stores the ComponentCode field object
		/// </summary>
		protected Field _ComponentCode;

		/// <summary>
		/// Code 
		/// </summary>
		[MetaDataField(TableName="Component", ColumnName="Code", FieldPropertyName="_ComponentCode", DbType=DbType.String)]
		public string ComponentCode {
			// "Component" is a table alias, not a table. It resolves only through the aliased join
			// in ObbezoKitComponentUsageViews.
			get { 
				return _ComponentCode.GetString(); 
			}
		}


		#endregion

		#region KitCode

		/// <summary>
		/// Stores the name of the KitCode field
		/// </summary>
		public const string FIELD_KITCODE = "KitCode";

		/// <summary>
		/// Stores the KitCode field object
		/// </summary>
		protected Field _KitCode;

		/// <summary>
		/// Code 
		/// </summary>
		[MetaDataField(TableName="Kit", ColumnName="Code", FieldPropertyName="_KitCode", DbType=DbType.String)]
		public string KitCode {
			// Resolves through the "Kit" alias in the same collection. Renaming either alias
			// breaks this mapping.
			get { 
				return _KitCode.GetString(); 
			}
		}


		#endregion

	}

}
