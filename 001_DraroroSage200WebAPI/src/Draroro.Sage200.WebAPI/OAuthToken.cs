using System;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Security;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI {
	/// <summary>
	/// POST /oauth/token (grant_type=password): what the OAuthAuthorization OWIN middleware served.
	/// Checks the name and password against the AspNetUsers table of the AuthDbContext connection and
	/// answers a bearer token. Hidden from ApiExplorer: AuthTokenOperation documents it.
	/// </summary>
	[AllowAnonymous]
	[ApiExplorerSettings(IgnoreApi = true)]
	public class OAuthTokenController : ApiController {
		private static readonly TimeSpan Lifetime = TimeSpan.FromDays(14);

		[HttpPost, Route("oauth/token")]
		public IHttpActionResult Post([FromBody] FormDataCollection form) {
			if ((form == null) || (form.Get("grant_type") != "password")) {
				return Content(HttpStatusCode.BadRequest, new { error = "unsupported_grant_type" });
			}

			string userName = form.Get("username") ?? "";

			if (!IdentityPasswordHasher.Verify(PasswordHash(userName) ?? "", form.Get("password") ?? "")) {
				return Content(HttpStatusCode.BadRequest, new { error = "invalid_grant", error_description = "The user name or password is incorrect." });
			}

			return Ok(new OAuthTokenResponse {
				AccessToken = BearerTokenHandler.Issue(userName, DateTime.UtcNow.Add(Lifetime)),
				TokenType = "bearer",
				ExpiresIn = (long)Lifetime.TotalSeconds
			});
		}

		private static string PasswordHash(string userName) {
			var settings = ConfigurationManager.ConnectionStrings["AuthDbContext"];
			var factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName);

			using (var connection = factory.CreateConnection()) {
				connection.ConnectionString = settings.ConnectionString;
				connection.Open();

				using (var command = connection.CreateCommand()) {
					command.CommandText = "SELECT PasswordHash FROM AspNetUsers WHERE UserName = @name";
					var name = command.CreateParameter();
					name.ParameterName = "@name";
					name.Value = userName;
					command.Parameters.Add(name);
					return command.ExecuteScalar() as string;
				}
			}
		}
	}

	/// <summary>
	/// What the OAuthBearerAuthentication OWIN middleware did: a request carrying "Authorization: Bearer &lt;token&gt;"
	/// with a token from /oauth/token runs as that user, so [Authorize] lets it through.
	/// </summary>
	public class BearerTokenHandler : DelegatingHandler {
		private const string Purpose = "Draroro.Sage200.WebAPI bearer token";

		public static string Issue(string userName, DateTime expiresUtc) {
			var ticket = Encoding.UTF8.GetBytes(expiresUtc.Ticks + "|" + userName);
			return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(ticket, Purpose));
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
			var authorization = request.Headers.Authorization;

			if ((authorization != null) && string.Equals(authorization.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase)) {
				string userName = Read(authorization.Parameter);

				if (userName != null) {
					request.GetRequestContext().Principal = new GenericPrincipal(new GenericIdentity(userName, "Bearer"), new string[0]);
				}
			}

			return base.SendAsync(request, cancellationToken);
		}

		// The user name of a token that is genuine and not expired, else null.
		private static string Read(string token) {
			try {
				var ticket = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(token ?? ""), Purpose)).Split(new[] { '|' }, 2);
				return new DateTime(long.Parse(ticket[0]), DateTimeKind.Utc) > DateTime.UtcNow ? ticket[1] : null;
			}
			catch (Exception) {
				return null;
			}
		}
	}
}
