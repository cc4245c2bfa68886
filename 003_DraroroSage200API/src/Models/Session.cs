/*
 * Holds a session's id, data context and per-session settings, with an expiry fixed relative to
 * when the object was created.
 */
using Sage.Accounting.DataModel;

using System;

namespace Draroro.Sage200.API.Common
{
	public class Session
	{
        public String SessionID { get; private set; }
		public DateTime Started { get; private set; }
		/// <summary>
		/// Computed on each read as 30 seconds after Started, in UTC; nothing here extends it.
		/// </summary>
		public DateTime Expires { get { return Started.AddSeconds(30); } }
		public DataContext Context { get; private set; }
		public string CompanyName { get; internal set; }
		public string LogRoot { get; internal set; }
        public bool TracingEnabled { get; internal set; }


		public Session(string SessionID, DataContext Context)
		{
			Started = DateTime.UtcNow;
            this.SessionID = SessionID;
			this.Context = Context;
		}

	}

}
