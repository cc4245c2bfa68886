using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitComponentUsageViews
	/// </summary>
	public class ObbezoKitComponentUsageViews : ViewCollection {

		#region Constructors

		/// <summary>
		/// Creates a new ObbezoKitComponentUsageViews
		/// </summary>
		public ObbezoKitComponentUsageViews() {
			// Joins
			Joins.Add(new Join("ObbezoKitTemplateLine", "ObbezoKitTemplate", "ObbezoKitTemplateID", "ObbezoKitTemplateID"));
			Joins.Add(new Join("ObbezoKitTemplateLine", "StockItem", "ItemID", "ItemID") { RightTableAlias = "Component" });
			Joins.Add(new Join("ObbezoKitTemplate", "StockItem", "ItemID", "ItemID") { RightTableAlias = "Kit" });
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoKitComponentUsageView this[int index] {
			get { 
				return (ObbezoKitComponentUsageView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoKitComponentUsageView First {
			get { 
				return (ObbezoKitComponentUsageView) base.First; 
			}
		}

		#endregion

		#region Owner

		/// <summary>
		/// Gets the owner
		/// </summary>
		public override PersistentObject Owner {
			get { 
				if(Query.Owner == null) {
					Query.Owner = new ObbezoKitComponentUsageView();
				}
				return Query.Owner; 
			}
		}

		#endregion

	}

}
