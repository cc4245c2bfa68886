using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.MMS.Manufacturing.BusinessObjects;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.Data;

namespace Draroro.Sage200.Views
{
    /// <summary>
    /// DataView Collection dealing with the ObbezoBoxDespatchReceiptView class.
    /// </summary>
    public class ObbezoBoxDespatchReceiptViews : ViewCollection
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public ObbezoBoxDespatchReceiptViews() : base()
        {
        }

        /// <summary>
        /// Indexer for the current Views.
        /// </summary>
        public virtual ObbezoBoxDespatchReceiptView this[int index]
        {
            get { return (ObbezoBoxDespatchReceiptView)base[index]; }
        }

        /// <summary>
        /// Finds the first item in a view.
        /// </summary>
        public virtual ObbezoBoxDespatchReceiptView First
        {
            get { return (ObbezoBoxDespatchReceiptView)base.First; }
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
                    this.Query.Owner = new ObbezoBoxDespatchReceiptView();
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
