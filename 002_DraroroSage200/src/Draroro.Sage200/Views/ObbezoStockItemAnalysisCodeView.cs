/*
 * Maps the ObbezoStockItemAnalysisCode table for the Sage ObjectStore, exposing only its
 * ObbezoStockItemAnalysisCodeID key column.
 */
using System.Data;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	[PersistentObject(TableName = "ObbezoStockItemAnalysisCode")]
	public class ObbezoStockItemAnalysisCodeView : PersistentObject
	{
		public const string FIELD_SICONSTOCKITEMANALYSISCODEID = "ObbezoStockItemAnalysisCodeID";
		protected Field _ObbezoStockItemAnalysisCodeID;

		/// <summary>
		/// FieldPropertyName binds this column to the protected field by its name, so renaming one
		/// needs the other changed too.
		/// </summary>
		[MetaDataField(TableName = "ObbezoStockItemAnalysisCode", ColumnName = "ObbezoStockItemAnalysisCodeID", FieldPropertyName = "_ObbezoStockItemAnalysisCodeID", DbType = DbType.Int64)]
		public DbKey ObbezoStockItemAnalysisCodeID
		{
			get { return _ObbezoStockItemAnalysisCodeID.GetDbKey(); }
		}
	}
}
