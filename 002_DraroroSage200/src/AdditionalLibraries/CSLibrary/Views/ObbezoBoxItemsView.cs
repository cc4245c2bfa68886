using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.MMS.Manufacturing.BusinessObjects;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.Data;

namespace Draroro.Sage200.Views
{
    /// <summary>
    /// DataView Collection dealing with the ObbezoBoxItemsView class.
    /// </summary>
    public class ObbezoBoxItemsViews : ViewCollection
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public ObbezoBoxItemsViews() : base()
        {
        }

        /// <summary>
        /// Indexer for the current Views.
        /// </summary>
        public virtual ObbezoBoxItemsView this[int index]
        {
            get { return (ObbezoBoxItemsView)base[index]; }
        }

        /// <summary>
        /// Finds the first item in a view.
        /// </summary>
        public virtual ObbezoBoxItemsView First
        {
            get { return (ObbezoBoxItemsView)base.First; }
        }

        #region Added Members

        /// <summary>
        /// The PersistentObject that owns this Query.
        /// </summary>
        public override PersistentObject Owner
        {
            get
            {
                if (this.Query.Owner == null)
                    this.Query.Owner = new ObbezoBoxItemsView();
                return this.Query.Owner;
            }
        }

        /// <summary>
        /// Provides access to how the joins will be executed against the database for a query.
        /// </summary>
        public override Joins Joins
        {
            get
            {
                return base.Joins;
            }
        }

        #endregion // Added Members
    }
}
