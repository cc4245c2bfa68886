using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Web.Http;
using Sage.MMS.SAA.Client;

namespace Draroro.Sage200.WebAPI.Controllers {
	public partial class pluginsController {
		/// <summary>
		/// Signs in to Sage as the site's own account, unattended, as the plug-in's Connector does, connects
		/// to the first company and signs out: ok, the company, the time taken and the companies visible.
		/// </summary>
		[HttpGet, Route("probe")]
		public IHttpActionResult Probe() {
			if (!Allowed()) {
				return Unauthorized();
			}

			var watch = Stopwatch.StartNew();

			try {
				var source = SessionSourceEnum.SSE_AccountingSystemManager;
				SAAClientAPI.Logon(new LogonFlags { UnattendedMode = true }, source);

				try {
					var companies = SAAClientAPI.CompaniesGetAll();
					var first = companies.FirstOrDefault();

					if (first == null) {
						throw new ApplicationException("Sage signed in but shows this account no company");
					}

					SAAClientAPI.ConnectCompany(first.TenantID, first.CompanyNumber, source);
					SAAClientAPI.DisconnectCompany();

					return Ok(new { ok = true, company = first.CompanyName, milliseconds = watch.ElapsedMilliseconds, companies = companies.Select(c => c.CompanyName).ToList() });
				}
				finally {
					SAAClientAPI.Logoff();
				}
			}
			catch (Exception ex) {
				return Content(HttpStatusCode.InternalServerError, new { ok = false, milliseconds = watch.ElapsedMilliseconds, error = ex.ToString() });
			}
		}
	}
}
