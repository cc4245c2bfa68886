using System;
using System.Collections.Generic;
using Draroro.Sage200.API.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Draroro.Sage200.WebAPI.Testing {
	/// <summary>
	/// One suite of the /tests run: its steps call the company routes through the TestContext; every step
	/// depends on step 1 (the dataset) and on the steps whose documents it works on.
	/// </summary>
	public abstract class TestSuite : ITestSuite {
		public static readonly IList<TestSuite> All = new TestSuite[] { new SalesSuite(), new PurchaseSuite(), new LedgerSuite(), new StockSuite() };

		public abstract string Name { get; }
		public abstract string Description { get; }

		public TestStep Run(TestContext context, TestStep dataset) {
			context.BeginSuite(this);
			return Steps(context, dataset);
		}

		protected abstract TestStep Steps(TestContext context, TestStep dataset);

		/// <summary>A step of one call on a company route (Companies/{company}/..., or a v1/... route as it stands) that must succeed; its answer (JSON) is handed to check.</summary>
		protected static TestStep Call(TestContext context, string name, string method, string route, object body, Action<JToken> check, params TestStep[] dependsOn) {
			return context.Step(name, step => {
				string json = body == null ? null : JsonConvert.SerializeObject(body);
				bool own = route.StartsWith("v1/");
				TestResponse response = own ? context.Invoke(method, route, json) : context.Api(method, route, json);
				step.Record(method, own ? route : "Companies/" + context.Company + "/" + route, json, response);
				step.Assert(response.IsSuccess, method + " " + route + " succeeds");
				check?.Invoke(string.IsNullOrEmpty(response.Body) ? null : JToken.Parse(response.Body));
			}, dependsOn);
		}
	}

	/// <summary>What GET tests/{runId} shows: the run's dataset and steps, and its log.</summary>
	public class TestRunRecord {
		public string RunId { get; set; }
		public string Company { get; set; }
		public DateTime StartedUtc { get; set; }
		public DateTime? FinishedUtc { get; set; }
		public TestRun Run { get; } = new TestRun();
		public List<string> Log { get; } = new List<string>();
	}
}
