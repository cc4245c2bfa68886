/*
 * Describes a read-only query over bill of materials component lines. The collection keeps only
 * lines that are neither alternatives nor deleted, and it joins each line to its BOM record, the
 * BOM, the BOM's own item (alias Component) and the item the line's StockLink points to (alias
 * BomComponent). BOMComponentLineView maps columns from those tables, named by table or alias, to
 * typed getters. Owner supplies the view object the query fills, and Joins registers the four
 * joins the first time it is read.
 */
using System;
using System.Data;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views
{
	public class BOMComponentLineViews : ViewCollection
	{
		/// <summary>
		/// Set once the joins are added, so that later reads of Joins do not add the same four
		/// joins to base.Joins again.
		/// </summary>
		private bool _EnteredGetJoins;

		public BOMComponentLineViews()
		{
			// Both filters compare with 0, which keeps lines whose IsAlternative and DeletedFlag
			// are 0.
			this.Query.Filters.Add(new Filter("BomComponentLine.IsAlternative", 0));
			this.Query.Filters.Add(new Filter("BomComponentLine.DeletedFlag", 0));
		}

		public virtual BOMComponentLineView this[int index]
		{
			get
			{
				return (BOMComponentLineView)base[index];
			}
		}

		public virtual BOMComponentLineView First
		{
			get
			{
				return (BOMComponentLineView)base.First;
			}
		}

		public override PersistentObject Owner
		{
			get
			{
				// Creates the owner on first access and reuses it on every later read.
				if (this.Query.Owner == null)
				{
					this.Query.Owner = new BOMComponentLineView();
				}
				return this.Query.Owner;
			}
		}

		public override Joins Joins
		{
			get
			{
				if (!_EnteredGetJoins)
				{
					base.Joins.Add(new Join("BomComponentLine", "BomRecord", "BomRecordID", "BomRecordID"));
                    base.Joins.Add(new Join("BomRecord", "BOM", "BomRecordID", "BomRecordID"));
					// Aliases let BomItem be joined twice, once for the BOM's item and once for
					// the line's stock item, without the two clashing.
					base.Joins.Add(new Join("BOM", "BomItem", "ItemID", "ItemID") { RightTableAlias = "Component"});
					base.Joins.Add(new Join("BomComponentLine", "BomItem", "StockLink", "ItemID"){RightTableAlias = "BomComponent"});
					_EnteredGetJoins = true;
				}
				return base.Joins;
			}
		}
	}

	/// <summary>
	/// The base table is BomRecord, but most fields come from joined tables or aliases named in
	/// each MetaDataFieldAttribute.
	/// </summary>
	[PersistentObjectAttribute(TableName = "BomRecord")]
	public class BOMComponentLineView : PersistentObject
	{
		public const string FIELD_BOMCODE = "BomCode";
		protected Field _BOMCode;
		public const string FIELD_CODE = "Code";
		protected Field _Code;
		public const string FIELD_QUANTITY = "Quantity";
		protected Field _Quantity;
		public const string FIELD_COMPONENTITEMID = "ComponentItemID";
		protected Field _ComponentItemID;
		public const string FIELD_BOMITEMID = "BomItemID";
		protected Field _BomItemID;
		public const string FIELD_SEQUENCENUMBER = "SequenceNumber";
		protected Field _SequenceNumber;
		public const string FIELD_BOMCOMPONENTLINEID = "BomComponentLineID";
		protected Field _BomComponentLineID;

		/// <summary>
		/// BOMCode is read from BomRecord's Reference column.
		/// </summary>
		[MetaDataFieldAttribute(TableName = "BomRecord", ColumnName = "Reference", FieldPropertyName = "_BOMCode", DbType = DbType.String)]
		public string BOMCode { get { return _BOMCode.GetString(); } }

		[MetaDataFieldAttribute(TableName = "BomComponentLine", ColumnName = "StockCode", FieldPropertyName = "_Code", DbType = DbType.String)]
		public string Code { get { return _Code.GetString(); } }

		[MetaDataFieldAttribute(TableName = "BomComponentLine", ColumnName = "Quantity", FieldPropertyName = "_Quantity", DbType = DbType.Decimal)]
		public decimal Quantity { get { return _Quantity.GetDecimal(); } }

		/// <summary>
		/// BomComponent is the alias of the join on StockLink, so this is the line's stock item;
		/// the BOM's own item comes from BomItemID below.
		/// </summary>
		[MetaDataFieldAttribute(TableName = "BomComponent", ColumnName = "ItemID", FieldPropertyName = "_ComponentItemID", DbType = DbType.Int64)]
		public DbKey ComponentItemID { get { return _ComponentItemID.GetDbKey(); } }

		[MetaDataFieldAttribute(TableName = "BOM", ColumnName = "ItemID", FieldPropertyName = "_BomItemID", DbType = DbType.Int64)]
		public DbKey BomItemID { get { return _BomItemID.GetDbKey(); } }

		[MetaDataFieldAttribute(TableName = "BomComponentLine", ColumnName = "SequenceNumber", FieldPropertyName = "_SequenceNumber", DbType = DbType.Decimal)]
		public decimal SequenceNumber { get { return _SequenceNumber.GetDecimal(); } }

		[MetaDataFieldAttribute(TableName = "BomComponentLine", ColumnName = "BomComponentLineID", FieldPropertyName = "_BomComponentLineID", DbType = DbType.Int64)]
		public DbKey BomComponentLineID { get { return _BomComponentLineID.GetDbKey(); } }
	}
}
