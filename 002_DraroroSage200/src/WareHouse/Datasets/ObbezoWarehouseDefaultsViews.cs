/*
 * Maps rows of the ObbezoWABWarehouseDefaults table to read-only objects and wraps them in a typed
 * collection. The collection adds no joins, so its query covers that one table. Its Owner property
 * supplies a blank ObbezoWarehouseDefaultsView as the query's owner, and the indexer and First
 * cast stored items back to that type. Each property on the view reads its value from a protected
 * Field, and the MetaDataField attribute ties that field to a column.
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
	/// A strongly typed collection of ObbezoWarehouseDefaultsView.
	/// </summary>
	public class ObbezoWarehouseDefaultsViews : Sage.Common.DataAccess.ViewCollection
	{
		/// <summary>
		/// Initializes a new instance of the ObbezoWarehouseDefaultsViews class.
		/// </summary>
		public ObbezoWarehouseDefaultsViews() 
		{ }

		/// <summary>
		/// Gets the ObbezoWarehouseDefaultsView at the specified index.
		/// </summary>
		public virtual ObbezoWarehouseDefaultsView this[int index]
		{
			// The cast throws if the inner list holds an object of another type, and the index
			// goes straight to the inner list with no bounds check here.
			get { return (ObbezoWarehouseDefaultsView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first ObbezoWarehouseDefaultsView in the list or null.
		/// </summary>
		public virtual ObbezoWarehouseDefaultsView First
		{
			// A null from base.First passes through the cast as null, so callers must check the
			// result before using it.
			get { return (ObbezoWarehouseDefaultsView)base.First; }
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
					// The instance is created only when none is set, so repeated reads of Owner
					// return the same object held by Query.
					Query.Owner = new global::Draroro.Sage200.Views.ObbezoWarehouseDefaultsView();
				}

				return Query.Owner;
			}
		}

		/// <summary>
		/// This is getter only, and the constructor adds no joins, so it returns whatever join list
		/// the base collection holds.
		/// </summary>
		public override Sage.ObjectStore.Joins Joins
		{
			get { return base.Joins; }
		}
	}

	[Sage.ObjectStore.Builder.PersistentObject(TableName = "ObbezoWABWarehouseDefaults")]
	public class ObbezoWarehouseDefaultsView : Sage.ObjectStore.PersistentObject
	{
		public const string FIELD_SICONWAREHOUSEDEFAULTSID = "ObbezoWABWarehouseDefaultsID";
		/// <summary>
		/// Each constant holds a column name and sits beside the protected Field that the
		/// attribute's FieldPropertyName names.
		/// </summary>
		protected Sage.ObjectStore.Field _ObbezoWABWarehouseDefaultsID;

		public const string FIELD_WAREHOUSEID = "WarehouseID";
		protected Sage.ObjectStore.Field _WarehouseID;

		public const string FIELD_LABELPRINTER = "LabelPrinter";
		protected Sage.ObjectStore.Field _LabelPrinter;

		public const string FIELD_DESPATCHNOTEPRINTER = "DespatchNotePrinter";
		protected Sage.ObjectStore.Field _DespatchNotePrinter;

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABWarehouseDefaults",
			ColumnName = "ObbezoWABWarehouseDefaultsID",
			FieldPropertyName = "_ObbezoWABWarehouseDefaultsID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoWABWarehouseDefaultsID
		{
			get { return _ObbezoWABWarehouseDefaultsID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABWarehouseDefaults",
			ColumnName = "WarehouseID",
			FieldPropertyName = "_WarehouseID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey WarehouseID
		{
			get { return _WarehouseID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABWarehouseDefaults",
			ColumnName = "LabelPrinter",
			FieldPropertyName = "_LabelPrinter",
			DbType = DbType.String)]
		public String LabelPrinter
		{
			get { return _LabelPrinter.GetString(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABWarehouseDefaults",
			ColumnName = "DespatchNotePrinter",
			FieldPropertyName = "_DespatchNotePrinter",
			DbType = DbType.String)]
		public String DespatchNotePrinter
		{
			get { return _DespatchNotePrinter.GetString(); }
		}
	}
}
