namespace Draroro.Sage200.Models.POP
{
    /// <summary>
    /// a quantity of a stock item to match to a supplier invoice, optionally at a new unit price
    /// </summary>
    public class OrderLineToInvoice
    {
        public int LineNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal QuantityToInvoice { get; set; }
        public decimal? UnitPrice { get; set; }

        public OrderLineToInvoice(int LineNumber, string ItemCode, decimal QuantityToInvoice, decimal? UnitPrice)
        {
            this.LineNumber = LineNumber;
            this.ItemCode = ItemCode;
            this.QuantityToInvoice = QuantityToInvoice;
            this.UnitPrice = UnitPrice;
        }
    }
}
