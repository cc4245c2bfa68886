// Stands in for Sage 200's logging (Sage.Common.Logging): a logger per class, writing its lines through
// System.Diagnostics.Trace with the level and the class name.
using System;
using System.Diagnostics;

namespace Sage.Common.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception = null);
    }

    public static class LoggingManager
    {
        /// <summary>A logger named after the class that asks for it.</summary>
        public static ILogger GetLoggerForCurrentType() => new TraceLogger(new StackFrame(1).GetMethod().DeclaringType?.FullName);

        private sealed class TraceLogger : ILogger
        {
            private readonly string name;

            public TraceLogger(string name) { this.name = name; }

            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Warn(string message) => Write("WARN", message);
            public void Error(string message, Exception exception = null) => Write("ERROR", message + (exception == null ? "" : " - " + exception));

            private void Write(string level, string message) => Trace.WriteLine(DateTime.Now.ToString("s") + " " + level + " " + name + ": " + message);
        }
    }
}
