/*
 * Reads bill-of-material records as read-only views, joined to their BOM row and to the component
 * item. The collection constructor sets fixed filters, and the Joins getter adds the two joins
 * once. Each view exposes the record's reference and ID, plus the ItemID taken from the joined BOM
 * table.
 */
using System;
using System.Data;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views
{
	public class BOMRecordViews : ViewCollection
	{
		private bool _EnteredGetJoins;

		public BOMRecordViews()
		{
			// Every query from this collection keeps only rows with DeletedFlag 0 and BomStateID
			// 1, and filters a caller adds later sit alongside these two.
			this.Query.Filters.Add(new Filter("BomRecord.DeletedFlag", 0));
			this.Query.Filters.Add(new Filter("BomRecord.BomStateID", 1));
		}

		public virtual BOMRecordView this[int index]
		{
			get
			{
				return (BOMRecordView)base[index];
			}
		}

		public virtual BOMRecordView First
		{
			get
			{
				return (BOMRecordView)base.First;
			}
		}

		public override PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					this.Query.Owner = new BOMRecordView();
				}
				return this.Query.Owner;
			}
		}

		public override Joins Joins
		{
			get
			{
				// The flag makes the joins be added only on the first read of this property, so
				// repeated reads do not append them again.
				if (!_EnteredGetJoins)
				{
                    // Joins
                    base.Joins.Add(new Join("BomRecord", "BOM", "BomRecordID", "BomRecordID"));
                    base.Joins.Add(new Join("BomRecord", "BomItem", "ItemID", "ItemID")
                    {
                        RightTableAlias = "Component"
                    });

                    _EnteredGetJoins = true;
                }
				return base.Joins;
			}
		}
	}

	[PersistentObjectAttribute(TableName = "BomRecord")]
	public class BOMRecordView : PersistentObject
	{
		public const string FIELD_BOMCODE = "BomCode";
		protected Field _BOMCode;
		public const string FIELD_BOMITEMID = "BomItemID";
		protected Field _BomItemID;
		public const string FIELD_BOMRECORDID = "BomRecordID";
		protected Field _BomRecordID;

        /// <summary>
        /// BOMCode is filled from the Reference column, while the FIELD_BOMCODE constant holds the
        /// text BomCode.
        /// </summary>
        [MetaDataFieldAttribute(TableName = "BomRecord", ColumnName = "Reference", FieldPropertyName = "_BOMCode", DbType = DbType.String)]
		public string BOMCode { get { return _BOMCode.GetString(); } }

		/// <summary>
		/// This value comes from the BOM table, not BomRecord, so it is only filled when the
		/// collection's BOM join is part of the query.
		/// </summary>
		[MetaDataFieldAttribute(TableName = "BOM", ColumnName = "ItemID", FieldPropertyName = "_BomItemID", DbType = DbType.Int64)]
		public DbKey BomItemID { get { return _BomItemID.GetDbKey(); } }

		[MetaDataFieldAttribute(TableName = "BomRecord", ColumnName = "BomRecordID", FieldPropertyName = "_BomRecordID", DbType = DbType.Int64)]
		public DbKey BomRecordID { get { return _BomRecordID.GetDbKey(); } }
    }
}
