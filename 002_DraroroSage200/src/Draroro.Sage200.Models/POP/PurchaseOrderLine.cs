using Sage.Accounting.Stock;

namespace Draroro.Sage200.Models.POP
{
    /// <summary>
    /// a line of a purchase order to create
    /// </summary>
    public class PurchaseOrderLine
    {
        public StockItem Item { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }
}
