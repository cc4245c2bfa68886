/*
 * Gives read-only, typed access to rows of the ObbezoWABStockItem table through the Sage
 * ObjectStore persistence layer. The collection class wraps a Sage ViewCollection and casts what
 * the base class returns to the row view type, and its Owner property lazily creates a blank view
 * to act as the query's owner. The view class pairs a public name constant with a protected Field
 * member for each column. Each public read-only property is tied to its Field by the
 * FieldPropertyName string in its MetaDataField attribute. Nullable properties check IsNull first,
 * so a NULL column comes back as null instead of being read as a value. No code here assigns the
 * Field members or writes any value.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Windows.Forms;

using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;
using Sage.Common.Syndication;
using Sage.Common.Syndication.Json;
using Sage.Common.Syndication.Xml;
using Sage.Common.Controls;
using Sage.Accounting.Common;
using Sage.Accounting;


namespace Draroro.Sage200.Views
{
    /// <summary>
    /// Typed collection of ObbezoWABStockItemView rows; it adds no storage of its own and relies on
    /// the base ViewCollection for loading and enumeration.
    /// </summary>
    public class ObbezoWABStockItemViews : Sage.Common.DataAccess.ViewCollection
    {
        /// <summary>
        /// Casts the base element to the view type; an element of any other type raises
        /// InvalidCastException, so the collection only works while the query produces
        /// ObbezoWABStockItemView objects.
        /// </summary>
        public virtual Draroro.Sage200.Views.ObbezoWABStockItemView this[int index]
        {
            get { return (Draroro.Sage200.Views.ObbezoWABStockItemView)base[index]; }
        }
        /// <summary>
        /// An explicit cast of a null reference yields null without throwing, so if the base First
        /// is null this property also returns null rather than failing.
        /// </summary>
        public virtual Draroro.Sage200.Views.ObbezoWABStockItemView First
        {
            get { return (Draroro.Sage200.Views.ObbezoWABStockItemView)base.First; }
        }

        /// <summary>
        /// Supplies the prototype object that describes which table and fields the collection's
        /// query reads.
        /// </summary>
        override public Sage.ObjectStore.PersistentObject Owner
        {
            get 
            {
                // Creates the owner on first access and stores it on Query, so every later call
                // returns that same instance instead of building a new view each time; Query
                // itself must be non-null or this line throws.
                if (Query.Owner == null)
                    Query.Owner = new Draroro.Sage200.Views.ObbezoWABStockItemView();
                return Query.Owner;
            }
        }
    }

    /// <summary>
    /// Maps the class to the ObbezoWABStockItem table; the MetaDataField attributes below repeat
    /// this table name, and each must keep matching it.
    /// </summary>
    [PersistentObject(TableName = "ObbezoWABStockItem")]
    public class ObbezoWABStockItemView : Sage.ObjectStore.PersistentObject
    {
		// Fields constants
		
		public const string FIELD_SICONWABSTOCKITEMID = "ObbezoWABStockItemID";
		/// <summary>
		/// Each column follows the same pattern: a public FIELD_ constant whose value equals the
		/// column name, and a protected Field whose identifier must equal the FieldPropertyName
		/// string in the matching attribute. Renaming one side without the other breaks the link
		/// between property and field.
		/// </summary>
		protected Sage.ObjectStore.Field _ObbezoWABStockItemID;
		
		public const string FIELD_ITEMID = "ItemID";
		/// <summary>
		/// Second key-typed column; like the row key it is read through GetDbKey rather than as a
		/// plain number.
		/// </summary>
		protected Sage.ObjectStore.Field _ItemID;
		
		public const string FIELD_LABELREQUIREDONPORECEIVE = "LabelRequiredOnPOReceive";
		protected Sage.ObjectStore.Field _LabelRequiredOnPOReceive;
		
		public const string FIELD_DEFAULTSINGLELABELONPORECEIVE = "DefaultSingleLabelOnPOReceive";
		protected Sage.ObjectStore.Field _DefaultSingleLabelOnPOReceive;
		
		public const string FIELD_OVERRIDEUOMNAME = "OverrideUOMName";
		protected Sage.ObjectStore.Field _OverrideUOMName;
		
		public const string FIELD_OVERRIDEMULTIPLEOFSTOCKUNIT = "OverrideMultipleOfStockUnit";
		protected Sage.ObjectStore.Field _OverrideMultipleOfStockUnit;
		
		public const string FIELD_IGNOREQTYFORCOMPLEXBARCODE = "IgnoreQtyForComplexBarcode";
		protected Sage.ObjectStore.Field _IgnoreQtyForComplexBarcode;
		
		public const string FIELD_OVERRIDESCANENFORCEMENTFORPICK = "OverrideScanEnforcementForPick";
		protected Sage.ObjectStore.Field _OverrideScanEnforcementForPick;
		
		public const string FIELD_OVERRIDESCANENFORCEMENTFORPACK = "OverrideScanEnforcementForPack";
		protected Sage.ObjectStore.Field _OverrideScanEnforcementForPack;
		
		public const string FIELD_INNERCARTONQUANTITY = "InnerCartonQuantity";
		protected Sage.ObjectStore.Field _InnerCartonQuantity;
		
		public const string FIELD_OUTERCARTONQUANTITY = "OuterCartonQuantity";
		protected Sage.ObjectStore.Field _OuterCartonQuantity;
		
		public const string FIELD_USUALPALLETSTOCKUNITQTY = "UsualPalletStockUnitQty";
		protected Sage.ObjectStore.Field _UsualPalletStockUnitQty;
		
		public const string FIELD_USUALPALLETBOXUNITQTY = "UsualPalletBoxUnitQty";
		protected Sage.ObjectStore.Field _UsualPalletBoxUnitQty;
		
		public const string FIELD_ISENABLECATCHWEIGHT = "IsEnableCatchWeight";
		protected Sage.ObjectStore.Field _IsEnableCatchWeight;
		
		public const string FIELD_DONTGROUPSOLINESWHENPICKING = "DontGroupSOLinesWhenPicking";
		protected Sage.ObjectStore.Field _DontGroupSOLinesWhenPicking;
		
		public const string FIELD_AUTOSETPICKQUANTITYTOREQQTY = "AutoSetPickQuantityToReqQty";
		protected Sage.ObjectStore.Field _AutoSetPickQuantityToReqQty;
		
		public const string FIELD_HOLDPICK = "HoldPick";
		protected Sage.ObjectStore.Field _HoldPick;
		
		public const string FIELD_PICKINGPRIORITYOVERRIDE1 = "PickingPriorityOverride1";
		protected Sage.ObjectStore.Field _PickingPriorityOverride1;
		
		public const string FIELD_PICKINGPRIORITYOVERRIDE2 = "PickingPriorityOverride2";
		protected Sage.ObjectStore.Field _PickingPriorityOverride2;
		
		public const string FIELD_ISBATCHWEIGHTSENABLED = "IsBatchWeightsEnabled";
		protected Sage.ObjectStore.Field _IsBatchWeightsEnabled;
		
		public const string FIELD_LASTUPDATEDBYUSERID = "LastUpdatedByUserId";
		protected Sage.ObjectStore.Field _LastUpdatedByUserId;
		
		public const string FIELD_LASTUPDATEDDATETIME = "LastUpdatedDateTime";
		protected Sage.ObjectStore.Field _LastUpdatedDateTime;
		
		public const string FIELD_CONFIGURABLEDESCRIPTION = "ConfigurableDescription";
		protected Sage.ObjectStore.Field _ConfigurableDescription;
		
		public const string FIELD_ISLABELREQUIREDPERBATCH = "IsLabelRequiredPerBatch";
		protected Sage.ObjectStore.Field _IsLabelRequiredPerBatch;
		
		public const string FIELD_LABELQUANTITYONGOODSRECEIVED = "LabelQuantityOnGoodsReceived";
		protected Sage.ObjectStore.Field _LabelQuantityOnGoodsReceived;
		
		public const string FIELD_ISOVERRIDEUOMSOP = "IsOverrideUOMSOP";
		protected Sage.ObjectStore.Field _IsOverrideUOMSOP;
		
		public const string FIELD_ISOVERRIDEUOMPOP = "IsOverrideUOMPOP";
		protected Sage.ObjectStore.Field _IsOverrideUOMPOP;
		
		public const string FIELD_ISOVERRIDEUOMADDSTK = "IsOverrideUOMAddStk";
		protected Sage.ObjectStore.Field _IsOverrideUOMAddStk;
		
		public const string FIELD_ISOVERRIDEUOMISSTK = "IsOverrideUOMIssStk";
		protected Sage.ObjectStore.Field _IsOverrideUOMIssStk;
		
		public const string FIELD_ISOVERRIDEUOMTFRSTK = "IsOverrideUOMTfrStk";
		protected Sage.ObjectStore.Field _IsOverrideUOMTfrStk;
		
		public const string FIELD_ISOVERRIDEUOMSTKTAKE = "IsOverrideUOMStkTake";
		protected Sage.ObjectStore.Field _IsOverrideUOMStkTake;
		
		public const string FIELD_ISOVERRIDEUOMWOP = "IsOverrideUOMWOP";
		protected Sage.ObjectStore.Field _IsOverrideUOMWOP;
		

        #region Public Persistent Metadata Fields

        /// <summary>
        /// Row key column, stored as Int64 with precision 15 and exposed as a DbKey; unlike most
        /// properties it has no IsNull check, so what it returns for a NULL column depends on
        /// GetDbKey.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"ObbezoWABStockItemID",
			FieldPropertyName = "_ObbezoWABStockItemID",
			DbType = System.Data.DbType.Int64, Precision = 15)]
        public Sage.Common.Data.DbKey ObbezoWABStockItemID
        { get { return _ObbezoWABStockItemID.GetDbKey(); } }

        /// <summary>
        /// Read with the same GetDbKey call and no null check as the row key, so the same
        /// dependence on GetDbKey applies to a NULL value.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"ItemID",
			FieldPropertyName = "_ItemID",
			DbType = System.Data.DbType.Int64, Precision = 15)]
        public Sage.Common.Data.DbKey ItemID
        { get { return _ItemID.GetDbKey(); } }

        /// <summary>
        /// A NULL column returns null, and only non-null values reach GetBoolean, so a caller can
        /// tell an unset flag from an explicit false; every Boolean? property below uses this same
        /// guard.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"LabelRequiredOnPOReceive",
			FieldPropertyName = "_LabelRequiredOnPOReceive",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? LabelRequiredOnPOReceive
        { get { return _LabelRequiredOnPOReceive.IsNull ? (Boolean?)null : _LabelRequiredOnPOReceive.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"DefaultSingleLabelOnPOReceive",
			FieldPropertyName = "_DefaultSingleLabelOnPOReceive",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? DefaultSingleLabelOnPOReceive
        { get { return _DefaultSingleLabelOnPOReceive.IsNull ? (Boolean?)null : _DefaultSingleLabelOnPOReceive.GetBoolean(); } }

        /// <summary>
        /// No IsNull check is made here, so the result for a NULL column is whatever GetString
        /// returns; the 64 in Precision is the declared column size.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"OverrideUOMName",
			FieldPropertyName = "_OverrideUOMName",
			DbType = System.Data.DbType.String, Precision = 64)]
        public String OverrideUOMName
        { get { return _OverrideUOMName.GetString(); } }

        /// <summary>
        /// Unlike the other decimal columns this property is a plain Decimal with no IsNull check,
        /// so callers cannot tell NULL apart from a value; what is returned for NULL depends on
        /// GetDecimal.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"OverrideMultipleOfStockUnit",
			FieldPropertyName = "_OverrideMultipleOfStockUnit",
			DbType = System.Data.DbType.Decimal, Precision = 13)]
        public Decimal OverrideMultipleOfStockUnit
        { get { return _OverrideMultipleOfStockUnit.GetDecimal(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IgnoreQtyForComplexBarcode",
			FieldPropertyName = "_IgnoreQtyForComplexBarcode",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IgnoreQtyForComplexBarcode
        { get { return _IgnoreQtyForComplexBarcode.IsNull ? (Boolean?)null : _IgnoreQtyForComplexBarcode.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"OverrideScanEnforcementForPick",
			FieldPropertyName = "_OverrideScanEnforcementForPick",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? OverrideScanEnforcementForPick
        { get { return _OverrideScanEnforcementForPick.IsNull ? (Boolean?)null : _OverrideScanEnforcementForPick.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"OverrideScanEnforcementForPack",
			FieldPropertyName = "_OverrideScanEnforcementForPack",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? OverrideScanEnforcementForPack
        { get { return _OverrideScanEnforcementForPack.IsNull ? (Boolean?)null : _OverrideScanEnforcementForPack.GetBoolean(); } }

        /// <summary>
        /// Nullable decimal with precision 11; a NULL column gives null, otherwise GetDecimal
        /// supplies the value.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"InnerCartonQuantity",
			FieldPropertyName = "_InnerCartonQuantity",
			DbType = System.Data.DbType.Decimal, Precision = 11)]
        public Decimal? InnerCartonQuantity
        { get { return _InnerCartonQuantity.IsNull ? (Decimal?)null : _InnerCartonQuantity.GetDecimal(); } }

        /// <summary>
        /// Same nullable decimal pattern and precision as InnerCartonQuantity, read from its own
        /// column.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"OuterCartonQuantity",
			FieldPropertyName = "_OuterCartonQuantity",
			DbType = System.Data.DbType.Decimal, Precision = 11)]
        public Decimal? OuterCartonQuantity
        { get { return _OuterCartonQuantity.IsNull ? (Decimal?)null : _OuterCartonQuantity.GetDecimal(); } }

        /// <summary>
        /// Declared with precision 16, wider than the carton quantities' 11; a NULL column again
        /// comes back as null.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"UsualPalletStockUnitQty",
			FieldPropertyName = "_UsualPalletStockUnitQty",
			DbType = System.Data.DbType.Decimal, Precision = 16)]
        public Decimal? UsualPalletStockUnitQty
        { get { return _UsualPalletStockUnitQty.IsNull ? (Decimal?)null : _UsualPalletStockUnitQty.GetDecimal(); } }

        /// <summary>
        /// Same precision-16 nullable decimal pattern as UsualPalletStockUnitQty.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"UsualPalletBoxUnitQty",
			FieldPropertyName = "_UsualPalletBoxUnitQty",
			DbType = System.Data.DbType.Decimal, Precision = 16)]
        public Decimal? UsualPalletBoxUnitQty
        { get { return _UsualPalletBoxUnitQty.IsNull ? (Decimal?)null : _UsualPalletBoxUnitQty.GetDecimal(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsEnableCatchWeight",
			FieldPropertyName = "_IsEnableCatchWeight",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsEnableCatchWeight
        { get { return _IsEnableCatchWeight.IsNull ? (Boolean?)null : _IsEnableCatchWeight.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"DontGroupSOLinesWhenPicking",
			FieldPropertyName = "_DontGroupSOLinesWhenPicking",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? DontGroupSOLinesWhenPicking
        { get { return _DontGroupSOLinesWhenPicking.IsNull ? (Boolean?)null : _DontGroupSOLinesWhenPicking.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"AutoSetPickQuantityToReqQty",
			FieldPropertyName = "_AutoSetPickQuantityToReqQty",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? AutoSetPickQuantityToReqQty
        { get { return _AutoSetPickQuantityToReqQty.IsNull ? (Boolean?)null : _AutoSetPickQuantityToReqQty.GetBoolean(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"HoldPick",
			FieldPropertyName = "_HoldPick",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? HoldPick
        { get { return _HoldPick.IsNull ? (Boolean?)null : _HoldPick.GetBoolean(); } }

        /// <summary>
        /// Nullable Int32: NULL gives null, otherwise GetInt32 is called. The two picking-priority
        /// columns are read independently, and neither falls back to the other.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"PickingPriorityOverride1",
			FieldPropertyName = "_PickingPriorityOverride1",
			DbType = System.Data.DbType.Int32)]
        public Int32? PickingPriorityOverride1
        { get { return _PickingPriorityOverride1.IsNull ? (Int32?)null : _PickingPriorityOverride1.GetInt32(); } }

        /// <summary>
        /// Read independently of PickingPriorityOverride1; a NULL here returns null even when the
        /// other column has a value.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"PickingPriorityOverride2",
			FieldPropertyName = "_PickingPriorityOverride2",
			DbType = System.Data.DbType.Int32)]
        public Int32? PickingPriorityOverride2
        { get { return _PickingPriorityOverride2.IsNull ? (Int32?)null : _PickingPriorityOverride2.GetInt32(); } }

        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsBatchWeightsEnabled",
			FieldPropertyName = "_IsBatchWeightsEnabled",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsBatchWeightsEnabled
        { get { return _IsBatchWeightsEnabled.IsNull ? (Boolean?)null : _IsBatchWeightsEnabled.GetBoolean(); } }

        /// <summary>
        /// Plain String with no IsNull check, like OverrideUOMName, and the same 64 precision.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"LastUpdatedByUserId",
			FieldPropertyName = "_LastUpdatedByUserId",
			DbType = System.Data.DbType.String, Precision = 64)]
        public String LastUpdatedByUserId
        { get { return _LastUpdatedByUserId.GetString(); } }

        /// <summary>
        /// Nullable DateTime: a NULL column yields null, and only non-null values go through
        /// GetDateTime.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"LastUpdatedDateTime",
			FieldPropertyName = "_LastUpdatedDateTime",
			DbType = System.Data.DbType.DateTime)]
        public DateTime? LastUpdatedDateTime
        { get { return _LastUpdatedDateTime.IsNull ? (DateTime?)null : _LastUpdatedDateTime.GetDateTime(); } }

        /// <summary>
        /// Declared with Precision 4000, far wider than the other string columns; the value is
        /// returned as GetString gives it.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"ConfigurableDescription",
			FieldPropertyName = "_ConfigurableDescription",
			DbType = System.Data.DbType.String, Precision = 4000)]
        public String ConfigurableDescription
        { get { return _ConfigurableDescription.GetString(); } }

        /// <summary>
        /// Same nullable Boolean guard as LabelRequiredOnPOReceive, so an unset column reads as
        /// null rather than false.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsLabelRequiredPerBatch",
			FieldPropertyName = "_IsLabelRequiredPerBatch",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsLabelRequiredPerBatch
        { get { return _IsLabelRequiredPerBatch.IsNull ? (Boolean?)null : _IsLabelRequiredPerBatch.GetBoolean(); } }

        /// <summary>
        /// Nullable Int32 read the same way as the picking-priority columns: null for NULL,
        /// otherwise GetInt32.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"LabelQuantityOnGoodsReceived",
			FieldPropertyName = "_LabelQuantityOnGoodsReceived",
			DbType = System.Data.DbType.Int32)]
        public Int32? LabelQuantityOnGoodsReceived
        { get { return _LabelQuantityOnGoodsReceived.IsNull ? (Int32?)null : _LabelQuantityOnGoodsReceived.GetInt32(); } }

        /// <summary>
        /// First of seven IsOverrideUOM flags that continue down to IsOverrideUOMWOP; each reads
        /// its own column with the same null guard, and none depends on another.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMSOP",
			FieldPropertyName = "_IsOverrideUOMSOP",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMSOP
        { get { return _IsOverrideUOMSOP.IsNull ? (Boolean?)null : _IsOverrideUOMSOP.GetBoolean(); } }

        /// <summary>
        /// Same nullable flag pattern as IsOverrideUOMSOP, read from its own column.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMPOP",
			FieldPropertyName = "_IsOverrideUOMPOP",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMPOP
        { get { return _IsOverrideUOMPOP.IsNull ? (Boolean?)null : _IsOverrideUOMPOP.GetBoolean(); } }

        /// <summary>
        /// Nullable flag; null when the column is NULL, otherwise GetBoolean.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMAddStk",
			FieldPropertyName = "_IsOverrideUOMAddStk",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMAddStk
        { get { return _IsOverrideUOMAddStk.IsNull ? (Boolean?)null : _IsOverrideUOMAddStk.GetBoolean(); } }

        /// <summary>
        /// Nullable flag read the same way as the other IsOverrideUOM columns.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMIssStk",
			FieldPropertyName = "_IsOverrideUOMIssStk",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMIssStk
        { get { return _IsOverrideUOMIssStk.IsNull ? (Boolean?)null : _IsOverrideUOMIssStk.GetBoolean(); } }

        /// <summary>
        /// Nullable flag read the same way as the other IsOverrideUOM columns.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMTfrStk",
			FieldPropertyName = "_IsOverrideUOMTfrStk",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMTfrStk
        { get { return _IsOverrideUOMTfrStk.IsNull ? (Boolean?)null : _IsOverrideUOMTfrStk.GetBoolean(); } }

        /// <summary>
        /// Nullable flag read the same way as the other IsOverrideUOM columns.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMStkTake",
			FieldPropertyName = "_IsOverrideUOMStkTake",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMStkTake
        { get { return _IsOverrideUOMStkTake.IsNull ? (Boolean?)null : _IsOverrideUOMStkTake.GetBoolean(); } }

        /// <summary>
        /// Last mapped column; adding a new one means adding a constant, a protected Field and a
        /// property whose FieldPropertyName matches that field's identifier exactly.
        /// </summary>
        [MetaDataField(TableName = @"ObbezoWABStockItem", ColumnName = @"IsOverrideUOMWOP",
			FieldPropertyName = "_IsOverrideUOMWOP",
			DbType = System.Data.DbType.Boolean)]
        public Boolean? IsOverrideUOMWOP
        { get { return _IsOverrideUOMWOP.IsNull ? (Boolean?)null : _IsOverrideUOMWOP.GetBoolean(); } }


        #endregion
    }
}
