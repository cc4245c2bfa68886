/*
 * Reads bin-level stock for items by joining the BinItem table to StockItem on ItemID, so each row
 * pairs an item's code and name with one bin's name and quantities. StockItemBinViews sets up that
 * join in its constructor and returns StockItemBinView rows through a typed indexer, First and a
 * lazily created Owner. StockItemBinView maps columns from both tables through MetaDataField
 * attributes and exposes each as a read-only property. It also derives in-stock, allocated and
 * free totals from the BinItem quantities.
 */
using System;
using System.Data;
using System.Linq;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Reporting.Engine.Integration.Chart;
using Sage.Reporting.Engine.Integration.PersistentObjects;

namespace Draroro.Sage200.Views
{
	/// <summary>
	/// A strongly typed collection of StockItemBinViews.
	/// </summary>
	public class StockItemBinViews : Sage.Common.DataAccess.ViewCollection
	{
	
		/// <summary>
		/// Initializes a new instance of the StockItemBinViews class.
		/// </summary>
		public StockItemBinViews() 
		{			
			// Without this join, the BinItem columns mapped on StockItemBinView have no source
			// table in the query. An item held in several bins comes back once per bin.
			base.Joins.Add(new Sage.ObjectStore.Join("BinItem", "StockItem", "ItemID", "ItemID"));
		}

		/// <summary>
		/// Gets the StockItemBinView at the specified index.
		/// </summary>
		public virtual StockItemBinView this[int index]
		{
			// The cast throws if an element is not a StockItemBinView, and the index is passed
			// through unchecked.
			get { return (StockItemBinView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first StockItemBinView in the list or null.
		/// </summary>
		public virtual StockItemBinView First
		{
			// A null from base.First stays null after the cast, so callers must test for it.
			get { return (StockItemBinView)base.First; }
		}

		/// <summary>
		/// Gets the table owner.
		/// </summary>
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null) 
				{
					// The view is created only on the first read while Query.Owner is unset, and
					// later reads reuse that same object.
					Query.Owner = new global::Draroro.Sage200.Views.StockItemBinView();
				}

				return Query.Owner;
			}
		}
	}

	/// <summary>
	/// Represents a record in the StockItem table.
	/// </summary>
	[Sage.ObjectStore.Builder.PersistentObject(TableName = "StockItem")]
	public class StockItemBinView : Sage.ObjectStore.PersistentObject
	{
		/// <summary>
		/// The FIELD_ constants give the column names as strings, each paired with the protected
		/// Field that its attribute points at.
		/// </summary>
		public const string FIELD_ITEMID = "ItemID";
		protected Sage.ObjectStore.Field _ItemID;

		public const string FIELD_CODE = "Code";
		protected Sage.ObjectStore.Field _Code;

		public const string FIELD_NAME = "Name";
		protected Sage.ObjectStore.Field _Name;

		public const string FIELD_BINNAME = "BinName";
		protected Sage.ObjectStore.Field _BinName;

		public const string FIELD_BINITEMID = "BinItemID";
		protected Sage.ObjectStore.Field _BinItemID;

		public const string FIELD_UNCONFIRMEDQTYINSTOCK = "UnconfirmedQtyInStock";
		protected Sage.ObjectStore.Field _UnconfirmedQtyInStock;

		public const string FIELD_CONFIRMEDQTYINSTOCK = "ConfirmedQtyInStock";
		protected Sage.ObjectStore.Field _ConfirmedQtyInStock;

		public const string FIELD_QUANTITYALLOCATEDSOP = "QuantityAllocatedSOP";
		protected Sage.ObjectStore.Field _QuantityAllocatedSOP;

		public const string FIELD_QUANTITYALLOCATEDSTOCK = "QuantityAllocatedStock";
		protected Sage.ObjectStore.Field _QuantityAllocatedStock;

		public const string FIELD_QUANTITYALLOCATEDBOM = "QuantityAllocatedBOM";
		protected Sage.ObjectStore.Field _QuantityAllocatedBOM;
		
