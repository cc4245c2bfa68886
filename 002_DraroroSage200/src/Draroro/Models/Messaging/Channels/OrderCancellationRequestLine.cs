using Sage.Accounting.SOP;

namespace Draroro.Sage200.Models.Messaging.Channels
{
	/// <summary>
	/// One line of an order cancellation request: the order line and how much of it to cancel.
	/// </summary>
	public class OrderCancellationRequestLine
	{
		public SOPOrderReturnLine SOPOrderReturnLine { get; set; }
		public decimal CancelQuantity { get; set; }
	}
}
