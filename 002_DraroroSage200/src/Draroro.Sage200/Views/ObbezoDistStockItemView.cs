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
	/// Summary description for ObbezoDistStockItemView
	/// </summary>
	[PersistentObject(TableName="ObbezoDistStockItem")]
	public class ObbezoDistStockItemView : PersistentObject {

		#region ObbezoDistStockItemID

		/// <summary>
		/// Stores the name of the ObbezoDistStockItemID field
		/// </summary>
		public const string FIELD_SICONDISTstockitemid = "ObbezoDistStockItemID";

		/// <summary>
		/// Stores the ObbezoDistStockItemID field object
		/// </summary>
		protected Field _ObbezoDistStockItemID;

		/// <summary>
		/// Key 1 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="ObbezoDistStockItemID", FieldPropertyName="_ObbezoDistStockItemID", DbType=DbType.Int64, Precision=15)]
		public Sage.Common.Data.DbKey ObbezoDistStockItemID {
			// Key of this row, held as a DbKey rather than a raw long. The attribute maps it as
			// Int64 with precision 15.
			get { 
				return _ObbezoDistStockItemID.GetDbKey(); 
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
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="ItemID", FieldPropertyName="_ItemID", DbType=DbType.Int64, Precision=15)]
		public Sage.Common.Data.DbKey ItemID {
			// Links the row to a stock item. Every property in this view has only a getter, so
			// nothing here writes the columns.
			get { 
				return _ItemID.GetDbKey(); 
			}
		}


		#endregion

		#region PalletQty

		/// <summary>
		/// Stores the name of the PalletQty field
		/// </summary>
		public const string FIELD_PALLETQTY = "PalletQty";

		/// <summary>
		/// Stores the PalletQty field object
		/// </summary>
		protected Field _PalletQty;

		/// <summary>
		/// Pallet Qty 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="PalletQty", FieldPropertyName="_PalletQty", DbType=DbType.Decimal, Precision=18)]
		public decimal? PalletQty {
			// The cast on null is needed because both branches of the conditional must share a
			// type; without it the null branch would not compile. A NULL column comes back as null
			// rather than 0, so callers must handle a missing pallet quantity.
			get { 
				return _PalletQty.IsNull ? (decimal ? ) null : _PalletQty.GetDecimal(); 
			}
		}


		#endregion

		#region BoxQty

		/// <summary>
		/// Stores the name of the BoxQty field
		/// </summary>
		public const string FIELD_BOXQTY = "BoxQty";

		/// <summary>
		/// Stores the BoxQty field object
		/// </summary>
		protected Field _BoxQty;

		/// <summary>
		/// Box Qty 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="BoxQty", FieldPropertyName="_BoxQty", DbType=DbType.Decimal, Precision=18)]
		public decimal? BoxQty {
			// Same null handling as PalletQty: an unset box quantity reads as null, not 0.
			get { 
				return _BoxQty.IsNull ? (decimal ? ) null : _BoxQty.GetDecimal(); 
			}
		}


		#endregion

		#region StockCoverInDays

		/// <summary>
		/// Stores the name of the StockCoverInDays field
		/// </summary>
		public const string FIELD_STOCKCOVERINDAYS = "StockCoverInDays";

		/// <summary>
		/// Stores the StockCoverInDays field object
		/// </summary>
		protected Field _StockCoverInDays;

		/// <summary>
		/// Stock Cover (in Days) 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="StockCoverInDays", FieldPropertyName="_StockCoverInDays", DbType=DbType.Int32)]
		public int? StockCoverInDays {
			// Whole days as Int32. Null when the column is unset, so an empty value cannot be
			// confused with zero days of cover.
			get { 
				return _StockCoverInDays.IsNull ? (int ? ) null : _StockCoverInDays.GetInt32(); 
			}
		}


		#endregion

		#region ForecastRounding

		/// <summary>
		/// Stores the name of the ForecastRounding field
		/// </summary>
		public const string FIELD_FORECASTROUNDING = "ForecastRounding";

		/// <summary>
		/// Stores the ForecastRounding field object
		/// </summary>
		protected Field _ForecastRounding;

		/// <summary>
		/// Forecast rounding 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="ForecastRounding", FieldPropertyName="_ForecastRounding", DbType=DbType.Int32)]
		public int? ForecastRounding {
			// Null when the column is unset, which stays distinct from a stored 0.
			get { 
				return _ForecastRounding.IsNull ? (int ? ) null : _ForecastRounding.GetInt32(); 
			}
		}


		#endregion

		#region UseContainerLoading

		/// <summary>
		/// Stores the name of the UseContainerLoading field
		/// </summary>
		public const string FIELD_USECONTAINERLOADING = "UseContainerLoading";

		/// <summary>
		/// Stores the UseContainerLoading field object
		/// </summary>
		protected Field _UseContainerLoading;

		/// <summary>
		/// Use Container Loading 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="UseContainerLoading", FieldPropertyName="_UseContainerLoading", DbType=DbType.Boolean)]
		public bool UseContainerLoading {
			// Read without an IsNull check, unlike the nullable flags further down. That makes
			// this property a plain bool with no null state of its own.
			get { 
				return _UseContainerLoading.GetBoolean(); 
			}
		}


		#endregion

		#region Length

		/// <summary>
		/// Stores the name of the Length field
		/// </summary>
		public const string FIELD_LENGTH = "Length";

		/// <summary>
		/// Stores the Length field object
		/// </summary>
		protected Field _Length;

		/// <summary>
		/// Length 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Length", FieldPropertyName="_Length", DbType=DbType.Decimal, Precision=11)]
		public decimal? Length {
			// Length, Width and Height share precision 11 and the same null handling. Each can be
			// null independently of the others.
			get { 
				return _Length.IsNull ? (decimal ? ) null : _Length.GetDecimal(); 
			}
		}


		#endregion

		#region Width

		/// <summary>
		/// Stores the name of the Width field
		/// </summary>
		public const string FIELD_WIDTH = "Width";

		/// <summary>
		/// Stores the Width field object
		/// </summary>
		protected Field _Width;

		/// <summary>
		/// Width 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Width", FieldPropertyName="_Width", DbType=DbType.Decimal, Precision=11)]
		public decimal? Width {
			get { 
				return _Width.IsNull ? (decimal ? ) null : _Width.GetDecimal(); 
			}
		}


		#endregion

		#region Height

		/// <summary>
		/// Stores the name of the Height field
		/// </summary>
		public const string FIELD_HEIGHT = "Height";

		/// <summary>
		/// Stores the Height field object
		/// </summary>
		protected Field _Height;

		/// <summary>
		/// Height 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Height", FieldPropertyName="_Height", DbType=DbType.Decimal, Precision=11)]
		public decimal? Height {
			get { 
				return _Height.IsNull ? (decimal ? ) null : _Height.GetDecimal(); 
			}
		}


		#endregion

		#region Volume

		/// <summary>
		/// Stores the name of the Volume field
		/// </summary>
		public const string FIELD_VOLUME = "Volume";

		/// <summary>
		/// Stores the Volume field object
		/// </summary>
		protected Field _Volume;

		/// <summary>
		/// Volume 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Volume", FieldPropertyName="_Volume", DbType=DbType.Decimal, Precision=11)]
		public decimal? Volume {
			// Read from its own column, not computed here from Length, Width and Height. The two
			// can therefore disagree if only one side is updated.
			get { 
				return _Volume.IsNull ? (decimal ? ) null : _Volume.GetDecimal(); 
			}
		}


		#endregion

		#region Weight

		/// <summary>
		/// Stores the name of the Weight field
		/// </summary>
		public const string FIELD_WEIGHT = "Weight";

		/// <summary>
		/// Stores the Weight field object
		/// </summary>
		protected Field _Weight;

		/// <summary>
		/// Weight 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Weight", FieldPropertyName="_Weight", DbType=DbType.Decimal, Precision=11)]
		public decimal? Weight {
			// Null when unset, like the dimension columns.
			get { 
				return _Weight.IsNull ? (decimal ? ) null : _Weight.GetDecimal(); 
			}
		}


		#endregion

		#region LastUpdatedByUserID

		/// <summary>
		/// Stores the name of the LastUpdatedByUserID field
		/// </summary>
		public const string FIELD_LASTUPDATEDBYUSERID = "LastUpdatedByUserID";

		/// <summary>
		/// Stores the LastUpdatedByUserID field object
		/// </summary>
		protected Field _LastUpdatedByUserID;

		/// <summary>
		/// Last Update By 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="LastUpdatedByUserID", FieldPropertyName="_LastUpdatedByUserID", DbType=DbType.String, Precision=64)]
		public string LastUpdatedByUserID {
			// A string column with precision 64, not a DbKey. It is returned without an IsNull
			// check.
			get { 
				return _LastUpdatedByUserID.GetString(); 
			}
		}


		#endregion

		#region LastUpdatedDateTime

		/// <summary>
		/// Stores the name of the LastUpdatedDateTime field
		/// </summary>
		public const string FIELD_LASTUPDATEDDATETIME = "LastUpdatedDateTime";

		/// <summary>
		/// Stores the LastUpdatedDateTime field object
		/// </summary>
		protected Field _LastUpdatedDateTime;

		/// <summary>
		/// Last Update Time 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="LastUpdatedDateTime", FieldPropertyName="_LastUpdatedDateTime", DbType=DbType.DateTime)]
		public DateTime? LastUpdatedDateTime {
			// Null when the column is unset. The value is returned as read, with no time-zone
			// conversion here.
			get { 
				return _LastUpdatedDateTime.IsNull ? (DateTime ? ) null : _LastUpdatedDateTime.GetDateTime(); 
			}
		}


		#endregion

		#region ItemSuperseded

		/// <summary>
		/// Stores the name of the ItemSuperseded field
		/// </summary>
		public const string FIELD_ITEMSUPERSEDED = "ItemSuperseded";

		/// <summary>
		/// Stores the ItemSuperseded field object
		/// </summary>
		protected Field _ItemSuperseded;

		/// <summary>
		/// Item is Superseded 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="ItemSuperseded", FieldPropertyName="_ItemSuperseded", DbType=DbType.Boolean)]
		public bool? ItemSuperseded {
			// Tri-state: true, false, or null when unset. Treat null separately from false where
			// the difference matters.
			get { 
				return _ItemSuperseded.IsNull ? (bool ? ) null : _ItemSuperseded.GetBoolean(); 
			}
		}


		#endregion

		#region SupersededItemID

		/// <summary>
		/// Stores the name of the SupersededItemID field
		/// </summary>
		public const string FIELD_SUPERSEDEDITEMID = "SupersededItemID";

		/// <summary>
		/// Stores the SupersededItemID field object
		/// </summary>
		protected Field _SupersededItemID;

		/// <summary>
		/// Superceded Item 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="SupersededItemID", FieldPropertyName="_SupersededItemID", DbType=DbType.Int64, Precision=15)]
		public Sage.Common.Data.DbKey SupersededItemID {
			// Nothing here ties this key to ItemSuperseded. The key may be set while that flag is
			// false or null.
			get { 
				return _SupersededItemID.GetDbKey(); 
			}
		}


		#endregion

		#region DoNotIncludeInMinimumCalc

		/// <summary>
		/// Stores the name of the DoNotIncludeInMinimumCalc field
		/// </summary>
		public const string FIELD_DONOTINCLUDEINMINIMUMCALC = "DoNotIncludeInMinimumCalc";

		/// <summary>
		/// Stores the DoNotIncludeInMinimumCalc field object
		/// </summary>
		protected Field _DoNotIncludeInMinimumCalc;

		/// <summary>
		/// Exclude item from minimum stock calc 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="DoNotIncludeInMinimumCalc", FieldPropertyName="_DoNotIncludeInMinimumCalc", DbType=DbType.Boolean)]
		public bool? DoNotIncludeInMinimumCalc {
			// Nullable like ItemSuperseded. A null is neither true nor false, so the caller must
			// decide how to treat it.
			get { 
				return _DoNotIncludeInMinimumCalc.IsNull ? (bool ? ) null : _DoNotIncludeInMinimumCalc.GetBoolean(); 
			}
		}


		#endregion

		#region SafetyMargin

		/// <summary>
		/// Stores the name of the SafetyMargin field
		/// </summary>
		public const string FIELD_SAFETYMARGIN = "SafetyMargin";

		/// <summary>
		/// Stores the SafetyMargin field object
		/// </summary>
		protected Field _SafetyMargin;

		/// <summary>
		/// Safety Margin 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="SafetyMargin", FieldPropertyName="_SafetyMargin", DbType=DbType.Decimal, Precision=13)]
		public decimal? SafetyMargin {
			// Precision 13, narrower than the quantity columns at 18. Null when unset.
			get { 
				return _SafetyMargin.IsNull ? (decimal ? ) null : _SafetyMargin.GetDecimal(); 
			}
		}


		#endregion

		#region Discontinued

		/// <summary>
		/// Stores the name of the Discontinued field
		/// </summary>
		public const string FIELD_DISCONTINUED = "Discontinued";

		/// <summary>
		/// Stores the Discontinued field object
		/// </summary>
		protected Field _Discontinued;

		/// <summary>
		/// This Item is Discontinued 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="Discontinued", FieldPropertyName="_Discontinued", DbType=DbType.Boolean)]
		public bool Discontinued {
			// Plain bool like UseContainerLoading, read with no IsNull check.
			get { 
				return _Discontinued.GetBoolean(); 
			}
		}


		#endregion

		#region SellingStockItemUnitID

		/// <summary>
		/// Stores the name of the SellingStockItemUnitID field
		/// </summary>
		public const string FIELD_SELLINGSTOCKITEMUNITID = "SellingStockItemUnitID";

		/// <summary>
		/// Stores the SellingStockItemUnitID field object
		/// </summary>
		protected Field _SellingStockItemUnitID;

		/// <summary>
		/// Selling unit 
		/// </summary>
		[MetaDataField(TableName="ObbezoDistStockItem", ColumnName="SellingStockItemUnitID", FieldPropertyName="_SellingStockItemUnitID", DbType=DbType.Int64, Precision=15)]
		public Sage.Common.Data.DbKey SellingStockItemUnitID {
			// Key of the selling unit. Like ItemID, it is returned without a null check.
			get { 
				return _SellingStockItemUnitID.GetDbKey(); 
			}
		}


		#endregion

	}

}
