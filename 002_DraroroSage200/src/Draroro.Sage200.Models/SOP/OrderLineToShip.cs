namespace Draroro.Sage200.Models.SOP
{
    /// <summary>
    /// a quantity of a stock item to despatch on a sales order (or receive on a return);
    /// SOPOrderReturnLineID names the order line when known and is set to the line despatched
    /// </summary>
    public class OrderLineToShip
    {
        public int LineNumber { get; set; }
        public string ItemCode { get; set; }
        public decimal QuantityToShip { get; set; }
        public long SOPOrderReturnLineID { get; set; }
    }
}
