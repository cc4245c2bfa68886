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
	/// Summary description for ObbezoKitLineView
	/// </summary>
	[PersistentObject(TableName="ObbezoKitLine")]
	public class ObbezoKitLineView : PersistentObject {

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
		[MetaDataField(TableName="ObbezoKitLine", ColumnName="ObbezoKitID", FieldPropertyName="_ObbezoKitID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoKitID {
			// Links the line to its ObbezoKit row. This is a kit key, not a stock item key.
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
		/// Item in the kit 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitLine", ColumnName="ItemID", FieldPropertyName="_ItemID", DbType=DbType.Int64)]
		public Sage.Common.Data.DbKey ItemID {
			// Key of the stock item on this line.
			get { 
				return _ItemID.GetDbKey(); 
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
		/// Quantity of Item in the no of kits being assembled 
		/// </summary>
		[MetaDataField(TableName="ObbezoKitLine", ColumnName="Quantity", FieldPropertyName="_Quantity", DbType=DbType.Decimal, Precision=18, Scale=5)]
		public decimal Quantity {
			// Non-nullable decimal with precision 18 and scale 5, so fractional quantities such as
			// 2.50000 are kept. It is read with no IsNull check.
			get { 
				return _Quantity.GetDecimal(); 
			}
		}


		#endregion

	}

}
