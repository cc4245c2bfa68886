using System;
using Draroro.Sage200.Models.MessageTypes;

namespace Draroro.Sage200.Models.Messaging.Carriers
{
	/// <summary>
	/// Event args for delivery messages
	/// </summary>
	public class DeliveryMessageEventArgs : EventArgs
	{
		/// <summary>
		/// The date time of a delivery event (or failed delivery)
		/// </summary>
		public DateTime EventDateTime { get; private set; }

		/// <summary>
		/// Any associated POD 
		/// </summary>
		public string POD { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="EventDateTime">Date and time of the delivery event.</param>
		/// <param name="POD">Associated POD, if any.</param>
		public DeliveryMessageEventArgs(DateTime EventDateTime, string POD)
		{
			this.EventDateTime = EventDateTime;
			this.POD = POD;
		}
	}

	/// <summary>
	/// Issued to report failed delivery.
	/// </summary>
	public class FailedDeliveryMessage : Message
	{
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Args</param>
		public FailedDeliveryMessage(object sender, DeliveryMessageEventArgs e)
			: base(sender, e)
		{
		}
	}


	/// <summary>
	/// Issued to report successful delivery
	/// </summary>
	public class SuccesfulDeliveryMessage : Message
	{
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Args</param>
		public SuccesfulDeliveryMessage(object sender, DeliveryMessageEventArgs e)
			: base(sender, e)
		{
		}
	}
}
