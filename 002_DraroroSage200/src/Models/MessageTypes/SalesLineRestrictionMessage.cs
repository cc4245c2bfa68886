using Sage.Accounting.Common;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Data;

using Draroro.Sage200.Models.MessageTypes;

namespace Draroro.Sage200.Models.MessageTypes
{
	/// <summary>
	/// Message encapsulates a stock code, and a request for the
	/// topic to state yea or nay, the item may or may not be
	/// sold to the given customer.
	/// </summary>
	public class SalesLineRestrictionMessage : CancellableMessage
	{
		/// <summary>
		/// Construct this message.
		/// </summary>
		/// <param name="Sender">Sender</param>
		/// <param name="e">Event arguments for the message</param>
		public SalesLineRestrictionMessage(object Sender, SalesLineRestrictionEventArgs e)
			: base(Sender, e)
		{
		}

		/// <summary>
		/// The message type arguments, typed to the EventArgs
		/// </summary>
		public new SalesLineRestrictionEventArgs EventArgs
		{
			get { return (SalesLineRestrictionEventArgs)base.EventArgs; }
		}

		/// <summary>
		/// To avoid too many calls, asking "is there any [ANYTHING!] subscribed?"
		/// </summary>
		public static bool Subscribed { get { return Draroro.Sage200.Messaging.AnySubscriptions(typeof(SalesLineRestrictionMessage)); } }

		/// <summary>
		/// Check to see if there are any typed subscriptions to this message - if not, disregard quickly
		/// Set the Cancel flag to return "we were asked and we said no" to the message.
		/// </summary>
		/// <param name="Sender">Sender</param>
		/// <param name="e">The arguments to ask with.</param>
		/// <returns>The message arguments applied, or null if there are no subscribers</returns>
		public static SalesLineRestrictionEventArgs Ask(object Sender, SalesLineRestrictionEventArgs e)
		{
			if (!Subscribed)
			{
				return null;
			}
			Draroro.Sage200.Messaging.Invoke(new SalesLineRestrictionMessage(Sender, e));
			return e;
		}
	}

	/// <summary>
	/// Arguments provided with a SalesLineRestrictionMessage.
	/// Carries the stock item, customer and order being asked about. A responder
	/// refuses the line by setting Cancel.
	/// </summary>
	public class SalesLineRestrictionEventArgs : CancellableMessageEventArgs
	{
		/// <summary>
		/// Where the SOP order return came from, so that certain rules do not
		/// need to be enforced.
		/// </summary>
		public SalesLineRestrictionSource Source { get; set; }

		/// <summary>
		/// The stock item being added to an order.
		/// </summary>
		public DbKey StockItemKey { get; set; }

		/// <summary>
		/// We also keep the code for the Stock Item, as it is typically going to be needed
		/// as well.
		/// </summary>
		public string StockItemCode { get; set; }

		/// <summary>
		/// The trade record key, which could be null.
		/// </summary>
		public DbKey CustomerKey { get; set; }

		/// <summary>
		/// The account number, a cached copy of the trade reference.
		/// Null wont end well.
		/// </summary>
		public string CustomerAccountNumber { get; set; }

		/// <summary>
		/// Note that this may require repetitive drill downs in Sage objects if used many times.
		/// For performance consider caching your answers.
		/// </summary>
		public string DeliveryCountryCode { get; set; }

		/// <summary>
		/// Determines if the DeliveryCountryCode has been captured from the trade record
		/// or from an order specific delivery address
		/// </summary>
		public bool UsesAccountAddress { get; set; }

		/// <summary>
		/// The information being answered for
		/// </summary>
		public DbKey SOPOrderReturnKey { get; set; }

		/// <summary>
		/// The document number of the order, if known. Used to log the source of the request.
		/// </summary>
		public string DocumentNo { get; set; }

		/// <summary>
		/// The combined total of the LineQuantity already part of the referenced order
		/// and the unallocated quantity being used to seek allocation, if known. If
		/// the line quantity is unknown, it is zero!
		/// </summary>
		public decimal LineQuantity { get; set; }

		/// <summary>
		/// Restriction title
		/// </summary>
		public string RestrictionCode { get; set; }

		/// <summary>
		/// Restriction name
		/// </summary>
		public string RestrictionDescription { get; set; }

		/// <summary>
		/// Restriction reasoning. 
		/// </summary>
		public string Reason { get; set; }

		/// <summary>
		/// Optional operator message. If this is null or empty, the RestrictionDescription
		/// should be used to relay to the operator what has happened instead.
		/// </summary>
		public string OperatorMessage { get; set; }

		/// <summary>
		/// Refused if it is cancelled.
		/// </summary>
		public bool Refused { get { return Cancel; } }

		/// <summary>
		/// This restriction says no.
		/// </summary>
		public string RefusalText
		{
			get
			{
				return !Cancel
					? string.Empty
					: StockItemCode + ": No [" + RestrictionCode + "]" + " on grounds of " + RestrictionDescription
						+ (!string.IsNullOrWhiteSpace(Reason) ? " because " + Reason + "." : "");
			}
		}

		/// <summary>
		/// Exclusively designed for operator display.
		/// </summary>
		public string OperatorText
		{
			get
			{
				return !Cancel
					? string.Empty
					: StockItemCode + ": Not permitted. See details." + OperatorWords;
			}
		}

		/// <summary>
		/// Converts Operator Message into OperatorMessage, or RestrictionDescription if
		/// that is null, missing, or pure whitespace. 
		/// </summary>
		public string OperatorWords
		{
			get
			{
				return
					!Cancel ? string.Empty :
					!string.IsNullOrWhiteSpace(OperatorMessage) ? OperatorMessage.Trim() :
					RestrictionDescription;
			}
		}

		/// <summary>
		/// The message to log at LOG WARNING level.
		/// </summary>
		public string LogText
		{
			get
			{
				return
					!Cancel ? string.Empty :
					string.Format("Restriction reported: {0}. The line being restricted was for {5} [{1}] -> [{2}], into {3}, {4} taking [{6}] of them).",
						RefusalText, Source, DocumentNo, CustomerAccountNumber, DeliveryCountryCode, UsesAccountAddress ? "ACCOUNT ADDRESS" : "", LineQuantity);
			}
		}

		/// <summary>
		/// Construct with all string members set to empty.
		/// </summary>
		/// <remarks>
		/// If you are considering sniffing this message, it is also probable you want to look into <see cref="SalesLineRestrictionContext"/>,
		/// as that carries all the information that restriction handlers will need to properly check a restriction.
		/// </remarks>
		public SalesLineRestrictionEventArgs()
		{
			StockItemCode = string.Empty;
			CustomerAccountNumber = string.Empty;
			DeliveryCountryCode = string.Empty;
			DocumentNo = string.Empty;
			RestrictionCode = string.Empty;
			RestrictionDescription = string.Empty;
			Reason = string.Empty;
			OperatorMessage = string.Empty;
		}
	}
}
