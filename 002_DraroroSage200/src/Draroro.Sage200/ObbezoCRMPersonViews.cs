/*
 * Exposes query results as a collection typed to ObbezoCRMPersonView: the indexer and First cast
 * what the base ViewCollection returns, and Owner attaches one view instance to the collection's
 * query the first time it is read.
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
    /// A collection of ObbezoCRMPerson views.
    /// </summary>
    public class ObbezoCRMPersonViews : Sage.Common.DataAccess.ViewCollection {
        /// <summary>
        /// Constructs the ObbezoCRMPerson collection.
        /// </summary>    
        public ObbezoCRMPersonViews() {
        }


        public virtual ObbezoCRMPersonView this[int index] { 
				get {
					// A direct cast, so an item of any other type in the base collection throws
					// InvalidCastException.
					return (ObbezoCRMPersonView) base[index]; 
				} 
			}

        public virtual ObbezoCRMPersonView First { 
				get {
					return (ObbezoCRMPersonView) base.First; 
				} 
			}
		public override PersistentObject Owner {
				get {
					if (this.Query.Owner == null)
					{
						// Created only when the query has no owner yet, so every later read
						// returns this same stored instance.
						this.Query.Owner = new ObbezoCRMPersonView();
					}
					return this.Query.Owner;
				}
			}	
        }
    #endregion
}
