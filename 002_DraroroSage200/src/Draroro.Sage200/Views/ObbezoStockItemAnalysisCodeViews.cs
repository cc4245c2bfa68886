/*
 * A typed query collection whose owner, created on the first read and then reused, is an
 * ObbezoStockItemAnalysisCodeView. Its indexer and First cast the base items to that type.
 */
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;

namespace Draroro.Sage200.Views
{
	public class ObbezoStockItemAnalysisCodeViews : ViewCollection
	{
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null)
				{
					Query.Owner = new ObbezoStockItemAnalysisCodeView();
				}
				return Query.Owner;
			}
		}

	 	/// <summary>
	 	/// No join is added, so queries cover the owner's table alone.
	 	/// </summary>
	 	public override Joins Joins 
		{ 
			get 
			{ 
				return base.Joins; 
			} 
		} 

		public virtual ObbezoStockItemAnalysisCodeView this[int index]
		{
			get
			{
				return (ObbezoStockItemAnalysisCodeView)base[index];
			}
		}

		public virtual ObbezoStockItemAnalysisCodeView First
		{
			get{ return (ObbezoStockItemAnalysisCodeView)base.First; }
		}
		
	}


}
