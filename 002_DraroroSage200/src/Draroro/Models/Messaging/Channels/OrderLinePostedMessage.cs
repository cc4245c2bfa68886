using System;
using System.Collections.Generic;
using Sage.Accounting.SOP;
using Draroro.Sage200.Models.MessageTypes;

namespace Draroro.Sage200.Models.Messaging.Channels
{
	/// <summary>
	/// Message issued Post of a Sales Order Line.
	/// </summary>
	public class OrderLinePostedMessage : Message
	{
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="Sender"></param>
		/// <param name="e"></param>
		public OrderLinePostedMessage(object Sender, OrderLinePostedMessageEventArgs e)
			: base(Sender, e)
		{
		}
	}

	/// <summary>
	/// Message issued when a Sales Order is raised.
	/// </summary>
	public class OrderRaisedMessage : Message
	{
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="Sender"></param>
		/// <param name="e"></param>
		public OrderRaisedMessage(object Sender, OrderRaisedMessageEventArgs e)
			: base(Sender, e)
		{
		}
	}

	/// <summary>
	/// Aggregates up the information needed for someone to add
	/// information to a sales line.
	/// </summary>
	public class OrderLinePostedMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Order instance, as on hand.
		/// </summary>
		public SOPOrderReturn Order { get; }
		public Dictionary<string, string> LineValues { get; }

		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="order"></param>
		/// <param name="LineValues"></param>
		public OrderLinePostedMessageEventArgs(SOPOrderReturn order, Dictionary<string, string> LineValues)
		{
			this.Order = order;
			this.LineValues = LineValues;
		}
	}

	/// <summary>
	/// Aggregates up the values of a raised order and its lines.
	/// </summary>
	public class OrderRaisedMessageEventArgs : EventArgs
	{
		public Dictionary<string, string> OrderValues { get; }
		public List<Dictionary<string, string>> LineValues { get; }

		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="OrderValues"></param>
		/// <param name="LineValues"></param>
		public OrderRaisedMessageEventArgs(Dictionary<string, string> OrderValues, List<Dictionary<string, string>> LineValues)
		{
			this.OrderValues = OrderValues;
			this.LineValues = LineValues;
		}
	}
}
