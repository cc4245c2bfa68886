/*
 * Gives a typed face to the base ViewCollection for ObbezoCRMSourceView items: reads through the
 * indexer and First are cast to that type, while Owner fills in a missing query owner before
 * returning it.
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
    /// A collection of ObbezoCRMSource views.
    /// </summary>
    public class ObbezoCRMSourceViews : Sage.Common.DataAccess.ViewCollection {
        /// <summary>
        /// Constructs the ObbezoCRMSource collection.
        /// </summary>    
        public ObbezoCRMSourceViews() {
        }


        public virtual ObbezoCRMSourceView this[int index] { 
				get {
					// An item of another type in the base collection makes this cast throw
					// InvalidCastException.
					return (ObbezoCRMSourceView) base[index]; 
				} 
			}

        public virtual ObbezoCRMSourceView First { 
				get {
					// Casting keeps a null from base.First as null rather than throwing.
					return (ObbezoCRMSourceView) base.First; 
				} 
			}
		public override PersistentObject Owner {
				get {
					if (this.Query.Owner == null)
					{
						// Stored on the query, so this view is built once and then reused by every
						// later read.
						this.Query.Owner = new ObbezoCRMSourceView();
					}
					return this.Query.Owner;
				}
			}	
        }
    #endregion
}
