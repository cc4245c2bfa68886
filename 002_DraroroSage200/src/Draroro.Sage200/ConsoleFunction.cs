using System;
using System.Linq;

namespace Draroro.Sage200
{
	/// <summary>
	/// Base class for defining a Console function for Draroro Automation.
	/// Inheriting from this class will mean that your function is bootstrapped with the correct output logging,
	/// and all results will be emailed to you via the Basic Settings, if specified.
	/// </summary>
	public abstract class ConsoleFunction
	{
        /// <summary>
        /// Start being executed immediately
        /// Arguments are passed from the command line.
        /// Use the logging only functions of Draroro to do logging / console output.
        /// Don't use the .NET Console.Write functions.
        /// This is going to be executed in a STAILED context for Sage200. 
        /// So don't try multithreading as normal, as you won't be able to share context.
        /// </summary>
		/// <param name="Arguments">Command line arguments passed in.</param>
		public abstract void Start(string[] Arguments);

        /// <summary>
        /// Gets the name displayed by automation functions.
        /// Don't need to be unique, but should be.
        /// </summary>
		public virtual string DisplayName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Optionally gets a semi-colon separated list of email addresses to send to.
        /// </summary>
        public virtual string ErrorEmailAddresses
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// If there are no errors, the function wants to email a notification to the user.
        /// </summary>
        public virtual bool AlwaysSendEmail
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Handles emailing off results on their own. The attachment is still included, but the body will be different.
        /// </summary>
        public virtual bool SuppressResultsEmail
        {
            get
            {
                return false;
            }
        }
	}
}
