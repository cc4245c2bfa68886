/*
 * Maps the SiWorksOrderLineChangeReason table to a read-only record with an ID key and a reason
 * text. A collection type wraps the query results and casts each loaded row to that record type.
 * The collection builds its owner record on first use, and that record tells the query which table
 * and columns to read.
 */
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Reporting.Engine.Integration.Chart;
using Sage.Reporting.Engine.Integration.PersistentObjects;

namespace Draroro.Sage200.Views
{
	/// <summary>
	/// A strongly typed collection of ObbezoWorkOrderLineChangeReasonViews.
	/// </summary>
	public class ObbezoWorkOrderLineChangeReasonViews : Sage.Common.DataAccess.ViewCollection
	{
		/// <summary>
		/// Initializes a new instance of the ObbezoWorkOrderLineChangeReasonViews class.
		/// </summary>
		public ObbezoWorkOrderLineChangeReasonViews() 
		{ }

		/// <summary>
		/// Gets the ObbezoWorkOrderLineChangeReasonView at the specified index.
		/// </summary>
		public virtual ObbezoWorkOrderLineChangeReasonView this[int index]
		{
			// Casts the stored entry, so an entry of any other type would throw
			// InvalidCastException.
			get { return (ObbezoWorkOrderLineChangeReasonView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first ObbezoWorkOrderLineChangeReasonView in the list or null.
		/// </summary>
		public virtual ObbezoWorkOrderLineChangeReasonView First
		{
			get { return (ObbezoWorkOrderLineChangeReasonView)base.First; }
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
					// The owner is created once and kept on the query, so every later read returns
					// the same instance; its PersistentObject attribute supplies the
					// SiWorksOrderLineChangeReason table name.
					Query.Owner = new global::Draroro.Sage200.Views.ObbezoWorkOrderLineChangeReasonView();
				}

				return Query.Owner;
			}
		}

		/// <summary>
		/// Returns the base join list unchanged and offers no setter; this class adds no joins of
		/// its own.
		/// </summary>
		public override Sage.ObjectStore.Joins Joins
		{
			get { return base.Joins; }
		}
	}

	[Sage.ObjectStore.Builder.PersistentObject(TableName = "SiWorksOrderLineChangeReason")]
	public class ObbezoWorkOrderLineChangeReasonView : Sage.ObjectStore.PersistentObject
	{
		public const string FIELD_SIWORKSORDERLINECHANGEREASONID = "SiWorksOrderLineChangeReasonID";
		protected Sage.ObjectStore.Field _SiWorksOrderLineChangeReasonID;

		public const string FIELD_REASON = "Reason";
		protected Sage.ObjectStore.Field _Reason;

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "SiWorksOrderLineChangeReason",
			ColumnName = "SiWorksOrderLineChangeReasonID",
			FieldPropertyName = "_SiWorksOrderLineChangeReasonID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey SiWorksOrderLineChangeReasonID
		{
			// Read-only; the Int64 ID column is returned as a DbKey.
			get { return _SiWorksOrderLineChangeReasonID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "SiWorksOrderLineChangeReason",
			ColumnName = "Reason",
			FieldPropertyName = "_Reason",
			DbType = DbType.String)]
		public String Reason
		{
			// The Reason column is returned as text and has no setter.
			get { return _Reason.GetString(); }
		}
	}
}
