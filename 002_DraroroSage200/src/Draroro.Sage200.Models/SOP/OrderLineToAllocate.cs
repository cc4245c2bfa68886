namespace Draroro.Sage200.Models.SOP
{
    /// <summary>
    /// a quantity of a stock item to allocate on a sales order
    /// </summary>
    public class OrderLineToAllocate
    {
        public int LineNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal QuantityToAllocate { get; set; }

        public OrderLineToAllocate(int LineNumber, string ItemCode, decimal QuantityToAllocate)
        {
            this.LineNumber = LineNumber;
            this.ItemCode = ItemCode;
            this.QuantityToAllocate = QuantityToAllocate;
        }
    }
}
