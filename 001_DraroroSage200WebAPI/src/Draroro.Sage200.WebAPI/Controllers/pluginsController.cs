using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Draroro.Sage200.WebAPI.Models;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>
	/// The host's own endpoints (Setup's SiteProbe calls them): the plugin status and the Sage sign-in probe.
	/// Open to the Plugins:RefreshKey sent as the X-Plugins-Key header, or to a bearer token.
	/// </summary>
	[RoutePrefix("v1/host/plugins")]
	public partial class pluginsController : ApiController {
		public const string KeyHeader = "X-Plugins-Key";

		/// <summary>The plugins loaded, where from, and the authorisation and Sage assembly state.</summary>
		[HttpGet, Route("")]
		public IHttpActionResult Get() {
			if (!Allowed()) {
				return Unauthorized();
			}

			return Ok(PluginHost.GetStatus());
		}

		/// <summary>
		/// The refresh: when the plugin folder differs from the plugins loaded, or force is set, brings bin's Plugins:HostBinSync
		/// files up to the plugin's and recycles the site so that the new generation loads. Only while the endpoint is on.
		/// </summary>
		[HttpPost, Route("refresh")]
		public IHttpActionResult Refresh(bool force = false) {
			if (string.IsNullOrEmpty(PluginHost.Settings.RefreshKey)) {
				return NotFound();
			}

			if (!Allowed()) {
				return Unauthorized();
			}

			return Ok(PluginHost.Check(force));
		}

		private bool Allowed() {
			if ((User != null) && User.Identity.IsAuthenticated) {
				return true;
			}

			string key = PluginHost.Settings.RefreshKey;
			IEnumerable<string> sent;
			return !string.IsNullOrEmpty(key) && Request.Headers.TryGetValues(KeyHeader, out sent) && sent.Contains(key);
		}
	}
}
