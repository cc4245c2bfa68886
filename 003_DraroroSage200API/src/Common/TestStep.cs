/*
 * Holds one step's result and the request it made, and turns a failed check into an exception that
 * TestContext.Step catches and reports as FAIL.
 */
using System;
using System.Collections.Generic;

using Sage.Accounting.DataModel;

namespace Draroro.Sage200.API.Testing
{
    #region Models

    public class TestStep
    {
        public int Number { get; set; }
        public string Suite { get; set; }          // which suite this step is being run in
        public string Name { get; set; }
        public TestOutcome Outcome { get; set; }
        public string Message { get; set; }
        public long Milliseconds { get; set; }

        public string Method { get; set; }
        public string Route { get; set; }
        public string Request { get; set; }
        /// <summary>
        /// Stays null until Record receives a non-null response.
        /// </summary>
        public int? Status { get; set; }
        public string Response { get; set; }
        public List<string> Assertions { get; set; }

        public TestStep() { Assertions = new List<string>(); }

        public void Assert(bool condition, string description)
        {
            // The line is added before throwing, so the list ends with the failing check and holds
            // nothing from later checks in the same body.
            Assertions.Add((condition ? "PASS " : "FAIL ") + description);
            if (!condition) throw new TestAssertionException(description);
        }

        public void Record(string method, string route, string request, TestResponse response)
        {
            Method = method;
            Route = route;
            Request = request;
            // A null response leaves Status and Response as they were, so a step that recorded
            // only its request keeps no response text.
            if (response != null)
            {
                Status = response.Status;
                Response = response.Body;
            }
        }
    }

    #endregion
    /// <summary>
    /// Caught separately by TestContext.Step, so its message appears without an exception type
    /// prefix.
    /// </summary>
    public class TestAssertionException : Exception
    {
        public TestAssertionException(string message) : base(message) { }
    }
}
