/*
 * Chooses which label or despatch note printer to use for a user in a warehouse, and maps the
 * ObbezoWABUser table that holds per-user printer defaults. Each public lookup tries three sources
 * in turn and stops at the first non-empty name: the user's own row, then the defaults row for the
 * given warehouse key, then a system-wide entry in the bespoke type table. Each source is queried
 * with a fresh view collection that is filtered and then fetched with Find. The chosen name is
 * logged before it is returned.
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
	/// A strongly typed collection of ObbezoWABUserView.
	/// </summary>
	public class ObbezoWABUserViews : Sage.Common.DataAccess.ViewCollection
	{
		/// <summary>
		/// Example: the user's row has an empty DefaultLabelPrinter and the warehouse defaults row
		/// has LabelPrinter "LBL1", so the result is "LBL1" and the bespoke type table is never
		/// queried. The result is null or empty when no source supplies a name.
		/// </summary>
		public static string FetchLabelPrinter(
			string Username, 
			Sage.Common.Data.DbKey WarehouseDbKey)
		{
			string LabelPrinter = null;

			ObbezoWABUserViews views = new ObbezoWABUserViews();

			// Filters on Username only, so if several rows match, First takes whichever row the
			// query returns first.
			views.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoWABUserView.FIELD_USERNAME, Username));
			views.Find();

			ObbezoWABUserView view = views.First;

			if (view != null)
			{
				LabelPrinter = view.DefaultLabelPrinter;
			}

			// An empty name counts the same as a missing row, so a user row with a blank printer
			// still falls through to the warehouse defaults.
			if (string.IsNullOrEmpty(LabelPrinter))
			{
				ObbezoWarehouseDefaultsViews warehouseDefaultsViews = new ObbezoWarehouseDefaultsViews();
				// The warehouse key is used only at this step, to pick the defaults row for that
				// warehouse.
				warehouseDefaultsViews.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoWarehouseDefaultsView.FIELD_WAREHOUSEID, WarehouseDbKey));
				warehouseDefaultsViews.Find();

				ObbezoWarehouseDefaultsView warehouseDefaultsView = warehouseDefaultsViews.First;

				if (warehouseDefaultsView != null)
				{
					LabelPrinter = warehouseDefaultsView.LabelPrinter;
				}
			}

			if (string.IsNullOrEmpty(LabelPrinter))
			{
				// Last resort; the string must match the Description of the printer entry in the
				// bespoke type table.
				LabelPrinter = FetchSystemDefaultPrinter(Username, WarehouseDbKey, "LabelPrinter");
			}

			// A null printer name concatenates as empty text, so the message is still written.
			Log.Info("Label Printer " + LabelPrinter + " picked based on Username " + Username + ".");

			return LabelPrinter;
		}

		/// <summary>
		/// Uses the same three-step fallback as FetchLabelPrinter, but reads
		/// DefaultDespatchPrinter, then the warehouse DespatchNotePrinter, then the
		/// "DespatchNotePrinter" bespoke entry.
		/// </summary>
		public static string FetchDespatchNotePrinter(
			string Username, 
			Sage.Common.Data.DbKey WarehouseDbKey)
		{
			string DespatchNotePrinter = null;

			ObbezoWABUserViews views = new ObbezoWABUserViews();

			views.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoWABUserView.FIELD_USERNAME, Username));
			views.Find();

			ObbezoWABUserView view = views.First;

			if (view != null)
			{
				DespatchNotePrinter = view.DefaultDespatchPrinter;
			}

			if (string.IsNullOrEmpty(DespatchNotePrinter))
			{
				ObbezoWarehouseDefaultsViews warehouseDefaultsViews = new ObbezoWarehouseDefaultsViews();
				warehouseDefaultsViews.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoWarehouseDefaultsView.FIELD_WAREHOUSEID, WarehouseDbKey));
				warehouseDefaultsViews.Find();

				ObbezoWarehouseDefaultsView warehouseDefaultsView = warehouseDefaultsViews.First;

				if (warehouseDefaultsView != null)
				{
					DespatchNotePrinter = warehouseDefaultsView.DespatchNotePrinter;
				}
			}

			if (string.IsNullOrEmpty(DespatchNotePrinter))
			{
				// Reached only when neither the user row nor the warehouse defaults gave a
				// non-empty name.
				DespatchNotePrinter = FetchSystemDefaultPrinter(Username, WarehouseDbKey, "DespatchNotePrinter");
			}

			Log.Info("Despatch Note Printer " + DespatchNotePrinter + " picked based on Username " + Username + ".");

			return DespatchNotePrinter;
		}

		/// <summary>
		/// Finds the bespoke type row whose type key is "PRINTERS" and whose description equals
		/// PrinterType, and returns its SpareText1. Username and WarehouseDbKey do not affect the
		/// query. The result is null when no row matches.
		/// </summary>
		private static string FetchSystemDefaultPrinter(
			string Username, 
			Sage.Common.Data.DbKey WarehouseDbKey,
			string PrinterType)
		{
			string DefaultPrinter = null;

			if(string.IsNullOrEmpty(DefaultPrinter))
			{
				ObbezoBespokeTypeViews views = new ObbezoBespokeTypeViews();
				views.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoBespokeTypeView.FIELD_TYPEKEY, "PRINTERS"));
				views.Query.Filters.Add(new Sage.ObjectStore.Filter(ObbezoBespokeTypeView.FIELD_DESCRIPTION, PrinterType));
				views.Find();

				ObbezoBespokeTypeView view = views.First;

				if (view != null)
				{
					// The printer name is held in the spare text column of the matching row; an
					// empty value here comes back empty, not null.
					DefaultPrinter = view.SpareText1;
				}
			}

			return DefaultPrinter;
		}

		/// <summary>
		/// Initializes a new instance of the ObbezoWABUserViews class.
		/// </summary>
		public ObbezoWABUserViews() 
		{ }

		/// <summary>
		/// Gets the ObbezoWABUserView at the specified index.
		/// </summary>
		public virtual ObbezoWABUserView this[int index]
		{
			get { return (ObbezoWABUserView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first ObbezoWABUserView in the list or null.
		/// </summary>
		public virtual ObbezoWABUserView First
		{
			get { return (ObbezoWABUserView)base.First; }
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
					// Created once and cached on the query; its attribute names ObbezoWABUser as
					// the owning table.
					Query.Owner = new global::Draroro.Sage200.Views.ObbezoWABUserView();
				}

				return Query.Owner;
			}
		}

		public override Sage.ObjectStore.Joins Joins
		{
			get { return base.Joins; }
		}
	}

	[Sage.ObjectStore.Builder.PersistentObject(TableName = "ObbezoWABUser")]
	public class ObbezoWABUserView : Sage.ObjectStore.PersistentObject
	{
		public const string FIELD_SICONWABUSERID = "ObbezoWABUserID";
		protected Sage.ObjectStore.Field _ObbezoWABUserID;

		/// <summary>
		/// Both printer lookups above filter on this column.
		/// </summary>
		public const string FIELD_USERNAME = "Username";
		protected Sage.ObjectStore.Field _Username;

		public const string FIELD_DEFAULTLABELPRINTER = "DefaultLabelPrinter";
		protected Sage.ObjectStore.Field _DefaultLabelPrinter;

		public const string FIELD_DEFAULTDESPATCHPRINTER = "DefaultDespatchPrinter";
		protected Sage.ObjectStore.Field _DefaultDespatchPrinter;

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABUser",
			ColumnName = "ObbezoWABUserID",
			FieldPropertyName = "_ObbezoWABUserID",
			DbType = DbType.Int64)]
		public Sage.Common.Data.DbKey ObbezoWABUserID
		{
			get { return _ObbezoWABUserID.GetDbKey(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABUser",
			ColumnName = "Username",
			FieldPropertyName = "_Username",
			DbType = DbType.String)]
		public String Username
		{
			get { return _Username.GetString(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABUser",
			ColumnName = "DefaultLabelPrinter",
			FieldPropertyName = "_DefaultLabelPrinter",
			DbType = DbType.String)]
		public String DefaultLabelPrinter
		{
			// A null or blank value here makes FetchLabelPrinter fall back to the warehouse
			// defaults.
			get { return _DefaultLabelPrinter.GetString(); }
		}

		[Sage.ObjectStore.Builder.MetaDataField(
			TableName = "ObbezoWABUser",
			ColumnName = "DefaultDespatchPrinter",
			FieldPropertyName = "_DefaultDespatchPrinter",
			DbType = DbType.String)]
		public String DefaultDespatchPrinter
		{
			// A null or blank value here makes FetchDespatchNotePrinter fall back to the warehouse
			// defaults.
			get { return _DefaultDespatchPrinter.GetString(); }
		}
	}
}
