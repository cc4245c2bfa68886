/*
 * Builds a per-line volume lookup for one SOPOrderReturn record. FetchVolumes filters order-return
 * lines by their SOPOrderReturnID and runs Find, with the lines joined through StockLink to
 * Dimensions1 on ItemID. It then maps each line ID to the volume its view calculates.
 */
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views
{
    public class SOPLineVolumeViews : ViewCollection
    {
        private bool _EnteredGetJoins;

        public virtual SOPLineVolumeView this[int index]
        {
            get
            {
                return (SOPLineVolumeView)base[index];
            }
        }

        public virtual SOPLineVolumeView First
        {
            get
            {
                return (SOPLineVolumeView)base.First;
            }
        }

        public override PersistentObject Owner
        {
            get
            {
                if (this.Query.Owner == null)
                {
                    this.Query.Owner = new SOPLineVolumeView();
                }
                return this.Query.Owner;
            }
        }

        public override Joins Joins
        {
            get
            {
                // Joins are added only on the first read of this property, so later reads return
                // the collection as already built.
                if (!_EnteredGetJoins)
                {
                    base.Joins.Add(new Join("SOPOrderReturnLine", "StockLink", "StockLinkID", "StockLinkID"));

                    base.Joins.Add(new Join("StockLink", "Dimensions1", "ItemID", "ItemID"));

                    _EnteredGetJoins = true;
                }
                return base.Joins;
            }
        }

        public static System.Collections.Generic.Dictionary<long, decimal> FetchVolumes(Sage.Common.Data.DbKey SOPOrderReturnDbKey)
        {
            var Volumes = new System.Collections.Generic.Dictionary<long, decimal>();
            var views = new SOPLineVolumeViews();

            views.Query.Filters.Add(new Sage.ObjectStore.Filter("SOPOrderReturnLine.SOPOrderReturnID", SOPOrderReturnDbKey));

            views.Find();

            foreach (SOPLineVolumeView view in views)
            {
                // If the joins give more than one row for the same line, only the first row's
                // volume is kept; without this check, Add would throw on the duplicate key.
                if (Volumes.ContainsKey(view.SOPOrderReturnLineID)) continue;
                Volumes.Add(view.SOPOrderReturnLineID, view.CalculatedVolume());
            }

            return Volumes;
        }
    }
}
