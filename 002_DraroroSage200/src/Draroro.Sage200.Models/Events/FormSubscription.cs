using System;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// a subscription when the message was raised by a form
    /// </summary>
    public class FormSubscription
    {
        private Type type;
        private Delegate method;

        /// <summary>
        /// Creates a new instance of the FormSubscription class
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="Method"></param>
        public FormSubscription(Type Type, Delegate Method)
        {
            type = Type;
            method = Method;
        }

        /// <summary>
        /// the type
        /// </summary>
        public Type Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// The method that will be  called
        /// </summary>
        public Delegate Method
        {
            get
            {
                return method;
            }
        }
    }
}
