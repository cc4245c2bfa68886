using System;

namespace Draroro.Sage200.Models.MessageTypes
{
	/// <summary>
	/// Means to express "really do this", as a message, and receive a reply.
	/// A listener may answer "do not proceed", in which case the work
	/// needs to be undone before the work unit finalises.
	/// </summary>
	public abstract class CancellableMessage
	{
		/// <summary>
		/// Instigator of the message.
		/// </summary>
		public object Sender { get; set; }

		/// <summary>
		/// Arguments for this message
		/// </summary>
		public CancellableMessageEventArgs EventArgs { get; set; }

		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="Sender">Sender</param>
		/// <param name="e">Event args</param>
		public CancellableMessage(object Sender, CancellableMessageEventArgs e)
		{
			this.Sender = Sender;
			EventArgs = e;
		}
	}
}
