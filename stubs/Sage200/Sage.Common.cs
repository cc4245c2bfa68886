// Stands in for Sage 200's Sage.Common: the system clock, and the session's named values (Sage.Common.Contexts).
using System;

namespace Sage.Common
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
        public static DateTime Today => DateTime.Today;
    }
}

namespace Sage.Common.Contexts
{
    /// <summary>Named values kept for the session.</summary>
    public class SessionContext
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _data = new System.Collections.Generic.Dictionary<string, object>();

        public static SessionContext Context { get; } = new SessionContext();

        public object GetData(string name) => _data.TryGetValue(name, out object value) ? value : null;
        public void SetData(string name, object value) => _data[name] = value;
    }
}
