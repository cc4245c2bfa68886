using System.Collections.Generic;
using System.Linq;
using Draroro.Sage200.API.Testing;
using Xunit;

namespace Draroro.Sage200.API.Tests
{
    public class TestHarnessTests
    {
        [Fact]
        public void FailedStep_IsRecordedAsFail_AndTheStepsThatDependOnItAreSkipped()
        {
            var routes = new List<string>();
            // Every call answers 404, and each route is recorded.
            var context = new TestContext("Test", "run-2f3a9c", new TestRun(),
                (method, route, body) => { routes.Add(method + " " + route); return new TestResponse { Status = 404 }; }, null);

            TestStep read = context.Step("read customer", step =>
            {
                TestResponse response = context.Api("GET", "Customers/CUS001");
                step.Record("GET", "Customers/CUS001", null, response);
                step.Assert(response.IsSuccess, "customer found");
            });
            // Depends on read; its body never runs once read has failed.
            TestStep write = context.Step("amend customer", step => { }, read);

            // The context puts Companies/<company>/ in front of each route.
            Assert.Equal("GET Companies/Test/Customers/CUS001", routes.Single());
            Assert.Equal(TestOutcome.FAIL, read.Outcome);
            Assert.Equal(404, read.Status);
            Assert.Equal(TestOutcome.SKIPPED, write.Outcome);
            // The skipped step is still recorded in the run.
            Assert.Equal(2, context.Run.Steps.Count);
            // "run-2f3a9c" with "x" gives "TTK-2f3a9c-x".
            Assert.Equal("TTK-2f3a9c-x", context.Reference("x"));
        }
    }
}
