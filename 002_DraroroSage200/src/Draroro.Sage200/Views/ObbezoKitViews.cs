using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
	/// <summary>
	/// Summary description for ObbezoKitViews
	/// </summary>
	public class ObbezoKitViews : ViewCollection {

		#region Constructors

		/// <summary>
		/// Creates a new ObbezoKitViews
		/// </summary>
		public ObbezoKitViews() {
			// Joins
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoKitView this[int index] {
			// The collection adds no joins, so only ObbezoKit columns are read.
			get { 
				return (ObbezoKitView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoKitView First {
			get { 
				return (ObbezoKitView) base.First; 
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
					Query.Owner = new ObbezoKitView();
				}
				return Query.Owner; 
			}
		}

		#endregion

	}

}
