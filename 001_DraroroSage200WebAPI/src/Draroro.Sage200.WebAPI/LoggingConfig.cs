/*
 * Builds the NLog configuration in code and installs it for the whole process. Events are routed
 * by the LogRoot MDLC value. When it is set, Debug-and-above events go to day files under WebAPI
 * and [Full] below that root, and Trace events go to [Trace] when the Trace item renders as True.
 * When it is empty, Info and above go to the host's own Logs folder. Separately, every logger's
 * Info-and-above events also reach the entity event target. Register should run once at start-up,
 * because it also registers the custom target and the cleanlogger renderer that the layouts name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.LayoutRenderers;
using NLog.Targets;

namespace Draroro.Sage200.WebAPI
{
    // The NLog configuration of this host: file targets chosen by ${mdlc:item=LogRoot},
    // plus the Sage entity event target.
    public class LoggingConfig
    {
        // ${cleanlogger} strips the C# compiler's closure-class suffixes (for example
        // "RunSuite+<>c__DisplayClass21_0+<>c") from logger names.
        private const string SharedLayout = "${time:universalTime=true}::${cleanlogger}|${message}";

        public static void Register()
        {
            // The definition lets NLog resolve the target by name, and it must be registered
            // before any configuration refers to it.
            ConfigurationItemFactory.Default.Targets.RegisterDefinition("Sage200EventTarget", typeof(Sage200EventTarget));

            // A null logger name renders as empty, and names without a "+<>c" suffix pass through
            // unchanged.
            LayoutRenderer.Register("cleanlogger", evt =>
                Regex.Replace(evt.LoggerName ?? "", @"\+<>c(__DisplayClass\d+_\d+)?(\+.*)?$", ""));

            // Event timestamps come from a cached UTC clock, so the ${shortdate} file names roll
            // over on UTC days.
            NLog.Time.TimeSource.Current = new NLog.Time.FastUtcTimeSource();

            var config = new LoggingConfiguration();
            const string root = "${mdlc:item=LogRoot}";
            // The quoted layout renders per event inside the condition, so this is true only when
            // the current logical context carries a LogRoot.
            var plugins = "length('" + root + "') > 0";
            // ApplicationPhysicalPath is null outside ASP.NET hosting; the AppDomain base
            // directory is then used instead.
            var hostLogs = Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, "Logs");

            // Events with a LogRoot: <LogRoot>/WebAPI/<day>.log
            var webApi = SharedFile("WebAPI", root + "/WebAPI/${shortdate}.log");
            config.AddTarget(webApi);
            config.LoggingRules.Add(Rule(webApi, LogLevel.Debug, LogLevel.Fatal, plugins));

            // All events with a LogRoot: <LogRoot>/[Full]/<day>.log
            var everything = SharedFile("SystemWide", root + "/[Full]/${shortdate}.log");
            config.AddTarget(everything);
            config.LoggingRules.Add(Rule(everything, LogLevel.Debug, LogLevel.Fatal, plugins));

            // Trace output (enabled with the "Trace" MDLC item): <LogRoot>/[Trace]/<day>.log
            var tracing = SharedFile("Tracing", root + "/[Trace]/${shortdate}.log");
            config.AddTarget(tracing);
            // Only Trace level passes this rule, and only when LogRoot is set and the Trace item
            // renders exactly as True.
            config.LoggingRules.Add(Rule(tracing, LogLevel.Trace, LogLevel.Trace, plugins + " and '${mdlc:item=Trace}' == 'True'"));

            // Events without a LogRoot: the host's own Logs folder.
            var host = SharedFile("Site", Path.Combine(hostLogs, "${shortdate}.log"));
            host.Layout = "${longdate}|${level:uppercase=true}|${cleanlogger}|${message}";
            config.AddTarget(host);
            // This is the complement of the plugin condition, so an event lands either under its
            // LogRoot or here, never both.
            config.LoggingRules.Add(Rule(host, LogLevel.Info, LogLevel.Fatal, "length('" + root + "') == 0"));

            var sage = new Sage200EventTarget { Name = "Sage200Target", Host = "localhost" };
            config.AddTarget(sage);
            // This rule has no filter, so an event is sent here whatever its LogRoot.
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, sage));

            // The configuration is assigned last, so it activates with every target and rule
            // already in place.
            LogManager.Configuration = config;
        }

        private static FileTarget SharedFile(string name, string fileName)
        {
            // ConcurrentWrites with KeepFileOpen lets several writers share one day file, and
            // CreateDirs creates the LogRoot subfolders on first write.
            return new FileTarget(name)
            {
                FileName = fileName,
                Layout = SharedLayout,
                KeepFileOpen = true,
                ConcurrentWrites = true,
                CreateDirs = true
            };
        }

        private static LoggingRule Rule(Target target, LogLevel min, LogLevel max, string condition)
        {
            var rule = new LoggingRule("*", min, max, target);
            // The filter drops events for which the condition is false and leaves the rest to the
            // rule. For example, with the plugin condition an event whose LogRoot is empty gives
            // not(false) = true, so it is ignored.
            rule.Filters.Add(new ConditionBasedFilter
            {
                Condition = NLog.Conditions.ConditionParser.ParseExpression("not (" + condition + ")"),
                Action = FilterResult.Ignore
            });
            return rule;
        }
    }
}
