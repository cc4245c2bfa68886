/*
 * Wraps the base ViewCollection so that callers read ObbezoDistStockItemView items directly: the
 * indexer and First cast the base results, and Owner places a new view on the query when none is
 * set.
 */
using System.Data.SqlTypes;

using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore.StructuredQuery;

using Sage.Common.Data;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views {
    #region ViewCollection
    /// <summary>
    /// A collection of ObbezoDistStockItem views.
    /// </summary>
    public class ObbezoDistStockItemViews : Sage.Common.DataAccess.ViewCollection {
        public virtual ObbezoDistStockItemView this[int index] { 
				get {
					// A direct cast, so an item of any other type in the base collection throws
					// InvalidCastException.
					return (ObbezoDistStockItemView) base[index]; 
				} 
			}

        public virtual ObbezoDistStockItemView First { 
				get {
					// A null from base.First passes through the cast unchanged.
					return (ObbezoDistStockItemView) base.First; 
				} 
			}
		public override PersistentObject Owner {
				get {
					if (this.Query.Owner == null)
					{
						// Set only while the query has no owner, so every later read returns this
						// same instance.
						this.Query.Owner = new ObbezoDistStockItemView();
					}
					return this.Query.Owner;
				}
			}
        /// <summary>
        /// Constructs the ObbezoDistStockItem collection.
        /// </summary>    
        public ObbezoDistStockItemViews() {
        }
    }
    #endregion
}
