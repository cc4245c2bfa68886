/*
 * Sets up three log files for one run in a time-stamped folder, and detaches them again on
 * Dispose. The constructor adds three file targets and their level rules to the global NLog
 * configuration. Until Dispose, every logger writes Debug and above to the full file, Error and
 * Fatal to the errors file, and Warn to the warnings file. Dispose flushes the logs, removes those
 * rules and targets, and closes the files.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;
using System;
using System.IO;

namespace Draroro.Sage200
{
    public sealed class RunLogFiles : IDisposable
    {
        private readonly string runID;
        private readonly FileTarget infoTarget;
        private readonly FileTarget errorTarget;
        private readonly FileTarget warningTarget;
        private bool disposed;

        public string FullFilename { get; private set; }
        public string ErrorFilename { get; private set; }
        public string WarningFilename { get; private set; }
        public string Folder { get; private set; }

        public RunLogFiles(string RunFolder)
        {
            // The tick count goes into the target names, so that targets from different instances
            // have different names in the shared configuration.
            runID = DateTime.Now.Ticks.ToString();
            var now = DateTime.Now;
            Folder = Path.Combine(RunFolder, now.Reverse());
            // The file name stamp runs down to milliseconds, and the three suffixes below are
            // added to it.
            var fileBase = Path.Combine(Folder, now.ToString("yyyy-MM-dd_HH-mm-ss-fff"));
            FullFilename = fileBase + "_full.txt";
            ErrorFilename = fileBase + "_errors.txt";
            WarningFilename = fileBase + "_warnings.txt";

            var config = LogManager.Configuration ?? new LoggingConfiguration();

            // Debug and above in one file
            infoTarget = CreateTarget($"RunInfo_{runID}", FullFilename);

            // Errors only in another
            errorTarget = CreateTarget($"RunError_{runID}", ErrorFilename);

            // Warn only in another
            warningTarget = CreateTarget($"RunWarn_{runID}", WarningFilename);

            // Attach
            config.AddTarget(infoTarget);
            config.AddTarget(errorTarget);
            config.AddTarget(warningTarget);

            config.AddRule(LogLevel.Debug, LogLevel.Fatal, infoTarget);
            config.AddRule(LogLevel.Error, LogLevel.Fatal, errorTarget);
            // The range from Warn to Warn gives this file warnings only.
            config.AddRule(LogLevel.Warn, LogLevel.Warn, warningTarget);

            LogManager.Configuration = config;
        }

        /// <summary>
        /// The path is stamped for this run, so the file only exists once the file target has
        /// written an Error or Fatal event to it.
        /// </summary>
        public bool HasErrors => File.Exists(ErrorFilename);

        private static FileTarget CreateTarget(string name, string filePath)
        {
            var t = new FileTarget(name)
            {
                FileName = filePath,
                Layout = "${longdate}|${level:uppercase=true}|${logger}|${message}"
            };
            t.KeepFileOpen = true;
            // KeepFileOpen holds the handle between writes. ConcurrentWrites set to false stops
            // coordination with other processes that write the same file.
            t.ConcurrentWrites = false;
            return t;
        }

        public void Dispose()
        {
            if (disposed)
                return;

            // The flag is set before the cleanup, so a second call returns at once even if the
            // first one threw.
            disposed = true;

            try
            {
                // Flush remaining buffered logs
                LogManager.Flush();

                var config = LogManager.Configuration;
                if (config != null)
                {
                    // Remove only the targets AND rules we created
                    foreach (var t in new[] { infoTarget, errorTarget, warningTarget })
                    {
                        // remove rules referencing this target
                        for (int i = config.LoggingRules.Count - 1; i >= 0; i--)
                        {
                            // A whole rule is removed if it lists this target, even if it lists
                            // other targets too. The loop runs backwards so that RemoveAt does not
                            // shift rules it has not yet checked.
                            if (config.LoggingRules[i].Targets.Contains(t))
                                config.LoggingRules.RemoveAt(i);
                        }

                        config.RemoveTarget(t.Name);
                    }

                    LogManager.Configuration = config;
                }
            }
            finally
            {
                // Dispose our targets (their FileStream inside must flush & close the file)
                infoTarget.Dispose();
                errorTarget.Dispose();
                warningTarget.Dispose();
            }
        }
    }
}
