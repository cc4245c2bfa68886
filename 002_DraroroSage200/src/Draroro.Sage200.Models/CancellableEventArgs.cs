using System;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// Event arguments that also give the opportunity to cancel the message
    /// </summary>
    public class CancellableMessageEventArgs : EventArgs
    {
        /// <summary>
        /// True to cancel the message
        /// </summary>
        public bool Cancel { get; set; }
    }
}
