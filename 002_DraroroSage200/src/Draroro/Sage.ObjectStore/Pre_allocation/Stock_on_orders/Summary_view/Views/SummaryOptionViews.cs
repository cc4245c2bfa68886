using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;
using Sage.Common.Data;

namespace Draroro.Sage200.Views {
    /// <summary>
	/// Summary description for ObbezoPreallocationViews
	/// </summary>
	public class ObbezoPreallocationViews : ViewCollection {
		#region Constructors

		/// <summary>
		/// Creates a new ObbezoPreallocationViews
		/// </summary>
		public ObbezoPreallocationViews() {
			// Joins
		}

		#endregion

		#region Indexer

		/// <summary>
		/// Indexer
		/// </summary>
		public virtual new ObbezoPreallocationView this[int index] {
			get { 
				return (ObbezoPreallocationView) base[index]; 
			}
		}

		#endregion

		#region First

		/// <summary>
		/// Returns the first item in the collection
		/// </summary>
		public virtual new ObbezoPreallocationView First {
			get { 
				return (ObbezoPreallocationView) base.First; 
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
					Query.Owner = new ObbezoPreallocationView();
				}
				return Query.Owner; 
			}
		}

		#endregion

		#region Joins

		/// <summary>
		/// Gets the joins to be used by this view
		/// </summary>
		public override Joins Joins {
			get { 
				return base.Joins; 
			}
		}

		#endregion
	}
}
