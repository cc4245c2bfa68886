namespace Draroro.Sage200.Forms
{
    /// <summary>The names NLog gives its log levels, as the log viewer compares entries' levels with them.</summary>
    public static class LogLevelName
    {
        public const string Trace = "Trace";
        public const string Debug = "Debug";
        public const string Info = "Info";
        public const string Warn = "Warn";
        public const string Error = "Error";
        public const string Fatal = "Fatal";
    }
}
