using System;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// Eventargs to raise to alert subscribers when the delivery of a message
    /// to a console function, or the call to a console function subscription
    /// failed.
    /// </summary>
    public class MessageFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the original event args as passed through the Message-Tunnel
        /// </summary>
        public EventArgs OriginalArgs { get; private set; }

        /// <summary>
        /// Gets the exception that caused the failure
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Creates a new instance of the MessageFailedEventArgs class
        /// </summary>
        /// <param name="OriginalArgs"></param>
        /// <param name="Exception"></param>
        public MessageFailedEventArgs(EventArgs OriginalArgs, Exception Exception)
        {
            this.OriginalArgs = OriginalArgs;
            this.Exception = Exception;
        }
    }
}
