using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Draroro.Sage200.API.Testing;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>
    /// The fixture is shared by every test in this class, so the site, its logs, its run records
    /// and the company database are shared too.
    /// </summary>
    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture _site;

        public SiteTests(SiteFixture site)
        {
            _site = site;
        }

        private HttpResponseMessage Send(HttpMethod method, string path, string key = null, string token = null, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (key != null) request.Headers.Add("X-Plugins-Key", key);
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Blocks on the async call, because these facts are synchronous.
            return _site.Http.SendAsync(request).Result;
        }

        private static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Any test that calls this also fails if the keyed host route does not answer 200.
        /// </summary>
        private JObject Status()
        {
            var response = Send(HttpMethod.Get, "v1/host/plugins", SiteFixture.Key);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(Body(response));
        }

        [Fact]
        public void HostPluginsReportsThePluginLoadedFromBinPluginsOnlyWithTheKey()
        {
            // Both a missing key and a wrong key must give 401, not 404, so the route exists but
            // is guarded.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "v1/host/plugins").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "v1/host/plugins", "wrong").StatusCode);

            var status = Status();
            Assert.Equal("Bin", (string)status["Source"]);
            Assert.Contains("Draroro.Sage200.WebAPI.Tests", status["Loaded"].Select(p => (string)p["Name"]));
            Assert.NotNull(status["Sage"]["Consistency"]);
        }

        [Fact]
        public void SweepSubscribesThePluginsMessageRegistrationsAndLogsToTheSiteLogs()
        {
            // A request is made first so the site has handled at least one call before its log is
            // read.
            Status();
            // The log file is named by local date as yyyy-MM-dd, so a run that crosses midnight
            // reads the new day's file.
            string log = File.ReadAllText(Path.Combine(_site.Site, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("Subscribed to 'Draroro.Sage200.WebAPI.Tests.Subscriber'", log);
        }

        [Fact]
        public void DisabledAndBrokenControllersAreLeftOutOfRouting()
        {
            // These give 404 rather than 401 because the controllers are absent from routing, not
            // merely locked.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "v1/acme/hidden").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "v1/acme/broken/1").StatusCode);

            var status = Status();
            Assert.Contains("Draroro.Sage200.WebAPI.Tests.hiddenController", status["DisabledControllers"].Select(d => (string)d["Type"]));
            Assert.Contains(status["Warnings"].Select(w => (string)w), w => w.Contains("brokenController left out"));
        }

        private string Token()
        {
            var granted = _site.Http.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string> {
                { "grant_type", "password" }, { "username", SiteFixture.User }, { "password", SiteFixture.Password } })).Result;
            Assert.Equal(HttpStatusCode.OK, granted.StatusCode);
            return (string)JObject.Parse(Body(granted))["access_token"];
        }

        [Fact]
        public void ThePlugInIsLoadedFromBinPluginsAndTheProbeSignsInToTheFirstCompany()
        {
            Assert.Contains("Draroro.Sage200.API", Status()["Loaded"].Select(p => (string)p["Name"]));

            var probe = Send(HttpMethod.Get, "v1/host/plugins/probe", SiteFixture.Key);
            Assert.Equal(HttpStatusCode.OK, probe.StatusCode);
            Assert.Equal("Acme", (string)JObject.Parse(Body(probe))["company"]);
        }

        [Fact]
        public void CompanyRoutesAnswer401WithoutATokenAndTheLicenceRefusalWithOne()
        {
            var order = "{\"Customer\":\"CUS001\",\"Lines\":[{\"ItemCode\":\"WIDGET\",\"Quantity\":1}]}";
            // Without a token the call is refused with 401 before any licence check can run.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Post, "Companies/Acme/SalesOrders", content: new StringContent(order, Encoding.UTF8, "application/json")).StatusCode);

            var refused = Send(HttpMethod.Post, "Companies/Acme/SalesOrders", token: Token(), content: new StringContent(order, Encoding.UTF8, "application/json"));
            // The licence refusal comes back as 500, with the licence message in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("You have not licensed this module", Body(refused));
        }

        [Fact]
        public void TestsRunOnTheCompanyStopsAtStep1OnTheLicenceAndKeepsItsRecord()
        {
            var suites = JArray.Parse(Body(Send(HttpMethod.Get, "v1/host/plugins/tests", SiteFixture.Key)));
            Assert.Equal(new[] { "sales", "purchases", "ledger", "stock" }, suites.Select(s => (string)s["Name"]));
            // A confirm value that differs from the company only in case, "acme" against "Acme",
            // is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "v1/host/plugins/tests?company=Acme&confirm=acme", SiteFixture.Key).StatusCode);

            var ran = Send(HttpMethod.Post, "v1/host/plugins/tests?company=Acme&confirm=Acme&suite=sales", SiteFixture.Key);
            Assert.Equal(HttpStatusCode.OK, ran.StatusCode);
            var run = JObject.Parse(Body(ran));
            var steps = run["Run"]["Steps"].ToList();
            Assert.Equal("Discover dataset", (string)steps[0]["Name"]);
            // Outcome is serialized as an integer, so it is read as int before the cast to the
            // enum.
            Assert.Equal(TestOutcome.FAIL, (TestOutcome)(int)steps[0]["Outcome"]);
            Assert.Contains("You have not licensed this module", (string)steps[0]["Message"]);
            // After step 1 fails, all 10 later steps are skipped, so the sales suite has 11 steps
            // in all.
            Assert.Equal(10, steps.Skip(1).Count(s => (TestOutcome)(int)s["Outcome"] == TestOutcome.SKIPPED));

            var record = Send(HttpMethod.Get, "v1/host/plugins/tests/" + run["RunId"], SiteFixture.Key);
            // The stored record fetched by RunId must match the run response exactly, field for
            // field.
            Assert.Equal(run.ToString(), JObject.Parse(Body(record)).ToString());
        }

        [Fact]
        public void TokenFromOAuthTokenOpensAuthorizedControllers()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "v1/acme/ping").StatusCode);

            var wrong = _site.Http.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string> {
                { "grant_type", "password" }, { "username", SiteFixture.User }, { "password", "nope" } })).Result;
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);

            var granted = _site.Http.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string> {
                { "grant_type", "password" }, { "username", SiteFixture.User }, { "password", SiteFixture.Password } })).Result;
            Assert.Equal(HttpStatusCode.OK, granted.StatusCode);
            string token = (string)JObject.Parse(Body(granted))["access_token"];

            var ping = Send(HttpMethod.Get, "v1/acme/ping", token: token);
            Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
            // The body is a JSON string, so the quotes are part of it, and the company comes back
            // in the route's lower case.
            Assert.Equal("\"acme\"", Body(ping));
            // Changing even one character of the token must bring back 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "v1/acme/ping", token: token + "x").StatusCode);
        }

        [Fact]
        public void AuthDisableForSwitchesAuthorizeOffForTheNamedController()
        {
            // No token is sent, yet the call must succeed because Authorize is switched off for
            // this controller.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "v1/acme/open").StatusCode);

            var decision = Status()["Auth"]["Controllers"].Single(c => (string)c["Type"] == "Draroro.Sage200.WebAPI.Tests.openController");
            Assert.Equal("DisableFor", (string)decision["Reason"]);
        }

        [Fact]
        public void NakedBodyBindsTheRawRequestBody()
        {
            var echo = Send(HttpMethod.Post, "v1/acme/echo", content: new StringContent("<raw> \"text\"", Encoding.UTF8, "text/plain"));
            Assert.Equal(HttpStatusCode.OK, echo.StatusCode);
            // The raw text comes back as a JSON string, and JToken.Parse unwraps it to compare it
            // with what was sent.
            Assert.Equal("<raw> \"text\"", (string)JToken.Parse(Body(echo)));
        }

        [Fact]
        public void EntityLogEventsAreWrittenToTheCompanysQuavonexEntityLog()
        {
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "v1/Acme/entitylog/42").StatusCode);

            using (var db = new SqliteConnection("Data Source=" + Path.Combine(_site.SageData, "Acme.db")))
            using (var command = db.CreateCommand())
            {
                db.Open();
                command.CommandText = "SELECT Module, Entity, EntityKey, Message FROM QUAVONEXEntityLog";
                using (var row = command.ExecuteReader())
                {
                    // Only the first row is compared, so any earlier row in the table would make
                    // this fail.
                    Assert.True(row.Read());
                    Assert.Equal("SOP|SOPOrder|42|order 42 created", row.GetString(0) + "|" + row.GetString(1) + "|" + row.GetInt64(2) + "|" + row.GetString(3));
                }
            }
        }

        [Fact]
        public void SwaggerDocumentListsTheRoutesAndTheTokenEndpoint()
        {
            var doc = JObject.Parse(Body(Send(HttpMethod.Get, "swagger/docs/v1")));
            var paths = ((JObject)doc["paths"]).Properties().Select(p => p.Name).ToList();
            Assert.Contains("/oauth/token", paths);
            Assert.Contains("/v1/{company}/ping", paths);
            Assert.Contains("/Companies/{company}/SalesOrders/{documentNo}/Post", paths);
            Assert.Contains("/v1/{company}/stock/{id}", paths);
            Assert.Contains("/v1/host/plugins/tests/{runId}", paths);
            // The key header must be listed as a parameter of the host route in the swagger
            // document.
            Assert.Contains(doc["paths"]["/v1/host/plugins"]["get"]["parameters"], p => (string)p["name"] == "X-Plugins-Key");
        }
    }
}
