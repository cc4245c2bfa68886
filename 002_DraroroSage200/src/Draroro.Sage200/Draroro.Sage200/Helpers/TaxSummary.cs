/*
 * Groups instrument analysis lines by tax code, giving one entry per distinct code with its goods
 * and tax values summed, in order of first appearance.
 */
using System.Collections.Generic;

namespace Draroro.Sage200.Helpers
{
    public class TaxSummary : List<TaxSummaryItem>
    {
        private TaxSummaryItem item;

        public TaxSummary(List<InstrumentAnalysisItem> InstrumentAnalysisItems)
        {
            foreach(InstrumentAnalysisItem i in InstrumentAnalysisItems)
            {
                item = null;
                // Matching uses the code string, not object identity; e.g. lines of 10/2 and 5/1
                // under the same code give goods 15 and tax 3.
                foreach (TaxSummaryItem j in this)
                {
                    if (j.TaxCode.Code == i.TaxCode.Code)
                    {
                        item = j;
                    }
                }

                if(item == null)
                {
                    item = new TaxSummaryItem();
                    this.Add(item);
                }

                item.TaxCode = i.TaxCode;
                item.TaxAmount += i.TaxValue;
                item.GoodsAmount += i.GoodsValue;
            }
        }
    }
}
