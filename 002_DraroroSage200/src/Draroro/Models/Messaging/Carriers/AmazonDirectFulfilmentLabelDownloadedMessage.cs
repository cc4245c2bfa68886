/*
 * Defines a Message type that adds no data, passing the sender and event args unchanged to the
 * base constructor.
 */
using System;
using Draroro.Sage200.Models.MessageTypes;
namespace Draroro.Sage200.Models.Messaging.Carriers
{
	public class AmazonDirectFulfilmentLabelDownloadedMessage : Message
	{
		public AmazonDirectFulfilmentLabelDownloadedMessage(object Sender, EventArgs e)
			: base(Sender, e)
		{
		}
	}
}
