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
	/// Summary description for ObbezoKitTemplateLineView
	/// </summary>
	[PersistentObject(TableName="ObbezoKitTemplateLine")]
	public class ObbezoKitTemplateLineView : PersistentObject {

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
		[MetaDataField(TableName="ObbezoKitTemplateLine", ColumnName="ObbezoKitTemplateID", FieldPropertyName="_ObbezoKitTemplateID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoKitTemplateID {
			// Key of the parent template. ObbezoKitTemplateView exposes the same column name.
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
		/// Item in the kit 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplateLine", ColumnName="ItemID", FieldPropertyName="_ItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ItemID {
			get { 
				return _ItemID.GetDbKey(); 
			}
		}


		#endregion

		#region StockItemType

		/// <summary>
		/// Stores the name of the StockItemType field
		/// </summary>
		public const string FIELD_STOCKITEMTYPEID = "StockItemTypeID";

		/// <summary>
		/// Stores the StockItemType field object
		/// </summary>
		protected Field _StockItemTypeID;

		/// <summary>
		/// Stock Item Type 
		/// </summary>
		[MetaDataField(TableName="ProductGroup", ColumnName="StockItemTypeID", FieldPropertyName="_StockItemTypeID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey StockItemTypeID {
			// Taken from ProductGroup, two joins away. It is filled only when the collection joins
			// StockItem and then ProductGroup.
			get { 
				return _StockItemTypeID.GetDbKey(); 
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
		[MetaDataField(TableName="StockItem", ColumnName="Code", FieldPropertyName="_Code", DbType=DbType.String, Precision=20)]
		public string Code {
			// Read from StockItem with precision 20. It depends on the StockItem join in
			// ObbezoKitTemplateLineViews.
			get { 
				return _Code.GetString(); 
			}
		}


		#endregion

		#region Quantity

		/// <summary>
		/// Stores the name of the Quantity field
		/// </summary>
		public const string FIELD_QUANTITY = "Quantity";

		/// <summary>
		/// Stores the Quantity field object
		/// </summary>
		protected Field _Quantity;

		/// <summary>
		/// Quantity of Item in the Kit 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitTemplateLine", ColumnName="Quantity", FieldPropertyName="_Quantity", DbType=DbType.Decimal, Precision=18, Scale=5)]
		public decimal Quantity {
			// Quantity per kit with scale 5, e.g. 0.25000 of an item per kit. It is read without a
			// null check.
			get { 
				return _Quantity.GetDecimal(); 
			}
		}


		#endregion

	}

}
