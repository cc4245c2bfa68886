/*
 * Shapes the reply to a stock adjustment: the adjustment details plus a per-warehouse snapshot of
 * stock quantities. Each snapshot is built from a Sage warehouse item, with a computed free stock
 * figure and a bin count.
 */
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using System.Collections.Generic;

namespace Draroro.Sage200.API.Models.Stock
{
    public class WarehouseLevel
    {
        public string Warehouse { get; set; }
        public decimal ConfirmedQtyInStock { get; set; }
        public decimal UnconfirmedQtyInStock { get; set; }
        public decimal QuantityAllocatedSOP { get; set; }
        public decimal QuantityAllocatedStock { get; set; }
        public decimal QuantityAllocatedBOM { get; set; }
        public decimal QuantityReserved { get; set; }
        public decimal QuantityOnPOPOrder { get; set; }
        public decimal FreeStock { get; set; }
        public int Bins { get; set; }

        public WarehouseLevel()
        {
        }

        public WarehouseLevel(WarehouseItem holding)
        {
            Warehouse = holding.Warehouse.Name;
            ConfirmedQtyInStock = holding.ConfirmedQtyInStock;
            UnconfirmedQtyInStock = holding.UnconfirmedQtyInStock;
            QuantityAllocatedSOP = holding.QuantityAllocatedSOP;
            QuantityAllocatedStock = holding.QuantityAllocatedStock;
            QuantityAllocatedBOM = holding.QuantityAllocatedBOM;
            QuantityReserved = holding.QuantityReserved;
            QuantityOnPOPOrder = holding.QuantityOnPOPOrder;
            // Free stock is the confirmed quantity less SOP, stock and BOM allocations and
            // reservations; unconfirmed stock and quantity on purchase order are not counted. For
            // example, 100 confirmed, 20 SOP, 5 stock, 0 BOM and 10 reserved gives 65. The result
            // goes negative when allocations exceed confirmed stock.
            FreeStock = ConfirmedQtyInStock - QuantityAllocatedSOP - QuantityAllocatedStock - QuantityAllocatedBOM - QuantityReserved;
            // Bins is cast to PersistentObjectCollection so its Count can be read.
            Bins = ((PersistentObjectCollection)holding.Bins).Count;
        }
    }

    public class AdjustmentResult
    {
        public string ItemCode { get; set; }
        public string Type { get; set; }
        public string Warehouse { get; set; }
        public string ToWarehouse { get; set; }
        public decimal Quantity { get; set; }
        public decimal? CostPrice { get; set; }
        public string Reference { get; set; }
        public bool LocationCreated { get; set; }
        public List<WarehouseLevel> Levels { get; set; }
    }
}