		public const string FIELD_QUANTITYRESERVED = "QuantityReserved";
		protected Sage.ObjectStore.Field _QuantityReserved;

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "StockItem",
			ColumnName = "ItemID",
			FieldPropertyName = "_ItemID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey ItemID
		{
			get { return _ItemID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "StockItem",
			ColumnName = "Code",
			FieldPropertyName = "_Code",
			DbType = DbType.String,
			Precision = 66)]
		public String Code
		{
			get { return _Code.GetString(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "StockItem",
			ColumnName = "Name",
			FieldPropertyName = "_Name",
			DbType = DbType.String,
			Precision = 66)]
		public String Name
		{
			get { return _Name.GetString(); }
		}

		/// <summary>
		/// From here on, the mapped columns come from the joined BinItem table, not StockItem, so
		/// they depend on the join set up in StockItemBinViews.
		/// </summary>
		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "BinName",
			FieldPropertyName = "_BinName",
			DbType = DbType.String,
			Precision = 66)]
		public String BinName
		{
			get { return _BinName.GetString(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "BinItemID",
			FieldPropertyName = "_BinItemID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey BinItemID
		{
			get { return _BinItemID.GetDbKey(); }
		}

		/// <summary>
		/// The quantity columns are declared with precision 18 and scale 5, so they hold up to five
		/// decimal places and are read back as C# decimal.
		/// </summary>
		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "UnconfirmedQtyInStock",
			FieldPropertyName = "_UnconfirmedQtyInStock",
			DbType = DbType.Decimal,
			Precision = 18,
			Scale = 5)]
		public decimal UnconfirmedQtyInStock
		{
			get { return _UnconfirmedQtyInStock.GetDecimal(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "ConfirmedQtyInStock",
			FieldPropertyName = "_ConfirmedQtyInStock",
			DbType = DbType.Decimal,
			Precision = 18,
			Scale = 5)]
		public decimal ConfirmedQtyInStock
		{
			get { return _ConfirmedQtyInStock.GetDecimal(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "QuantityAllocatedSOP",
			FieldPropertyName = "_QuantityAllocatedSOP",
			DbType = DbType.Decimal,
			Precision = 18,
			Scale = 5)]
		public decimal QuantityAllocatedSOP
		{
			get { return _QuantityAllocatedSOP.GetDecimal(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "QuantityAllocatedStock",
			FieldPropertyName = "_QuantityAllocatedStock",
			DbType = DbType.Decimal,
			Precision = 18,
			Scale = 5)]
		public decimal QuantityAllocatedStock
		{
			get { return _QuantityAllocatedStock.GetDecimal(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
		 	TableName = "BinItem",
		 	ColumnName = "QuantityAllocatedBOM",
		 	FieldPropertyName = "_QuantityAllocatedBOM",
	 		DbType = DbType.Decimal,
 			Precision = 18,
			Scale = 5)]
		public decimal QuantityAllocatedBOM
		{
			get { return _QuantityAllocatedBOM.GetDecimal(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "BinItem",
			ColumnName = "QuantityReserved",
			FieldPropertyName = "_QuantityReserved",
			DbType = DbType.Decimal,
			Precision = 18,
			Scale = 5)]
		public decimal QuantityReserved
		{
			get { return _QuantityReserved.GetDecimal(); }
		}

		/// <summary>
		/// This total is computed in code, not mapped to a column: confirmed plus unconfirmed, so
		/// 10 confirmed and 2 unconfirmed give 12.
		/// </summary>
		public decimal QuantityInStock
        {
			get { return ConfirmedQtyInStock + UnconfirmedQtyInStock; }
        }

		public decimal Allocated
		{
			// Sums the three allocation columns and leaves QuantityReserved out, so SOP 3, Stock 1
			// and BOM 2 give 6.
			get { return QuantityAllocatedSOP + QuantityAllocatedStock + QuantityAllocatedBOM; }
		}

		public decimal FreeStock
        {
			// Continuing the example, 12 in stock less 6 allocated leaves 6. The result goes
			// negative when allocations exceed the stock held, since nothing clamps it at zero.
			get { return QuantityInStock - Allocated; }
        }
	}
}
