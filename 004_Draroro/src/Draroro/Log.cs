/*
 * Static pass-through to one NLog logger; until Initialise runs, messages go only where NLog's
 * existing configuration sends them.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Draroro
{
    /// <summary>
    /// The products' log, written through NLog; Initialise adds a daily file in the given folder.
    /// </summary>
    public static class Log
    {
        private static readonly Logger Logger = LogManager.GetLogger("Draroro");

        public static void Initialise(string folder, bool tracing)
        {
            Directory.CreateDirectory(folder);
            // The existing configuration is extended rather than replaced, so targets set up
            // elsewhere keep working.
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            var file = new FileTarget("DraroroFile")
            {
                FileName = Path.Combine(folder, "${shortdate}.log"),
                Layout = "${longdate} : ${level:uppercase=true} : ${message}${onexception:${newline}${exception:format=tostring}}"
            };
            // Tracing lowers the minimum level from Info to Trace, so Debug messages reach the
            // file only when tracing is on.
            config.AddRule(tracing ? LogLevel.Trace : LogLevel.Info, LogLevel.Fatal, file);
            // Assigning the configuration back makes NLog apply the new rule.
            LogManager.Configuration = config;
        }

        public static void Debug(string message) => Logger.Debug(message);

        public static void Info(string message) => Logger.Info(message);

        public static void Warn(string message) => Logger.Warn(message);

        public static void Error(string message) => Logger.Error(message);

        /// <summary>
        /// NLog takes the exception first; the onexception layout then writes its full text after a
        /// newline.
        /// </summary>
        public static void Error(string message, Exception ex) => Logger.Error(ex, message);
    }
}
