using System;

namespace Draroro.Sage200.Models.MessageTypes
{
	/// <summary>
	/// Abstraction for messages in general. The most general has a source, and has had something happen to it
	/// which needs to be registered.
	/// </summary>
	public abstract class Message
	{
		/// <summary>
		/// The source for the message - could well be the response.
		/// </summary>
		public object Sender { get; set; }

		/// <summary>
		/// Arguments for this message
		/// </summary>
		public EventArgs EventArgs { get; set; }

		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="Sender">Sender</param>
		/// <param name="e">Event Args</param>
		public Message(object Sender, EventArgs e)
		{
			this.Sender = Sender;
			EventArgs = e;
		}
	}
}
