using System;
using System.IO;
using System.Linq;
using Draroro.Sage200.Harness;
using Draroro.Sage200.Models;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Xunit;

namespace Draroro.Sage200.Tests
{
    public class HarnessTests
    {
        /// <summary>Runs a harness console function on the company as the console does; whether it logged errors, and its log.</summary>
        private static Tuple<bool, string> Run(Company company, ConsoleFunction function, params string[] arguments)
        {
            // The console writes into the company's own folder, so each test reads only the log
            // its own run produced.
            QUAVONEXSetting setting = QUAVONEXSettings.Fetch();
            setting.LoggingFolder = Path.Combine(company.Folder, "Logs");
            setting.Update();
            bool errors;
            using (var handler = new ConsoleFunctionHandler("Test", function.GetType().Name, arguments) { Function = function })
            {
                handler.Start();
                // Clearing NLog's configuration closes its file targets, so the log is complete on
                // disk before it is read below.
                NLog.LogManager.Configuration = null;
                errors = handler.ErrorsLogged;
            }
            // Logs land under Logs/Test/<function type name>. Single throws unless there is
            // exactly one log besides the -Errors.log, which limits each company to one run of a
            // given function.
            string log = Directory.GetFiles(Path.Combine(setting.LoggingFolder, "Test", function.GetType().Name), "*.log", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith("-Errors.log")).Select(File.ReadAllText).Single();
            return Tuple.Create(errors, log);
        }

        /// <summary>A customer at a main address, ordering 2 of an item held in stock and allocated.</summary>
        private static SOPOrder Order()
        {
            var vat = new TaxCode { Code = 1, Name = "Standard", TaxRate = 20 };
            vat.Update();
            var customer = new Customer { Reference = "CUS001", Name = "Customer Ltd", DefaultTaxCode = vat, AddressLine1 = "1 High Street", City = "Leeds", PostCode = "LS1 1AA" };
            customer.Update();
            var warehouse = new Warehouse { Name = "Main" };
            warehouse.Update();
            var item = new StockItem { Code = "BOLT", Name = "Bolt" };
            item.Update();
            // Ten are put in stock at a cost of 1, so the two ordered below can be allocated in
            // full.
            Helpers.Stock.AddStock(warehouse, item, "GRN", "", 10, 1m, DateTime.Today);
            var order = new SOPOrder { Customer = customer };
            order.Update();
            new SOPStandardItemLine { SOPOrderReturn = order, Item = item, LineQuantity = 2, UnitSellingPrice = 10, TaxCode = vat, ToAllocateQuantity = 2 }.Post();
            return order;
        }

        [Fact]
        public void InvoiceAddressOverride_DespatchesInvoicesAndFindsTheCashAccountAddressOnTheInvoice()
        {
            using (var company = new Company())
            {
                SOPOrder order = Order();
                // The cash account address is keyed to the order. The run must print it as both
                // the delivery and the invoice address, in place of the customer's own High Street
                // address.
                new CashAcctInvoiceAddress { SOPOrderReturnDbKey = order.SOPOrderReturn, PostalName = "Cash Buyer", AddressLine1 = "2 Low Road", City = "York" }.Update();

                var run = Run(company, new InvoiceAddressOverrideTestFunction(), order.DocumentNo);

                // The log serves as the failure message, so a failing run shows what it wrote.
                Assert.False(run.Item1, run.Item2);
                Assert.Contains("delivery address: Cash Buyer<br />2 Low Road", run.Item2);
                Assert.Contains("invoice address: Cash Buyer<br />2 Low Road", run.Item2);
                Assert.Contains("done", run.Item2);
            }
        }

        [Fact]
        public void ProgressCoordinator_CountsReportsProgressAndCancels()
        {
            using (var company = new Company())
            {
                var run = Run(company, new ProgressCoordinatorTestFunction(), "test");

                Assert.False(run.Item1, run.Item2);
                Assert.Contains("PASSED : Counted to 250 correctly", run.Item2);
                Assert.Contains("Function call complete...", run.Item2);
            }
        }

        [Fact]
        public void HierarchicalAnalysisCodes_SeedsLinkedCodesAndValuesInTheSlotsTheScreensRead()
        {
            using (var company = new Company())
            {
                var run = Run(company, new HierarchicalAnalysisCodesTestFunction(), "seed");

                Assert.False(run.Item1, run.Item2);
                Assert.Contains("Code 'ZZ Collection' (key 2): parent 'ZZ Range'", run.Item2);
                Assert.Contains("value 'Spring' | description 'Coolest months' | parent value 'North'", run.Item2);
                Assert.Contains("ZZ_HIERARCHY_HARNESS_OK", run.Item2);
                // Seeded under the classes' type names, read by the add-on under Sage's names for them.
                var application = new Sage.Accounting.Application();
                application.Connect();
                // Single requires exactly one company named Test, the one the console ran against.
                application.ActiveCompany = application.Companies.Single(c => c.Name == "Test");
                // Both classes must list the three codes in this order.
                foreach (var name in new[] { AnalysisCodeMappingFriendlyClassNameEnum.SOPDocument, AnalysisCodeMappingFriendlyClassNameEnum.StockItem })
                    Assert.Equal(new[] { "ZZ Range", "ZZ Collection", "ZZ Family" }, new AnalysisCodes(name).Cast<Models.AnalysisCode>().Select(c => c.Name));
            }
        }

        [Fact]
        public void Documentation_TransferBinsMovesAnItemsStockToTheBinTheFileNames()
        {
            using (var company = new Company())
            {
                var warehouse = new Warehouse { Name = "Main" };
                warehouse.Update();
                var item = new StockItem { Code = "BOLT", Name = "Bolt" };
                item.Update();
                // Four are confirmed in bin A1. The file has one line of item code and target bin,
                // so the whole 4 is expected to move to B2.
                BinItem bin = item.AddLocation("A1", warehouse);
                bin.ConfirmedQtyInStock = 4;
                bin.Update();
                string file = Path.Combine(company.Folder, "bins.csv");
                File.WriteAllText(file, "BOLT,B2\n");

                var run = Run(company, new DocumentationHarness(), "transfer-bins", file);

                Assert.False(run.Item1, run.Item2);
                Assert.Contains("1 bins to change", run.Item2);
                Assert.Contains("Stock item BOLT moved from A1 to B2 in qty 4", run.Item2);
            }
        }
    }
}
