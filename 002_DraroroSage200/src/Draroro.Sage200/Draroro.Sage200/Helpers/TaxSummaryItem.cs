/*
 * Holds one tax code's running goods and tax totals, which start at zero and are added to by
 * TaxSummary.
 */
using Sage.Accounting.TaxModule;

namespace Draroro.Sage200.Helpers
{
    public class TaxSummaryItem
    {
        public TaxCode TaxCode
        {
            get;
            set;
        }
        public decimal TaxAmount
        {
            get;
            set;
        }
        public decimal GoodsAmount
        {
            get;
            set;
        }
    }
}
