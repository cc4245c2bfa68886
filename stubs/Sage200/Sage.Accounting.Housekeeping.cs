// Stands in for Sage 200's prove-balances housekeeping (ProveBalancesHouseKeeper): it proves that each warehouse
// item's stock figures agree with the totals of its bins, its quantity allocated to SOP with its sales order lines'
// allocations, and its quantity on POP order with what its live purchase order lines have still to receive; unless
// ReportOnly, it corrects the warehouse item to them.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.POP;
using Sage.Accounting.SOP;
using Sage.ObjectStore;

namespace Sage.Accounting.Stock
{
    public class ProveBalancesHouseKeeper
    {
        public bool PerformProvePOP { get; set; }
        public bool PerformProveSOP { get; set; }
        public bool PerformProveStock { get; set; }
        public bool ReportOnly { get; set; }

        public List<ProveErrorItem> POPErrorLog { get; } = new List<ProveErrorItem>();
        public List<ProveErrorItem> SOPErrorLog { get; } = new List<ProveErrorItem>();
        public List<ProveErrorItem> StockErrorLog { get; } = new List<ProveErrorItem>();

        public void ProveStockBalances()
        {
            POPErrorLog.Clear();
            SOPErrorLog.Clear();
            StockErrorLog.Clear();
            if (PerformProveSOP)
            {
                var lines = new SOPOrderReturnLines();
                lines.Find();
                ProveOrders(SOPErrorLog, "allocated to SOP", "its order lines' allocations",
                    lines.Cast<SOPOrderReturnLine>().Select(l => (l.WarehouseItemDbKey, l.AllocatedQuantity)),
                    i => i.QuantityAllocatedSOP, (i, quantity) => i.QuantityAllocatedSOP = quantity);
            }
            if (PerformProvePOP)
            {
                var orders = new POPOrders();
                orders.Find();
                ProveOrders(POPErrorLog, "on POP order", "its order lines still to receive",
                    orders.Cast<POPOrder>().Where(o => o.DocumentStatus != DocumentStatusEnum.Cancelled && o.DocumentStatus != DocumentStatusEnum.Complete)
                        .SelectMany(o => POPOrderReturnLines.Of(o.POPOrderReturn)).Select(l => (l.WarehouseItemDbKey, Math.Max(0, l.LineQuantity - l.ReceiptReturnQuantity))),
                    i => i.QuantityOnPOPOrder, (i, quantity) => i.QuantityOnPOPOrder = quantity);
            }
            if (!PerformProveStock) return;

            WarehouseItems items = new WarehouseItems();
            items.Find();
            foreach (WarehouseItem item in items)
            {
                BinItems bins = new BinItems();
                bins.Query.Filters.Add(new Filter("WarehouseItemDbKey", item.WarehouseItem));
                bins.Find();
                decimal inStock = bins.Cast<BinItem>().Sum(b => b.ConfirmedQtyInStock);
                decimal allocated = bins.Cast<BinItem>().Sum(b => b.QuantityAllocatedStock);
                string name = item.Item?.Code + " in " + item.Warehouse?.Name;
                bool wrong = false;
                if (item.ConfirmedQtyInStock != inStock)
                {
                    StockErrorLog.Add(new ProveErrorItem(name + ": quantity in stock " + item.ConfirmedQtyInStock + ", its bins hold " + inStock));
                    item.ConfirmedQtyInStock = inStock;
                    wrong = true;
                }
                if (item.QuantityAllocatedStock != allocated)
                {
                    StockErrorLog.Add(new ProveErrorItem(name + ": quantity allocated " + item.QuantityAllocatedStock + ", its bins hold " + allocated + " allocated"));
                    item.QuantityAllocatedStock = allocated;
                    wrong = true;
                }
                if (wrong && !ReportOnly) item.Update();
            }
        }

        /// <summary>Proves each warehouse item's quantity against the total of the order lines' quantities held in it.</summary>
        private void ProveOrders(List<ProveErrorItem> log, string what, string lines, IEnumerable<(Sage.Common.Data.DbKey Holding, decimal Quantity)> quantities,
            Func<WarehouseItem, decimal> held, Action<WarehouseItem, decimal> correct)
        {
            Dictionary<long, decimal> totals = quantities.Where(q => !q.Holding.IsNull).GroupBy(q => (long)q.Holding).ToDictionary(g => g.Key, g => g.Sum(q => q.Quantity));
            WarehouseItems items = new WarehouseItems();
            items.Find();
            foreach (WarehouseItem item in items)
            {
                totals.TryGetValue(item.WarehouseItem, out decimal total);
                if (held(item) == total) continue;
                log.Add(new ProveErrorItem(item.Item?.Code + " in " + item.Warehouse?.Name + ": quantity " + what + " " + held(item) + ", " + lines + " " + total));
                correct(item, total);
                if (!ReportOnly) item.Update();
            }
        }
    }
}

namespace Sage.Accounting.Common
{
    public class ProveErrorItem
    {
        public ProveErrorItem(string ErrorDescription)
        {
            this.ErrorDescription = ErrorDescription;
        }

        public string ErrorDescription { get; }
    }
}
