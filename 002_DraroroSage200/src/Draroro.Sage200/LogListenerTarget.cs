/*
 * An NLog target that passes each log event it receives to subscribers of a static event.
 * EnsureInstalled adds one instance to the active logging configuration, with a rule for Info and
 * above. The subscription accessors swap the delegate with compare-exchange rather than a lock.
 * Write reads the delegate once per event.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using NLog.Targets;
using NLog;
using System;
using System.Threading;
using NLog.Config;

namespace Draroro.Sage200
{
    [Target("DraroroListener")]
    public sealed class LogListenerTarget : Target
    {
        private const string DefaultName = "DraroroListener";

        /// <summary>
        /// Serialises EnsureInstalled so that two threads cannot both pass the name check and each
        /// add a target.
        /// </summary>
        private static readonly object Sync = new object();
        private static Action<LogEventInfo> entryAppended;
        public static event Action<LogEventInfo> EntryLogged
        {
            add
            {
                Action<LogEventInfo> oldValue;
                Action<LogEventInfo> currentValue = entryAppended;
                do
                {
                    oldValue = currentValue;
                    Action<LogEventInfo> newValue = (Action<LogEventInfo>)Delegate.Combine(oldValue, value);
                    // If another thread changed the field between the read and the swap,
                    // CompareExchange returns that newer value, and the loop combines again so no
                    // subscriber is lost.
                    currentValue = Interlocked.CompareExchange(ref entryAppended, newValue, oldValue);
                }
                while (currentValue != oldValue);
            }
            remove
            {
                Action<LogEventInfo> oldValue;
                Action<LogEventInfo> currentValue = entryAppended;
                do
                {
                    oldValue = currentValue;
                    Action<LogEventInfo> newValue = (Action<LogEventInfo>)Delegate.Remove(oldValue, value);
                    currentValue = Interlocked.CompareExchange(ref entryAppended, newValue, oldValue);
                }
                while (currentValue != oldValue);
            }
        }

        public static void EnsureInstalled()
        {
            lock (Sync)
            {
                var config = LogManager.Configuration ?? new LoggingConfiguration();
                // The lookup by name makes repeated calls do nothing.
                if (config.FindTargetByName(DefaultName) != null)
                    return; // Already injected

                var target = new LogListenerTarget();
                target.Name = DefaultName;
                config.AddTarget(target);
                // "*" matches every logger, so events from any logger at Info or higher reach this
                // target, while Debug and Trace do not.
                config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, target));
                
                // NLog applies a changed configuration when it is assigned back.
                LogManager.Configuration = config;
            }
        }

        protected override void Write(LogEventInfo logEvent)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            var handler = entryAppended;
            if (handler != null) handler(logEvent);
        }
    }
}
