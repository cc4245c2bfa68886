/*
 * Runs the end-to-end suites against a listed test company by calling this site's own company
 * routes in process. Each run's record is kept in a static map keyed case-insensitively by run id,
 * for the life of the process. RunTests checks access and the company, then builds the record and
 * a TestContext whose requests go through Invoke with the caller's Authorization header. It runs
 * dataset discovery and then each chosen suite in turn on the request thread, and answers the
 * finished record.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Draroro.Sage200.API.Testing;
using Draroro.Sage200.WebAPI.Models;
using Draroro.Sage200.WebAPI.Testing;

namespace Draroro.Sage200.WebAPI.Controllers {
	public partial class pluginsController {
		private static readonly ConcurrentDictionary<string, TestRunRecord> Runs = new ConcurrentDictionary<string, TestRunRecord>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The end-to-end test suites, one per coordinator family.</summary>
		[HttpGet, Route("tests")]
		public IHttpActionResult GetTests() {
			if (!Allowed()) {
				return Unauthorized();
			}

			return Ok(TestSuite.All.Select(s => new { s.Name, s.Description }));
		}

		/// <summary>Runs the suites (or the one named) on a test company through the company routes; answers the run record.</summary>
		[HttpPost, Route("tests")]
		public IHttpActionResult RunTests(string company, string confirm, string suite = null, string customer = null, string supplier = null,
			string item = null, string item2 = null, string warehouse = null, string warehouse2 = null, string bank = null, short? taxCode = null,
			string nominal = null, string costCentre = null, string department = null, string writeOffCategory = null) {
			if (!Allowed()) {
				return Unauthorized();
			}

			// Membership in TestCompanies ignores case, but confirm must match company exactly:
			// with company "Demo" listed as "demo", confirm "Demo" passes and confirm "demo" is
			// refused.
			if (!PluginHost.Settings.TestCompanies.Contains(company ?? "", StringComparer.OrdinalIgnoreCase) || (confirm != company)) {
				return Content(HttpStatusCode.BadRequest, new { Message = "The company must be listed in Plugins:TestCompanies and repeated in confirm." });
			}

			// A null or empty suite selects every suite; an unknown name selects none and gets
			// 404.
			var suites = TestSuite.All.Where(s => string.IsNullOrEmpty(suite) || string.Equals(s.Name, suite, StringComparison.OrdinalIgnoreCase)).ToList();

			if (suites.Count == 0) {
				return Content(HttpStatusCode.NotFound, new { Message = "No suite named '" + suite + "'." });
			}

			var record = new TestRunRecord { RunId = "run-" + Guid.NewGuid().ToString("N").Substring(0, 6), Company = company, StartedUtc = DateTime.UtcNow };
			record.Run.Dataset = new TestDataset {
				Customer = customer, Supplier = supplier, Item = item, Item2 = item2, Warehouse = warehouse, Warehouse2 = warehouse2, Bank = bank,
				TaxCode = taxCode, Nominal = nominal, NominalCostCentre = costCentre, NominalDepartment = department, WriteOffCategory = writeOffCategory
			};
			// The record is stored before the run starts, so GetTestRun returns this same object
			// while its steps are still being added.
			Runs[record.RunId] = record;

			var authorization = Request.Headers.Authorization;
			var root = new Uri(Request.RequestUri.GetLeftPart(UriPartial.Authority) + RequestContext.VirtualPathRoot.TrimEnd('/') + "/");
			var context = new TestContext(company, record.RunId, record.Run, (method, route, body) => Invoke(root, authorization, method, route, body), record.Log.Add);

			// Discovery's step is handed to every suite as the step their opening calls follow.
			TestStep dataset = new DatasetDiscovery().Run(context, null);

			foreach (var each in suites) {
				each.Run(context, dataset);
			}

			record.FinishedUtc = DateTime.UtcNow;
			return Ok(record);
		}

		/// <summary>The record of a run: its dataset, steps and log.</summary>
		[HttpGet, Route("tests/{runId}")]
		public IHttpActionResult GetTestRun(string runId) {
			if (!Allowed()) {
				return Unauthorized();
			}

			TestRunRecord record;
			return Runs.TryGetValue(runId, out record) ? (IHttpActionResult)Ok(record) : NotFound();
		}

		// One request to this site's own routes, in process, with the caller's authorization.
		private static TestResponse Invoke(Uri root, AuthenticationHeaderValue authorization, string method, string route, string body) {
			// Because root ends with a slash, a relative route such as "SalesOrders" lands beneath
			// the virtual root; a route starting with "/" would replace the root's path instead.
			var request = new HttpRequestMessage(new HttpMethod(method), new Uri(root, route));
			request.Headers.Authorization = authorization;

			if (body != null) {
				request.Content = new StringContent(body, Encoding.UTF8, "application/json");
			}

			var watch = Stopwatch.StartNew();

			// Passing false for disposeHandler keeps the shared DefaultServer alive after this
			// invoker is disposed. The send runs on a thread-pool task and is waited on, so the
			// action blocks until the response arrives.
			using (var invoker = new HttpMessageInvoker(GlobalConfiguration.DefaultServer, false))
			using (var response = Task.Run(() => invoker.SendAsync(request, CancellationToken.None)).Result) {
				// Only the response's own headers are copied, not content headers such as
				// Content-Type, and repeated values are joined with commas. Milliseconds is read
				// last in the initializer, so it includes reading the body.
				return new TestResponse {
					Status = (int)response.StatusCode,
					Body = response.Content == null ? null : response.Content.ReadAsStringAsync().Result,
					Headers = response.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value)),
					Milliseconds = watch.ElapsedMilliseconds
				};
			}
		}
	}
}
