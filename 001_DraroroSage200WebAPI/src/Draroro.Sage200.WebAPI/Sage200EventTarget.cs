using NLog;
using NLog.Targets;
using NLog.Config;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.WebAPI {
	/// <summary>
	/// An NLog target that passes any log event carrying an Entity (+ optional Module, Key) log property
	/// to QUAVONEXEntityLogs.CreateEntry.
	/// </summary>
	[Target("Sage200EventTarget")]
	public sealed class Sage200EventTarget : TargetWithLayout {
		/// <summary>The Sage server name to log against.</summary>
		[RequiredParameter]
		public string Host { get; set; }

		public Sage200EventTarget() {
			Host = "localhost";
		}

		protected override void Write(LogEventInfo logEvent) {
			if ((logEvent.Properties.Count > 0) && logEvent.Properties.ContainsKey("Entity") && (logEvent.Properties["Entity"] != null)) {
				var module = logEvent.Properties.ContainsKey("Module") ? logEvent.Properties["Module"] : null;
				var entity = logEvent.Properties["Entity"];
				var key = logEvent.Properties.ContainsKey("Key") ? logEvent.Properties["Key"] : null;

				QUAVONEXEntityLogs.CreateEntry(module, entity, key, logEvent.Message);
			}
		}
	}
}
