using System;
using System.IO;
using System.Linq;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Models.SOP;
using Xunit;

namespace Draroro.Sage200.Tests
{
    public class SopTests
    {
        /// <summary>A customer, a 20% tax code and a warehouse holding 10 of each item.</summary>
        private sealed class Sales
        {
            public Customer Customer;
            public TaxCode Vat;
            public Warehouse Warehouse;

            public Sales()
            {
                Vat = new TaxCode { Code = 1, Name = "Standard", TaxRate = 20 };
                Vat.Update();
                Customer = new Customer { Reference = "CUS001", Name = "Customer", DefaultTaxCode = Vat };
                Customer.Update();
                Warehouse = new Warehouse { Name = "Main" };
                Warehouse.Update();
            }

            public StockItem Item(string code)
            {
                var item = new StockItem { Code = code, Name = code };
                item.Update();
                Helpers.Stock.AddStock(Warehouse, item, "GRN", "", 10, 1m, DateTime.Today);
                return item;
            }

            public SOPOrder Order(params (StockItem item, decimal quantity, decimal allocate)[] lines)
            {
                var order = new SOPOrder { Customer = Customer, RequestedDeliveryDate = DateTime.Today.AddYears(-2) };
                order.Update();
                foreach (var (item, quantity, allocate) in lines)
                {
                    var line = new SOPStandardItemLine { SOPOrderReturn = order, Item = item, LineQuantity = quantity, UnitSellingPrice = 10, TaxCode = Vat, ToAllocateQuantity = allocate };
                    line.Post();
                }
                return order;
            }
        }

        private static SOPOrderReturnLine Line(SOPOrder order, string itemCode) =>
            SOPOrderReturnLinesOf(order).SingleOrDefault(l => l.ItemCode == itemCode);

        private static SOPOrderReturnLine[] SOPOrderReturnLinesOf(SOPOrder order)
        {
            var lines = new SOPOrderReturnLines();
            lines.Query.Filters.Add(new Sage.ObjectStore.Filter("SOPOrderReturn", order.SOPOrderReturn));
            lines.Find();
            return lines.Cast<SOPOrderReturnLine>().ToArray();
        }

        private static SOPOrder Reread(SOPOrder order)
        {
            var again = new SOPOrder();
            again.Read(order.SOPOrderReturn);
            return again;
        }

        private static decimal Free(StockItem item) => item.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock - w.QuantityAllocatedSOP);

        [Fact]
        public void CompleteOutstandingOrders_CutsToDespatched_CancelsTheRest_InvoicesAndPosts()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var nut = sales.Item("NUT");
                var order = sales.Order((bolt, 5, 5), (nut, 2, 2));
                Helpers.SOP.DespatchOrder(order, new[] { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 3 } }.ToList(), DateTime.Today, false);

                var errors = new CompleteOutstandingOrdersCoordinator(DateTime.Today.AddYears(-1)).Process();

                Assert.Empty(errors);
                var line = Line(order, "BOLT");
                Assert.Equal(3, line.LineQuantity);
                Assert.Equal(3, line.InvoiceCreditQuantity);
                Assert.Equal(0, line.AllocatedQuantity);
                Assert.Null(Line(order, "NUT"));
                Assert.Equal(7, Free(bolt));
                Assert.Equal(10, Free(nut));
                Assert.Equal(Sage.Accounting.OrderProcessing.DocumentStatusEnum.Complete, Reread(order).DocumentStatus);
                var posted = new PostedSalesAccountEntries();
                posted.Find();
                var invoice = posted.Cast<PostedSalesAccountEntry>().Single();
                Assert.Equal(30m, invoice.DocumentNetValue);
                Assert.Equal(6m, invoice.DocumentTaxValue);
            }
        }

        [Fact]
        public void DespatchOrders_FromAFileOfOrderNumbers()
        {
            using (var company = new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var order = sales.Order((bolt, 4, 4));
                var file = Path.Combine(company.Folder, "despatch.txt");
                File.WriteAllLines(file, new[] { order.DocumentNo, "", "NOSUCH" });

                var coordinator = new DespatchOrdersCoordinator(file);
                var errors = coordinator.Process();

                Assert.Equal("NOSUCH", errors.Single().Reference);
                Assert.Equal(4, Line(order, "BOLT").DespatchReceiptQuantity);
                Assert.Equal(6, bolt.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock));
                Assert.Equal(DocumentPrintStatusEnumPrinted, Reread(order).DocumentPrintStatusDbKey.Value);
            }
        }

        private const long DocumentPrintStatusEnumPrinted = 1;
    }
}
