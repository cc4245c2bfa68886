using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitLineViews
	/// </summary>
	public class ObbezoKitLineViews : ViewCollection {

		#region Constructors

		/// <summary>
		/// Creates a new ObbezoKitLineViews
		/// </summary>
		public ObbezoKitLineViews() {
			// Joins
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoKitLineView this[int index] {
			// The collection adds no joins, so only ObbezoKitLine columns are available to these
			// views.
			get { 
				return (ObbezoKitLineView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoKitLineView First {
			get { 
				return (ObbezoKitLineView) base.First; 
			}
		}

		#endregion

		#region Owner

		/// <summary>
		/// Gets the owner
		/// </summary>
		public override PersistentObject Owner {
			get { 
				// Created on first read and then reused, so every later read returns the same
				// instance.
				if(Query.Owner == null) {
					Query.Owner = new ObbezoKitLineView();
				}
				return Query.Owner; 
			}
		}

		#endregion

	}

}
