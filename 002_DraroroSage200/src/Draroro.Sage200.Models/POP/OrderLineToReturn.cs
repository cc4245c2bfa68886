namespace Draroro.Sage200.Models.POP
{
    /// <summary>
    /// a quantity of a stock item to return against a purchase return
    /// </summary>
    public class OrderLineToReturn
    {
        public int LineNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal QuantityToReturn { get; set; }

        public OrderLineToReturn(int LineNumber, string ItemCode, decimal QuantityToReturn)
        {
            this.LineNumber = LineNumber;
            this.ItemCode = ItemCode;
            this.QuantityToReturn = QuantityToReturn;
        }
    }
}
