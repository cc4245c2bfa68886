// Stands in for Sage 200's prove-balances housekeeping (ProveBalancesHouseKeeper): it proves that each warehouse
// item's stock figures agree with the totals of its bins and, unless ReportOnly, corrects the warehouse item to them.
// The stand-in's sales and purchase orders hold no allocated or on-order quantities of their own, so the SOP and POP
// proofs have nothing to compare and report no errors.
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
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
