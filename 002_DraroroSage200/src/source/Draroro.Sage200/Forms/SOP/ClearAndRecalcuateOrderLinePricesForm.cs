/*
 * Reprices each selected order's standard item lines from its customer's price band and then
 * recalculates the order. Lines with an invoiced or credited quantity keep their price. Each
 * repriced line is recalculated and posted, and then the order's totals are rebuilt from its
 * reloaded lines.
 */
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using System;

namespace Draroro.Sage200.Forms.SOP
{
    /// <summary>
    /// Clears the prices of the standard item lines of the selected SOP orders that are not yet invoiced, sets them
    /// again from the customer's price band and recalculates the lines and the order.
    /// </summary>
    public class ClearAndRecalcuateOrderLinePricesForm : BaseMultipleOrdersForm
    {
        public ClearAndRecalcuateOrderLinePricesForm()
        {
            Name = "ClearAndRecalcuateOrderLinePricesForm";
            Text = "Clear and Recalculate Line Prices";
        }

        protected override string ConfirmationAction => "clear and recalculate the line prices of";

        protected override string ConfirmationWarning => "Prices entered by hand on lines not yet invoiced are replaced by the customer's price band prices.";

        public override void ProcessItem(SOPOrderItem item, SOPOrder order)
        {
            // The standard item lines are queried directly by order key and line type, so
            // free-text and charge lines are never touched.
            var orderLines = new SOPStandardItemLines();
            orderLines.Query.Filters.Add(new Filter("SOPOrderReturn", order.SOPOrderReturn));
            orderLines.Query.Filters.Add(new Filter("LineType", LineTypeEnum.EnumLineTypeStandard));
            orderLines.Find();
            foreach (SOPStandardItemLine line in orderLines)
            {
                // A line with any quantity invoiced or credited, whether positive or negative,
                // keeps its current price.
                if (line.InvoiceCreditQuantity != 0)
                    continue;
                StockItem stockItem = line.Item;
                // A missing stock item stops the order at this line. Lines before it have already
                // been posted.
                if (stockItem == null)
                    throw new ApplicationException("Stock item " + line.ItemCode + " could not be found");
                // The price-band lookup is given the line quantity.
                line.UnitSellingPrice = Draroro.Sage200.Helpers.SOP.FetchPriceBandUnitPrice(order.Customer, stockItem, line.LineQuantity);
                line.RecalculateValues();
                line.Post();
            }
            // Lines are reloaded so that the order totals include the prices just posted.
            order.Lines.Find();
            order.CalculateValues();
            order.Update();
        }
    }
}
