/*
 * Reads rows of SLPostedCustomerTran together with their matching TLTDSOPLinkedTransaction rows.
 * Each record carries the transaction ID and trader transaction type from the first table, and the
 * link ID and linked transaction type key from the second. The collection's constructor adds the
 * join between the two tables before any query runs, and its Owner builds the record prototype on
 * demand. Loaded rows are then read as SLLinkedTransactionTypeView through the indexer or First.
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
	/// A strongly typed collection of SLLinkedTransactionTypeViews.
	/// </summary>
	public class SLLinkedTransactionTypeViews : Sage.Common.DataAccess.ViewCollection
	{
	
		/// <summary>
		/// Initializes a new instance of the SLLinkedTransactionTypeViews class.
		/// </summary>
		public SLLinkedTransactionTypeViews() 
		{			
			// Links the two tables on SLPostedCustomerTranID. Two fields of the record are mapped
			// to TLTDSOPLinkedTransaction, so without this join the query has no source for them.
			// Because the join is added in the constructor, every new collection carries it, and
			// filters added later apply to the joined rows.
			base.Query.Joins.Add(new Sage.ObjectStore.Join("TLTDSOPLinkedTransaction", "SLPostedCustomerTran", "SLPostedCustomerTranID", "SLPostedCustomerTranID"));
		}

		/// <summary>
		/// Gets the SLLinkedTransactionTypeView at the specified index.
		/// </summary>
		public virtual SLLinkedTransactionTypeView this[int index]
		{
			// Casts the stored entry, so an entry of any other type would throw
			// InvalidCastException.
			get { return (SLLinkedTransactionTypeView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first SLLinkedTransactionTypeView in the list or null.
		/// </summary>
		public virtual SLLinkedTransactionTypeView First
		{
			// Gives null when nothing was loaded, as the base First does.
			get { return (SLLinkedTransactionTypeView)base.First; }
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
					// Created once and cached on the query; its attribute names
					// SLPostedCustomerTran as the owning table.
					Query.Owner = new global::Draroro.Sage200.Views.SLLinkedTransactionTypeView();
				}

				return Query.Owner;
			}
		}
	}

	/// <summary>
	/// Represents a record in the SLPostedCustomerTran table.
	/// </summary>
	[Sage.ObjectStore.Builder.PersistentObject(TableName = "SLPostedCustomerTran")]
	public class SLLinkedTransactionTypeView : Sage.ObjectStore.PersistentObject
	{
		/// <summary>
		/// Each FIELD_ constant holds the column name for use in filters; the paired protected
		/// Field is the one named by FieldPropertyName in the property attribute below.
		/// </summary>
		public const string FIELD_SLPOSTEDCUSTOMERTRANID = "SLPostedCustomerTranID";
		protected Sage.ObjectStore.Field _SLPostedCustomerTranID;

		public const string FIELD_SYSTRADERTRANTYPEID = "SYSTraderTranTypeID";
		protected Sage.ObjectStore.Field _SYSTraderTranTypeID;

		public const string FIELD_TLTDSOPLINKEDTRANSACTIONID = "TLTDSOPLinkedTransactionID";
		protected Sage.ObjectStore.Field _TLTDSOPLinkedTransactionID;

		public const string FIELD_LINKEDTRANSACTIONTYPEDBKEY = "LinkedTransactionTypeDbKey";
		protected Sage.ObjectStore.Field _LinkedTransactionTypeDbKey;

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "SLPostedCustomerTran",
			ColumnName = "SLPostedCustomerTranID",
			FieldPropertyName = "_SLPostedCustomerTranID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey SLPostedCustomerTranID
		{
			get { return _SLPostedCustomerTranID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "SLPostedCustomerTran",
			ColumnName = "SYSTraderTranTypeID",
			FieldPropertyName = "_SYSTraderTranTypeID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey SYSTraderTranTypeID
		{
			get { return _SYSTraderTranTypeID.GetDbKey(); }
		}

		/// <summary>
		/// This field and the next are read from the joined TLTDSOPLinkedTransaction table, not
		/// SLPostedCustomerTran, as the TableName in their attributes shows.
		/// </summary>
		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "TLTDSOPLinkedTransaction",
			ColumnName = "TLTDSOPLinkedTransactionID",
			FieldPropertyName = "_TLTDSOPLinkedTransactionID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey TLTDSOPLinkedTransactionID
		{
			get { return _TLTDSOPLinkedTransactionID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "TLTDSOPLinkedTransaction",
			ColumnName = "LinkedTransactionTypeDbKey",
			FieldPropertyName = "_LinkedTransactionTypeDbKey",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey LinkedTransactionTypeDbKey
		{
			// The Int64 key column is returned as a DbKey and has no setter.
			get { return _LinkedTransactionTypeDbKey.GetDbKey(); }
		}
	}
}
