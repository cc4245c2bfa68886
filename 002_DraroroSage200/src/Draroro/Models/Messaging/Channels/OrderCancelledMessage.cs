/*
 * Handles a request to cancel part or all of a sales order. The constructor gathers the item codes
 * of the requested lines, logs them and starts with AllowCancel set to true. PerformCancel then
 * acts on the order. An empty line list cancels the whole order. Otherwise each line is cancelled
 * outright or reduced, and the order itself is cancelled once the reloaded line collection comes
 * back empty.
 */
using Sage.Accounting.SOP;
using System;
using System.Collections.Generic;
using System.Text;

namespace Draroro.Sage200.Models.Messaging.Channels
{
	public class OrderCancellationRequestMessageEventArgs : EventArgs
	{
		/// <summary>
		/// The constructor sets this to true, and CancellationRejectionReason is left unset in this
		/// file.
		/// </summary>
		public bool AllowCancel { get; set; }
		public string CancellationRejectionReason { get; set; }
		public SOPOrder SOPOrder { get; set; }
		public List<OrderCancellationRequestLine> Lines { get; set; }

		public OrderCancellationRequestMessageEventArgs(SOPOrder SOPOrder, List<OrderCancellationRequestLine> Lines)
		{
			this.SOPOrder = SOPOrder;
			this.Lines = Lines;
			// The item codes are used only for the log text, and a null Lines list makes this loop
			// throw.
			var stockCodes = new List<string>();
			foreach (var line in Lines)
			{
				stockCodes.Add(line.SOPOrderReturnLine.ItemCode);
			}
			var msg = new StringBuilder("(Amazon SP API) Request to partially cancel order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "]. Effected stock codes are: ");
			// An empty line list shows up in the log as "unknown", which is the same case
			// PerformCancel treats as a whole-order cancel.
			if (stockCodes.Count == 0)
			{
				msg.Append("unknown");
			}
			else
			{
				msg.Append(string.Join(", ", stockCodes.ToArray()));
			}
			Log.Info(msg.ToString());
			AllowCancel = true;
		}

		/// <summary>
		/// Perform the cancel, log as appropriate.
		/// Once no lines remain on the order, the order is cancelled too.
		/// </summary>
		public void PerformCancel()
		{
			try
			{
				if (Lines.Count == 0)
				{
					Log.Info("(Amazon SP API) Cancellation to be applied to the whole of order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "]...");
					// The order is read fresh by its SOPOrderReturn key and that copy is
					// cancelled, rather than the held instance.
					var orderToCancel = new SOPOrder();
					orderToCancel.Read(SOPOrder.SOPOrderReturn);
					var coordinator = orderToCancel.Cancel();
					Log.Info("(Amazon SP API) Cancellation to be applied to the whole of order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "] - online payments processed if any.  Complete.");
				}
				else
				{
					foreach (var line in Lines)
					{
						// A line whose quantity equals the cancel quantity is cancelled outright.
						// For example, a line of 5 with 2 to cancel drops to 3 and is posted.
						if (line.SOPOrderReturnLine.LineQuantity == line.CancelQuantity)
						{
							// It's a full cancel of the line
							Log.Info("(Amazon SP API) Cancellation of complete line for Stock Code " + line.SOPOrderReturnLine.ItemCode + ", Order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "]...");
							line.SOPOrderReturnLine.CancelLine();
							Log.Info("(Amazon SP API) ...Complete for Stock Code " + line.SOPOrderReturnLine.ItemCode + ", Order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "].");
						}
						else
						{
							// Reduce the line by the cancelquantity
							Log.Info(string.Format("(Amazon SP API) Cancellation of {0} of Stock Code {1} (partial line), Order {2} [{3}]...", line.CancelQuantity, line.SOPOrderReturnLine.ItemCode, SOPOrder.DocumentNo, SOPOrder.CustomerDocumentNo));
							line.SOPOrderReturnLine.LineQuantity = line.SOPOrderReturnLine.LineQuantity - line.CancelQuantity;
							line.SOPOrderReturnLine.Post();
							Log.Info(string.Format("(Amazon SP API) ...Complete for {0} of Stock Code {1} (partial line), Order {2} [{3}].", line.CancelQuantity, line.SOPOrderReturnLine.ItemCode, SOPOrder.DocumentNo, SOPOrder.CustomerDocumentNo));
						}
					}
					// see if there are any lines left, if not, quit the order
					SOPOrder.Lines.Find();
					// Find reloads the line collection first, so lines cancelled above are
					// reflected when deciding whether any remain.
					if (SOPOrder.Lines.IsEmpty)
					{
						Log.Info("(Amazon SP API) All lines cancelled for Order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "] - complete.");
						var orderToCancel = new SOPOrder();
						orderToCancel.Read(SOPOrder.SOPOrderReturn);
						var coordinator = orderToCancel.Cancel();
						Log.Info("(Amazon SP API) All lines cancelled for Order " + SOPOrder.DocumentNo + " [" + SOPOrder.CustomerDocumentNo + "] - online payments processed if any.  Complete.");
					}
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is logged, and the bare throw keeps the original
				// stack trace for the caller.
				Log.Error(ex.Message);
				throw;
			}
		}
	}
}
