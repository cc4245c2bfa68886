using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitTemplateViews
	/// </summary>
	public class ObbezoKitTemplateViews : ViewCollection {

		#region Constructors

		/// <summary>
		/// Creates a new ObbezoKitTemplateViews
		/// </summary>
		public ObbezoKitTemplateViews() {
			// Joins
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoKitTemplateView this[int index] {
			get { 
				return (ObbezoKitTemplateView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoKitTemplateView First {
			get { 
				return (ObbezoKitTemplateView) base.First; 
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
					Query.Owner = new ObbezoKitTemplateView();
				}
				return Query.Owner; 
			}
		}

		#endregion

		/// <summary>
		/// Records whether the StockItem join has been added to this instance.
		/// </summary>
		bool bAddedJoins = false;
		#region Joins

		/// <summary>
		/// Gets the joins to be used by this view
		/// </summary>
		public override Joins Joins {
			get { 
				// Without this check, every read of Joins would append another copy of the same
				// join.
				if(!bAddedJoins) {
					base.Joins.Add(new Join("ObbezoKitTemplate", "StockItem", "ItemID", "ItemID"));
					bAddedJoins = true;
				}
				return base.Joins; 
			}
		}

		#endregion

	}

}
