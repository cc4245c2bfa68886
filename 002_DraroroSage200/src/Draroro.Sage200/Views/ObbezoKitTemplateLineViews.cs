using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitTemplateLineViews
	/// </summary>
	public class ObbezoKitTemplateLineViews : ViewCollection {

		#region Constructors

		/// <summary>
		/// Creates a new ObbezoKitTemplateLineViews
		/// </summary>
		public ObbezoKitTemplateLineViews() {
			// Joins
			Joins.Add(new Join("ObbezoKitTemplate", "StockItem", "ItemID", "ItemID"));
			// Must come after the StockItem join, because it joins from StockItem. ProductGroup
			// supplies StockItemTypeID.
			Joins.Add(new Join("StockItem", "ProductGroup", "ProductGroupID", "ProductGroupID"));
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoKitTemplateLineView this[int index] {
			get { 
				return (ObbezoKitTemplateLineView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoKitTemplateLineView First {
			get { 
				return (ObbezoKitTemplateLineView) base.First; 
			}
		}

		#endregion

		#region Owner

		/// <summary>
		/// Gets the owner
		/// </summary>
		public override PersistentObject Owner {
			get { 
				// Created on first read and reused afterwards.
				if(Query.Owner == null) {
					Query.Owner = new ObbezoKitTemplateLineView();
				}
				return Query.Owner; 
			}
		}

		#endregion

	}

}
