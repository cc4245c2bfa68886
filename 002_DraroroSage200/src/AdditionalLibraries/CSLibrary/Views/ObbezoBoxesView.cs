using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.MMS.Manufacturing.BusinessObjects;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System;
using System.Data;

namespace Draroro.Sage200.Views
{
    /// <summary>
    /// DataView Collection dealing with the ObbezoBoxesView class.
    /// </summary>
    public class ObbezoBoxesViews : ViewCollection
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public ObbezoBoxesViews() : base()
        {
        }

        /// <summary>
        /// Indexer for the current Views.
        /// </summary>
        public virtual ObbezoBoxesView this[int index]
        {
            get { return (ObbezoBoxesView)base[index]; }
        }

        /// <summary>
        /// Finds the first item in a view.
        /// </summary>
        public virtual ObbezoBoxesView First
        {
            get { return (ObbezoBoxesView)base.First; }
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
                    this.Query.Owner = new ObbezoBoxesView();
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
                if (base.Joins.Count == 0)
                {
                    base.Joins.Add(new Join(
                        TableNames.ObbezoWABBox,
                        TableNames.ObbezoBoxDespatchReceipt,
                        ObbezoBoxesView.FIELD_SICONWABBOXID,
                        ObbezoBoxesView.FIELD_SICONWABBOXID)
                    {
                        Type = JoinType.LeftOuter
                    });
                }
                

                return base.Joins;
            }
        }

        #endregion // Added Members
    }
}
