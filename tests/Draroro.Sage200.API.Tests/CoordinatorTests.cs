using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Draroro.Sage200.API.Common;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Models.Ledger;
using Draroro.Sage200.API.Models.POP;
using Draroro.Sage200.API.Models.SOP;
using Draroro.Sage200.API.Models.Stock;
using Xunit;

namespace Draroro.Sage200.API.Tests
{
    /// <summary>The coordinators called as the Web API calls them: natural keys resolved, then the write.</summary>
    public class CoordinatorTests
    {
        [Fact]
        public void Connector_SignsOnToTheCompany_ThenRefusesWithoutALicence()
        {
            using (new Company())
            {
                // The refusal names the licence and not an unknown company, so the sign-on did
                // find Test.
                var refusal = Assert.Throws<ApplicationException>(() => Connector.GetConnection("Test"));

                Assert.Contains("Unable to connect to Company [Test]", refusal.Message);
                Assert.Contains("License", refusal.Message);
                Assert.DoesNotContain("not a recognised Company", refusal.Message);
            }
        }

        [Fact]
        public void SalesOrder_Created_Acknowledged_Allocated_Despatched_Invoiced_Posted()
        {
            using (new Company())
            {
                string documentNo = SalesDocumentCoordinator.CreateOrder(new SalesDocumentRequest
                {
                    Customer = "CUS001",
                    Warehouse = "Main",
                    AnalysisCodes = new Dictionary<string, string> { ["AnalysisCode3"] = "WEB" },
                    DeliveryAddress = new DeliveryAddressUpdate { PostalName = "Site", City = "Leeds" },
                    Lines = { new SalesDocumentLine { ItemCode = "WIDGET", Quantity = 4, UnitPrice = 10 } }
                });

                // The delivery address is read as its own record, filtered on the order's
                // SOPOrderReturn.
                var order = Resolve.SalesOrder(documentNo);
                var delivery = new Sage.Accounting.SOP.SOPDocDelAddresses();
                delivery.Query.Filters.Add(new Sage.ObjectStore.Filter("SOPOrderReturn", order.SOPOrderReturn));
                delivery.Find();
                Assert.Equal("WEB", order.AnalysisCode3);
                // Giving a delivery address turns off use of the invoice address.
                Assert.False(order.UseInvoiceAddress);
                Assert.Equal("Leeds", delivery.First.City);

                // Each step gets a freshly resolved order, as each Web API call resolves it anew.
                Assert.True(SalesDocumentCoordinator.Acknowledge(Resolve.SalesOrder(documentNo)).Acknowledged);
                Assert.Equal(4, SalesDocumentCoordinator.Allocate(Resolve.SalesOrder(documentNo), null).TotalProcessed);
                Assert.Equal(4, SalesDocumentCoordinator.Despatch(Resolve.SalesOrder(documentNo), null).TotalProcessed);

                InvoiceResult invoiced = SalesDocumentCoordinator.Invoice(Resolve.SalesOrder(documentNo), null);
                // 4 × 10 = 40 net, plus 20% tax of 8, gives 48.
                Assert.Equal(48m, invoiced.InvoiceCredits.Single().GrossValue);

                PostedInvoiceCredit posted = SalesDocumentCoordinator.Post(Resolve.SalesOrder(documentNo)).Posted.Single();
                Assert.Null(posted.Error);
                Assert.True(posted.URN > 0);
                // 10 opening − 4 despatched = 6 in Main.
                Assert.Equal(6m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single(l => l.Warehouse == "Main").ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void SalesReturn_Created_Received_Credited_Posted()
        {
            using (new Company())
            {
                string documentNo = SalesDocumentCoordinator.CreateReturn(new SalesDocumentRequest
                {
                    Customer = "CUS001",
                    Warehouse = "Main",
                    Lines = { new SalesDocumentLine { ItemCode = "WIDGET", Quantity = 2, UnitPrice = 10 } }
                });

                Assert.Equal(2, SalesDocumentCoordinator.Receive(Resolve.SalesReturn(documentNo), null).TotalProcessed);

                // The return is credited, not invoiced.
                InvoiceCreditSummary credit = SalesDocumentCoordinator.Credit(Resolve.SalesReturn(documentNo), null).InvoiceCredits.Single();
                Assert.Equal("CreditNote", credit.Type);
                // 2 × 10 = 20 net + 4 tax = 24.
                Assert.Equal(24m, credit.GrossValue);
                Assert.True(SalesDocumentCoordinator.Post(Resolve.SalesReturn(documentNo)).Posted.Single().URN > 0);
                // 10 + 2 received back = 12; Single() holds because only Main has a holding.
                Assert.Equal(12m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single().ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void SalesOrder_ForAnUnknownCustomer_IsNotFound()
        {
            using (new Company())
            {
                var refusal = Assert.Throws<ApiException>(() => SalesDocumentCoordinator.CreateOrder(new SalesDocumentRequest
                {
                    Customer = "NOBODY",
                    Lines = { new SalesDocumentLine { ItemCode = "WIDGET", Quantity = 1 } }
                }));

                Assert.Equal(HttpStatusCode.NotFound, refusal.StatusCode);
            }
        }

        [Fact]
        public void PurchaseOrder_Created_Received_Invoiced()
        {
            using (new Company())
            {
                string documentNo = PurchaseDocumentCoordinator.CreateOrder(new PurchaseDocumentRequest
                {
                    Supplier = "SUP001",
                    Warehouse = "Main",
                    AnalysisCodes = new Dictionary<string, string> { ["Analysis12"] = "STOCK" },
                    Lines = { new PurchaseDocumentLine { ItemCode = "WIDGET", Quantity = 5 } }
                });
                Assert.Equal("STOCK", Resolve.PurchaseOrder(documentNo).Analysis12);

                // With no unit price the line takes WIDGET's standard cost of 2.
                Assert.Equal(5, PurchaseDocumentCoordinator.Receive(Resolve.PurchaseOrder(documentNo), new ReceiveRequest { GRN = "DEL-1" }).TotalProcessed);

                PostedEntry invoice = PurchaseDocumentCoordinator.Invoice(Resolve.PurchaseOrder(documentNo), new InvoiceRequest { Reference = "PINV-1" });
                // 5 × 2 = 10 net, and 20% of it gives a tax of 2.
                Assert.Equal(10m, invoice.NetValue);
                Assert.Equal(2m, invoice.TaxValue);
                // 10 opening + 5 received = 15.
                Assert.Equal(15m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single(l => l.Warehouse == "Main").ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void PurchaseReturn_Created_Returned_Credited()
        {
            using (new Company())
            {
                string documentNo = PurchaseDocumentCoordinator.CreateReturn(new PurchaseDocumentRequest
                {
                    Supplier = "SUP001",
                    Lines = { new PurchaseDocumentLine { ItemCode = "WIDGET", Quantity = 3 } }
                });

                Assert.Equal(3, PurchaseDocumentCoordinator.ReturnGoods(Resolve.PurchaseReturn(documentNo), null).TotalProcessed);

                PostedEntry credit = PurchaseDocumentCoordinator.Credit(Resolve.PurchaseReturn(documentNo), new InvoiceRequest { Reference = "PCN-1" });
                // 3 × 2 = 6 net + 1.2 tax = 7.2, negative because it is a credit.
                Assert.Equal(-7.2m, credit.GrossValue);
                // The supplier credit carries the return's number as its second reference.
                Assert.Equal(documentNo, credit.SecondReferenceNo);
                // 10 − 3 returned = 7.
                Assert.Equal(7m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single().ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void PurchaseOrder_ReceivingMoreThanIsOutstanding_IsRefused()
        {
            using (new Company())
            {
                string documentNo = PurchaseDocumentCoordinator.CreateOrder(new PurchaseDocumentRequest
                {
                    Supplier = "SUP001",
                    Lines = { new PurchaseDocumentLine { ItemCode = "WIDGET", Quantity = 5, UnitPrice = 3 } }
                });

                var refusal = Assert.Throws<ApiException>(() => PurchaseDocumentCoordinator.Receive(Resolve.PurchaseOrder(documentNo),
                    new ReceiveRequest { Lines = { new LineQuantity { ItemCode = "WIDGET", Quantity = 6 } } }));

                // 6 asked against 5 outstanding is refused as a whole.
                Assert.Equal(HttpStatusCode.BadRequest, refusal.StatusCode);
                // Still the opening 10: nothing was received.
                Assert.Equal(10m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single().ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void Ledger_InvoicesAndBankEntries_ArePostedToTheAccounts()
        {
            using (new Company())
            {
                var lines = new List<InstrumentLine> { new InstrumentLine { Nominal = "4000", TaxCode = 1, GoodsValue = 100 } };

                PostedEntry invoice = LedgerCoordinator.SalesInvoice(Resolve.Customer("CUS001"), new InstrumentRequest { Reference = "SIN-1", Lines = lines });
                PostedEntry receipt = LedgerCoordinator.SalesReceipt(Resolve.Customer("CUS001"), new BankInstrumentRequest { BankAccount = "BANK1", Reference = "REC-1", Value = 50 });
                PostedEntry purchase = LedgerCoordinator.PurchaseInvoice(Resolve.Supplier("SUP001"), new InstrumentRequest { Reference = "PIN-1", Lines = lines });

                // 100 goods + 20% tax = 120.
                Assert.Equal(120m, invoice.GrossValue);
                // A receipt is posted as a negative value against the customer.
                Assert.Equal(-50m, receipt.GrossValue);
                Assert.Equal("CUS001", receipt.AccountNumber);
                // Nothing has been paid on the purchase invoice, so all 120 is outstanding.
                Assert.Equal(120m, purchase.OutstandingValue);
                Assert.NotEqual(invoice.URN, receipt.URN);
            }
        }

        [Fact]
        public void Stock_LevelsRead_GoodsIn_WriteOff_AndTransferToANewHolding()
        {
            using (new Company())
            {
                // Nothing is allocated yet, so all 10 opening units are free.
                Assert.Equal(10m, StockCoordinator.Levels(Resolve.StockItem("WIDGET")).Single().FreeStock);

                StockCoordinator.Adjust(Resolve.StockItem("WIDGET"), new AdjustmentRequest { Type = AdjustmentType.GoodsIn, Warehouse = "Main", Quantity = 5, CostPrice = 1, Reference = "IN-1" });
                StockCoordinator.Adjust(Resolve.StockItem("WIDGET"), new AdjustmentRequest { Type = AdjustmentType.WriteOff, Warehouse = "Main", Quantity = 3, Reference = "OFF-1" });
                // Main goes 10 + 5 − 3 = 12, and moving 2 leaves 10; Second had no WIDGET holding,
                // so one is created.
                AdjustmentResult transfer = StockCoordinator.Adjust(Resolve.StockItem("WIDGET"), new AdjustmentRequest { Type = AdjustmentType.Transfer, Warehouse = "Main", ToWarehouse = "Second", Quantity = 2, Reference = "TR-1" });

                Assert.True(transfer.LocationCreated);
                Assert.Equal(new[] { "Main:10", "Second:2" }, transfer.Levels.Select(l => l.Warehouse + ":" + l.ConfirmedQtyInStock.ToString("0")));
            }
        }

        [Fact]
        public void Resolve_FindsByNaturalKey_AndRefusesUnknownOrMissingKeys()
        {
            using (new Company())
            {
                // The trailing space is trimmed before the lookup.
                Assert.Equal("Main", Resolve.Warehouse("Main ").Name);
                // Null cost centre and department match the blank ones the nominal was created
                // with.
                Assert.Equal("4000", Resolve.Nominal("4000", null, null).Reference);
                Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<ApiException>(() => Resolve.Bank("NOBANK")).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<ApiException>(() => Resolve.SalesOrder("0000000099")).StatusCode);
                // A blank key is a bad request, while an unknown key is not found.
                Assert.Equal(HttpStatusCode.BadRequest, Assert.Throws<ApiException>(() => Resolve.Customer(" ")).StatusCode);
            }
        }
    }
}
