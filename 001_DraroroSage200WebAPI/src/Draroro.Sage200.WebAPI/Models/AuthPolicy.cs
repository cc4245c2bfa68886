using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http.Controllers;

// Authorisation settings read from appSettings:
//
//   Auth:Enabled     anything that does not parse as "false" enables enforcement.
//   Auth:EnableFor   ";"- or ","-separated patterns.
//   Auth:DisableFor  same format.
namespace Draroro.Sage200.WebAPI.Models {
	public sealed class AuthSettings {
		public bool Enabled { get; private set; }
		public string[] EnableFor { get; private set; }
		public string[] DisableFor { get; private set; }

		// true when nothing is configured.
		public bool IsDefault {
			get { return Enabled && EnableFor.Length == 0 && DisableFor.Length == 0; }
		}

		public static AuthSettings Load() {
			var settings = ConfigurationManager.AppSettings;
			var configured = (settings["Auth:Enabled"] ?? string.Empty).Trim();

			bool enabled;

			return new AuthSettings {
				// anything that does not parse as "false" keeps enforcement on.
				Enabled = !bool.TryParse(configured, out enabled) || enabled,
				EnableFor = Split(settings["Auth:EnableFor"]),
				DisableFor = Split(settings["Auth:DisableFor"]),
			};
		}

		private static string[] Split(string value) {
			return (value ?? string.Empty)
				.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Trim())
				.Where(x => x.Length > 0)
				.ToArray();
		}
	}

	public sealed class AuthDecision {
		public string Type { get; set; }
		public string Assembly { get; set; }
		public bool Enforced { get; set; }

		// which branch of the precedence decided.
		public string Reason { get; set; }
	}

	public sealed class AuthStatus {
		public bool Enabled { get; set; }
		public string[] EnableFor { get; set; }
		public string[] DisableFor { get; set; }
		public List<AuthDecision> Controllers { get; set; }
	}
}
