/*
 * Temporarily attaches an in-memory NLog target to the global logging configuration, so code under
 * test can read back its formatted log lines. A factory method picks the minimum level. The
 * constructor registers the target and rule, and Dispose removes both, so a capture is meant to
 * live in a using block.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;

namespace Draroro.Sage200.Harness
{
    public sealed class LogCapture : IDisposable
    {
        private readonly LoggingConfiguration oldConfig;
        private readonly MemoryTarget target;
        private readonly LoggingRule rule;

        private LogCapture(LogLevel minLevel)
        {
            oldConfig = LogManager.Configuration;
            // With no configuration yet, an empty one is installed so the rule below has a
            // configuration to join.
            if (oldConfig == null)
            {
                oldConfig = new LoggingConfiguration();
                LogManager.Configuration = oldConfig;
            }

            // The GUID suffix keeps target names distinct when captures overlap, since Dispose
            // removes the target by name.
            target = new MemoryTarget("harness-mem-" + Guid.NewGuid().ToString("N")) { Layout = "${level:uppercase=true}|${logger}|${message}" };
            oldConfig.AddTarget(target);

            rule = new LoggingRule("*", minLevel, target);
            oldConfig.LoggingRules.Add(rule);
            LogManager.ReconfigExistingLoggers();
        }

        public static LogCapture Errors() => new LogCapture(LogLevel.Error);
        public static LogCapture All() => new LogCapture(LogLevel.Trace);

        public IList<string> Lines => target.Logs;

        public void Dispose()
        {
            oldConfig.LoggingRules.Remove(rule);
            oldConfig.RemoveTarget(target.Name);
            LogManager.ReconfigExistingLoggers();
        }
    }
}
