/*
 * Exposes the ObbezoStockItemAnalysisSetup table as a typed collection and a read-only view with
 * four columns: a key, an index, an enabled flag and a label. The collection creates its owner
 * lazily. Its Joins getter adds nothing, so each query reads that single table alone. Every
 * property on the view reads its value from the Field member named in its MetaDataField attribute.
 */
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;

namespace Draroro.Sage200.Views
{
	public class ObbezoStockItemAnalysisCodeNamesViews : ViewCollection
	{
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new ObbezoStockItemAnalysisCodeNamesView();
				}
				return Query.Owner;
			}
		}

	 	/// <summary>
	 	/// Returns base.Joins untouched and adds no join, unlike the reserve stock collection.
	 	/// Results therefore come from the setup table only.
	 	/// </summary>
	 	public override Joins Joins 
		{ 
			get 
			{ 
				return base.Joins; 
			} 
		} 

		public virtual ObbezoStockItemAnalysisCodeNamesView this[int index]
		{
			get
			{
				return (ObbezoStockItemAnalysisCodeNamesView)base[index];
			}
		}

		public virtual ObbezoStockItemAnalysisCodeNamesView First
		{
			get{ return (ObbezoStockItemAnalysisCodeNamesView)base.First; }
		}
		
	}

	/// <summary>
	/// The class name speaks of code names, but the attribute binds the class to
	/// ObbezoStockItemAnalysisSetup. Queries should use the table name from the attribute, not the
	/// class name.
	/// </summary>
	[PersistentObject(TableName = "ObbezoStockItemAnalysisSetup")]
	public class ObbezoStockItemAnalysisCodeNamesView : PersistentObject
	{
		public const string FIELD_SICONSTOCKITEMANALYSISSETUPID = "ObbezoStockItemAnalysisSetupID";
		protected Field _ObbezoStockItemAnalysisSetupID;

		public const string FIELD_ANALYSISINDEX = "AnalysisIndex";
		protected Field _AnalysisIndex;

		public const string FIELD_ISENABLED = "IsEnabled";
		protected Field _IsEnabled;

		public const string FIELD_ANALYSISLABEL = "AnalysisLabel";
		protected Field _AnalysisLabel;

		[MetaDataField(TableName = "ObbezoStockItemAnalysisSetup", ColumnName = "ObbezoStockItemAnalysisSetupID", FieldPropertyName = "_ObbezoStockItemAnalysisSetupID", DbType = DbType.Int64)]
		public DbKey ObbezoStockItemAnalysisSetupID
		{
			get { return _ObbezoStockItemAnalysisSetupID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoStockItemAnalysisSetup", ColumnName = "AnalysisIndex", FieldPropertyName = "_AnalysisIndex", DbType = DbType.Int32)]
		public int AnalysisIndex
		{
			get { return _AnalysisIndex.GetInt32(); }
		}

		[MetaDataField(TableName = "ObbezoStockItemAnalysisSetup", ColumnName = "IsEnabled", FieldPropertyName = "_IsEnabled", DbType = DbType.Boolean)]
		public bool IsEnabled
		{
			get { return _IsEnabled.GetBoolean(); }
		}

		[MetaDataField(TableName = "ObbezoStockItemAnalysisSetup", ColumnName = "AnalysisLabel", FieldPropertyName = "_AnalysisLabel", DbType = DbType.String, Precision = 256)]
		public string AnalysisLabel
		{
			get { return _AnalysisLabel.GetString(); }
		}

	}
}
