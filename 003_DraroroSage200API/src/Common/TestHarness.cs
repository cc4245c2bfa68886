/*
 * Runs API test steps against one company and records each outcome into a shared run. A caller
 * builds a TestContext with a request delegate and a logger, calls BeginSuite, then wraps each
 * check in Step. Each step's body sends requests through Api or Invoke and records them on the
 * TestStep it receives. Step appends every step to Run.Steps before running it and numbers it from
 * that list. It turns exceptions into FAIL and unmet prerequisites into SKIPPED instead of
 * stopping the run. TestDataset carries keys found at runtime between suites, and TestResponse
 * wraps the status, body and headers the delegate returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Sage.Accounting.DataModel;

namespace Draroro.Sage200.API.Testing
{
    #region Run Context

    public class TestContext
    {

        /// <summary>
        /// Performs the actual request from the method, the route and the JSON body (null when
        /// there is none); every Api and Invoke call goes through it.
        /// </summary>
        private readonly Func<string, string, string, TestResponse> invoker;
        private readonly Action<string> logger;
        /// <summary>
        /// Set by BeginSuite and stamped on each step created afterwards; steps made before any
        /// BeginSuite get a null Suite.
        /// </summary>
        private string suiteName;

        public string Company { get; private set; }
        public string RunId { get; private set; }
        public TestRun Run { get; private set; }
        /// <summary>
        /// Reads through Run, so it throws if the context was built with a null run.
        /// </summary>
        public TestDataset Dataset { get { return Run.Dataset; } }

        /// <summary>Unique per-run reference string, e.g. TTK-2f3a9c-demo_crud_customers.</summary>
        public string Reference(string suffix)
        {
            // Keeps only the text after the last hyphen: RunId "a-b-c" gives the tag "c", while a
            // RunId with no hyphen is used whole.
            string runTag = RunId.Contains("-") ? RunId.Substring(RunId.LastIndexOf('-') + 1) : RunId;
            return "TTK-" + runTag + "-" + suffix;
        }

        public TestContext(string company, string runId, TestRun run,
                           Func<string, string, string, TestResponse> invoker, Action<string> logger)
        {
            Company = company;
            RunId = runId;
            Run = run;
            this.invoker = invoker;
            this.logger = logger;
        }

        public void BeginSuite(ITestSuite suite)
        {
            suiteName = suite.Name;
            Log("=== Suite: " + suite.Name + " — " + suite.Description);
        }

        public TestResponse Invoke(string method, string route, string jsonBody = null)
        {
            return invoker(method, route, jsonBody);
        }

        /// <summary>Build the Companies/{CompanyNo}/… route automatically.</summary>
        public TestResponse Api(string method, string companyRoute, string jsonBody = null)
        {
            // Only the company is escaped, so company "A B" with route "Customers" becomes
            // "Companies/A%20B/Customers"; companyRoute is appended unchanged.
            string route = "Companies/" + Uri.EscapeDataString(Company) + "/" + companyRoute;
            return Invoke(method, route, jsonBody);
        }

        public void Log(string message)
        {
            if (logger != null) logger(message);
        }

        /// <summary>Record an intentionally skipped test step (e.g. runtime skip, non-fatal with a reason).</summary>
        public TestStep Skip(string name, string reason)
        {
            // Numbered from the current step count, so skipped and run steps share one sequence.
            var step = new TestStep
            {
                Number = Run.Steps.Count + 1,
                Suite = suiteName,
                Name = name,
                Outcome = TestOutcome.SKIPPED,
                Message = "SKIPPED: " + reason
            };
            Run.Steps.Add(step);
            Log(string.Format("[{0}] {1} — {2}", step.Number, name, step.Message));
            return step;
        }

        /// <summary>
        /// Run one test step: captures timing, records the request/response/assertions,
        /// and turns assertion failures or exceptions into a FAIL rather than aborting the run.
        /// If any listed dependency did not pass, the step is reported SKIPPED (not FAIL).
        /// </summary>
        public TestStep Step(string name, Action<TestStep> body, params TestStep[] dependsOn)
        {
            var step = new TestStep { Number = Run.Steps.Count + 1, Suite = suiteName, Name = name };
            // Added before the dependency check and the body run, so blocked and failing steps
            // still appear in the run, and any step created inside the body gets a later number.
            Run.Steps.Add(step);

            // Skip (rather than fail) when a prerequisite step failed/was skipped — avoids cascading noise.
            var blocked = dependsOn == null ? null : dependsOn.FirstOrDefault(d => d != null && d.Outcome != TestOutcome.PASS);
            if (blocked != null)
            {
                step.Outcome = TestOutcome.SKIPPED;
                step.Message = "SKIPPED: prerequisite step #" + blocked.Number + " '" + blocked.Name + "' did not pass ("
                               + (blocked.Outcome == TestOutcome.FAIL ? "FAIL)" : "SKIPPED)");
                Log(string.Format("[{0}] {1} — {2}", step.Number, name, step.Message));
                return step;
            }

            var sw = Stopwatch.StartNew();
            try
            {
                body(step);
                step.Outcome = TestOutcome.PASS;
            }
            catch (TestAssertionException ex)
            {
                step.Outcome = TestOutcome.FAIL;
                step.Message = ex.Message;
            }
            catch (Exception ex)
            {
                step.Outcome = TestOutcome.FAIL;
                // Unexpected exceptions keep their type name, e.g. "InvalidOperationException:
                // ...", while assertion failures show only their description.
                step.Message = ex.GetType().Name + ": " + ex.Message;
            }
            finally
            {
                sw.Stop();
                // Set in finally so that failed steps also report their duration.
                step.Milliseconds = sw.ElapsedMilliseconds;
            }

            Log(string.Format("[{0}] {1} — {2} ({3}ms){4}", step.Number, step.Outcome, name, step.Milliseconds,
                step.Message == null ? "" : " :: " + step.Message));
            // Response is set only when the body called Record with a response, so a failure
            // before any request logs no request line.
            if (step.Outcome == TestOutcome.FAIL && step.Response != null)
                Log("   " + step.Method + " " + step.Route + " -> " + step.Status + " " + Truncate(step.Response, 600));
            return step;
        }

        private static string Truncate(string s, int n)
        {
            if (s == null) return s;
            // With n = 600, a 600-character body is logged whole and a 601-character one becomes
            // its first 600 characters plus an ellipsis.
            return s.Length <= n ? s : s.Substring(0, n) + "…";
        }
    }

    #endregion

    #region Test Dataset (values discovered at runtime from read endpoints)

    /// <summary>
    /// Keys discovered from the endpoints themselves (e.g. the first Customer account number)
    /// and shared across the whole run. Later suites depend on the rows created/found here.
    /// </summary>
    public class TestDataset
    {
        public string Customer { get; set; }
        public string Supplier { get; set; }
        public string Item { get; set; }
        public string Item2 { get; set; }
        public string Warehouse { get; set; }
        public string Warehouse2 { get; set; }
        public string Bank { get; set; }
        public short? TaxCode { get; set; }
        public string Nominal { get; set; }
        public string NominalCostCentre { get; set; }
        public string NominalDepartment { get; set; }
        public string WriteOffCategory { get; set; }
        public List<string> Notes { get; set; }

        public TestDataset()
        {
            Notes = new List<string>();
        }

        public TestDataset Clone()
        {
            var c = (TestDataset)MemberwiseClone();
            // MemberwiseClone would share the Notes list, so it is replaced with a copy; notes
            // added to the clone do not reach the original.
            c.Notes = new List<string>(Notes);
            return c;
        }
    }

    #endregion

    #region Response

    public class TestResponse
    {
        public int Status { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public long Milliseconds { get; set; }

        /// <summary>
        /// Only 2xx counts: 299 is a success, while 300 and above are not.
        /// </summary>
        public bool IsSuccess { get { return Status >= 200 && Status < 300; } }

        public string Header(string name)
        {
            // Returns null both when no headers were captured and when the name is absent; key
            // matching follows the comparer the dictionary was built with.
            if (Headers != null && Headers.TryGetValue(name, out var v)) return v;
            return null;
        }
    }

    #endregion

}
