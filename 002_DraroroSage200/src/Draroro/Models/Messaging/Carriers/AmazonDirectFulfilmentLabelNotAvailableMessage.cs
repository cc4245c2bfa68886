/*
 * Distinct only by its type, this Message subclass forwards the sender and event args to Message
 * unchanged and holds nothing else.
 */
using System;
using Draroro.Sage200.Models.MessageTypes;

namespace Draroro.Sage200.Models.Messaging.Carriers
{
	public class AmazonDirectFulfilmentLabelNotAvailableMessage : Message
	{
		public AmazonDirectFulfilmentLabelNotAvailableMessage(object Sender, EventArgs e)
			: base(Sender, e)
		{
		}
	}
}
