using System;
using System.Linq;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// subscription that is not from a data object
    /// </summary>
    public class MessageSubscription
    {
        /// <summary>
        /// Gets the Type argument for the subscription
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Gets the method that will be called when a message occurs that the
        /// subscriber is interested in.
        /// </summary>
        public Delegate Method { get; private set; }

        /// <summary>
        /// Gets the priority set against the subscription
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Creates a new instance of the MessageSubscription class
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="Method"></param>
        /// <param name="Priority"></param>
        public MessageSubscription(Type Type, Delegate Method, int Priority)
        {
            this.Type = Type;
            this.Method = Method;
            this.Priority = Priority;
        }
    }
}
