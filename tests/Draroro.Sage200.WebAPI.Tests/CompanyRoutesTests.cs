using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Testing;
using Draroro.Sage200.API.Models.SOP;
using Draroro.Sage200.WebAPI.Controllers;
using Draroro.Sage200.WebAPI.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>
    /// The company routes' actions and the /tests run's step 1 called in process, behind the licence check: signed on to a fresh stand-in company as
    /// Connector.CreateSession signs on (short of its licence check), as the CompanySession filter leaves them to run.
    /// </summary>
    public class CompanyRoutesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own Company, and
        /// Dispose releases it afterwards.
        /// </summary>
        private readonly Draroro.Sage200.API.Tests.Company _company = new Draroro.Sage200.API.Tests.Company();

        /// <summary>
        /// Runs an action's result as the pipeline would, checks the status and returns the body
        /// parsed as JSON.
        /// </summary>
        private static JToken Answer(ApiController controller, IHttpActionResult result, HttpStatusCode status)
        {
            // Set only now, before the result executes: results made by the controller's helpers
            // read Request and Configuration when executed, to negotiate the content.
            controller.Request = new HttpRequestMessage();
            controller.Configuration = new HttpConfiguration();
            using (var response = result.ExecuteAsync(CancellationToken.None).Result)
            {
                Assert.Equal(status, response.StatusCode);
                return JToken.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SalesOrderIsCreatedInvoicedAndPostedThroughTheSalesRoutes()
        {
            var sales = new salesController();
            var request = new SalesDocumentRequest { Customer = "CUS001", Warehouse = "Main", Lines = { new SalesDocumentLine { ItemCode = "WIDGET", Quantity = 4, UnitPrice = 10 } } };
            // The new order's number comes back as a bare JSON string and keys every later call.
            string order = (string)Answer(sales, sales.CreateOrder("Test", request), HttpStatusCode.OK);

            // The stages run in turn on the same order, each one on what the previous one left.
            Answer(sales, sales.Acknowledge("Test", order), HttpStatusCode.OK);
            Answer(sales, sales.Allocate("Test", order, null), HttpStatusCode.OK);
            Answer(sales, sales.Despatch("Test", order, null), HttpStatusCode.OK);
            // 4 at 10 is 40 net; 48 gross is that 40 plus 8 tax.
            Assert.Equal(48m, (decimal)Answer(sales, sales.Invoice("Test", order), HttpStatusCode.OK)["InvoiceCredits"][0]["GrossValue"]);
            Assert.True((long)Answer(sales, sales.PostOrder("Test", order), HttpStatusCode.OK)["Posted"][0]["URN"] > 0);
        }

        [Fact]
        public void ARefusedRequestAnswersTheApiExceptionsStatus()
        {
            var sales = new salesController();
            var request = new SalesDocumentRequest { Customer = "NOBODY", Lines = { new SalesDocumentLine { ItemCode = "WIDGET", Quantity = 1 } } };
            // An unknown customer is refused with 404, and the message names the code that was not
            // found.
            Assert.Contains("NOBODY", (string)Answer(sales, sales.CreateOrder("Test", request), HttpStatusCode.NotFound)["Message"]);
        }

        [Fact]
        public void DatasetDiscoveryKeepsWhatIsSuppliedAndFillsTheBlanksFromTheMasterFiles()
        {
            var dataset = new TestDataset { Warehouse = "Main" };
            // Warehouse is supplied, so it is kept and noted as supplied; the other blanks are
            // filled in.
            DatasetDiscovery.Discover(dataset);

            Assert.Equal(new object[] { "CUS001", "WIDGET", (short)1, "4000" }, new object[] { dataset.Customer, dataset.Item, dataset.TaxCode, dataset.Nominal });
            Assert.Contains("warehouse Main: supplied", dataset.Notes);
            // A supplied customer that does not exist is not replaced: discovery throws an
            // ApiException carrying 404.
            Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<ApiException>(() => DatasetDiscovery.Discover(new TestDataset { Customer = "NOBODY" })).StatusCode);
        }

        public void Dispose() => _company.Dispose();
    }
}
