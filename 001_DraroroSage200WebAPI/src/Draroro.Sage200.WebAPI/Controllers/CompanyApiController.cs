using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Draroro.Sage200.API.Common;
using Draroro.Sage200.API.Coordinators;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>
	/// The plug-in's coordinators under the company routes: every action names its {company}, runs on the
	/// Sage session the plug-in's Connector holds for it (signed on, licence checked) and answers a refused
	/// request (ApiException) with its HTTP status.
	/// </summary>
	[Authorize]
	[CompanySession]
	public abstract class CompanyApiController : ApiController {
		protected IHttpActionResult Answer<T>(Func<T> job) {
			try {
				return Ok(job());
			}
			catch (ApiException ex) {
				return Content(ex.StatusCode, new { Message = ex.Message });
			}
		}

		protected IHttpActionResult Answer(Action job) {
			return Answer(() => { job(); return "OK"; });
		}
	}

	/// <summary>Connects the action's {company} through Connector.GetConnection before the action runs.</summary>
	public class CompanySessionAttribute : ActionFilterAttribute {
		public override void OnActionExecuting(HttpActionContext actionContext) {
			object company;
			actionContext.ActionArguments.TryGetValue("company", out company);
			Connector.GetConnection(company as string);
		}
	}
}
