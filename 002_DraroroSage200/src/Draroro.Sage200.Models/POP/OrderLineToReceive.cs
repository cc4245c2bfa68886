namespace Draroro.Sage200.Models.POP
{
    /// <summary>
    /// a quantity of a stock item to receive on a purchase order
    /// </summary>
    public class OrderLineToReceive
    {
        public int LineNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal QuantityToReceive { get; set; }

        public OrderLineToReceive(int LineNumber, string ItemCode, decimal QuantityToReceive)
        {
            this.LineNumber = LineNumber;
            this.ItemCode = ItemCode;
            this.QuantityToReceive = QuantityToReceive;
        }
    }
}
