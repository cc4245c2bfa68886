using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.MMS.Manufacturing.BusinessObjects;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.Data;

namespace Draroro.Sage200.Views
{
    /// <summary>
    /// DataView Collection dealing with the ObbezoBespokeTypeView class.
    /// </summary>
    public class ObbezoBespokeTypeViews : ViewCollection
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public ObbezoBespokeTypeViews() : base()
        {
        }

        /// <summary>
        /// Indexer for the current Views.
        /// </summary>
        public virtual ObbezoBespokeTypeView this[int index]
        {
            get { return (ObbezoBespokeTypeView)base[index]; }
        }

        /// <summary>
        /// Finds the first item in a view.
        /// </summary>
        public virtual ObbezoBespokeTypeView First
        {
            get { return (ObbezoBespokeTypeView)base.First; }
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
                    this.Query.Owner = new ObbezoBespokeTypeView();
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

        public static ObbezoBespokeTypeView FetchSetting(string TypeKey, string Description)
        {
            ObbezoBespokeTypeViews oObbezoBespokeTypeViews = new ObbezoBespokeTypeViews();
            oObbezoBespokeTypeViews.Query.Filters.Add(new Filter(ObbezoBespokeTypeView.FIELD_TYPEKEY, TypeKey));
            oObbezoBespokeTypeViews.Query.Filters.Add(new Filter(ObbezoBespokeTypeView.FIELD_DESCRIPTION, Description));
            oObbezoBespokeTypeViews.Find();
            return oObbezoBespokeTypeViews.First;
        }



        #endregion // Added Members
    }
}
