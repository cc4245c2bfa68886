using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Forms.SOP;
using Draroro.Sage200.Models.SOP;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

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
                // A rate of 20 gives the tax in the expected values: a line of 3 at 10 each is 30
                // net and 6 tax.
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
                // Every item starts with 10 in stock at a unit cost of 1, the base that the Free
                // assertions count down from.
                Helpers.Stock.AddStock(Warehouse, item, "GRN", "", 10, 1m, DateTime.Today);
                return item;
            }

            public SOPOrder Order(params (StockItem item, decimal quantity, decimal allocate)[] lines)
            {
                // The requested delivery date two years back puts the order before the one-year
                // cutoff used in the completion test.
                var order = new SOPOrder { Customer = Customer, RequestedDeliveryDate = DateTime.Today.AddYears(-2) };
                order.Update();
                foreach (var (item, quantity, allocate) in lines)
                {
                    // Every line sells at 10 each with the 20% code. The allocate value is the
                    // quantity allocated from stock when the line is posted; 0 leaves the line
                    // unallocated.
                    var line = new SOPStandardItemLine { SOPOrderReturn = order, Item = item, LineQuantity = quantity, UnitSellingPrice = 10, TaxCode = Vat, ToAllocateQuantity = allocate };
                    line.Post();
                }
                return order;
            }
        }

        /// <summary>
        /// Returns null when the order has no line for the item, which the tests use to check that
        /// a line was deleted. More than one line for the item throws.
        /// </summary>
        private static SOPOrderReturnLine Line(SOPOrder order, string itemCode) =>
            SOPOrderReturnLinesOf(order).SingleOrDefault(l => l.ItemCode == itemCode);

        private static SOPOrderReturnLine[] SOPOrderReturnLinesOf(SOPOrder order)
        {
            var lines = new SOPOrderReturnLines();
            // Lines are fetched afresh by the order's key, so they show what the coordinators and
            // screens wrote.
            lines.Query.Filters.Add(new Sage.ObjectStore.Filter("SOPOrderReturn", order.SOPOrderReturn));
            lines.Find();
            return lines.Cast<SOPOrderReturnLine>().ToArray();
        }

        /// <summary>
        /// Read into a new object so that totals and status come from storage, not from the copy
        /// held since the order was made.
        /// </summary>
        private static SOPOrder Reread(SOPOrder order)
        {
            var again = new SOPOrder();
            again.Read(order.SOPOrderReturn);
            return again;
        }

        /// <summary>
        /// Free stock across all warehouses is confirmed stock less the quantity allocated to sales
        /// orders. For example, 10 in stock with 3 allocated gives 7.
        /// </summary>
        private static decimal Free(StockItem item) => item.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock - w.QuantityAllocatedSOP);

        [Fact]
        public void CompleteOutstandingOrders_CutsToDespatched_CancelsTheRest_InvoicesAndPosts()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var nut = sales.Item("NUT");
                // Bolt: 5 ordered and 5 allocated. Nut: 2 ordered and 2 allocated. Despatching 3
                // bolts takes bolt stock to 7.
                var order = sales.Order((bolt, 5, 5), (nut, 2, 2));
                Helpers.SOP.DespatchOrder(order, new[] { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 3 } }.ToList(), DateTime.Today, false);

                // The cutoff is one year back, so the order dated two years back falls inside it.
                var errors = new CompleteOutstandingOrdersCoordinator(DateTime.Today.AddYears(-1)).Process();

                Assert.Empty(errors);
                var line = Line(order, "BOLT");
                // The bolt line is cut to the 3 despatched and its remaining allocation is
                // released, leaving 7 free. The undespatched nut line is cancelled and its 2 come
                // back, leaving 10 free.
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
                // The invoice covers the 3 bolts: 3 × 10 = 30 net, and 20% of that is 6 tax.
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
                // The file holds a real order number, an empty line and an unknown number. Only
                // the unknown number comes back as an error, so the empty line is passed over.
                File.WriteAllLines(file, new[] { order.DocumentNo, "", "NOSUCH" });

                var coordinator = new DespatchOrdersCoordinator(file);
                var errors = coordinator.Process();

                Assert.Equal("NOSUCH", errors.Single().Reference);
                Assert.Equal(4, Line(order, "BOLT").DespatchReceiptQuantity);
                // Despatching all 4 leaves 6 of the 10 in stock.
                Assert.Equal(6, bolt.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock));
                Assert.Equal(DocumentPrintStatusEnumPrinted, Reread(order).DocumentPrintStatusDbKey.Value);
            }
        }

        /// <summary>
        /// The stored key value the test expects for a printed document.
        /// </summary>
        private const long DocumentPrintStatusEnumPrinted = 1;

        /// <summary>
        /// Drives a multiple-orders screen as its list would, passing the order's list item
        /// together with a freshly read order.
        /// </summary>
        private static void Process(BaseMultipleOrdersForm form, SOPOrder order)
        {
            var items = new SOPOrderItems();
            items.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentNo", order.DocumentNo));
            items.Find();
            form.ProcessItem(items.First, Reread(order));
        }

        [Fact]
        public void ImportStockAllocations_AllocatesTheLinesOfTheFileAndListsTheLinesRefused()
        {
            using (var company = new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var order = sales.Order((bolt, 5, 0));
                var file = Path.Combine(company.Folder, "allocations.csv");
                // After the header, the NUT row names an item with no line on the order, and the
                // second BOLT row asks for 8. Both come back as errors under the order number.
                // Only the 3 is allocated, leaving 7 free.
                File.WriteAllLines(file, new[] { "Order,Item,Quantity", order.DocumentNo + ",BOLT,3", order.DocumentNo + ",NUT,1", order.DocumentNo + ",BOLT,8" });

                var errors = new ImportStockAllocationsCoordinator(file).Process();

                Assert.Equal(new[] { order.DocumentNo, order.DocumentNo }, errors.Select(e => e.Reference));
                Assert.Equal(3, Line(order, "BOLT").AllocatedQuantity);
                Assert.Equal(7, Free(bolt));
            }
        }

        [Fact]
        public void ImportStockAllocations_TwoLinesOfTheItem_AllocateOnlyTheQuantityOfTheFile()
        {
            using (var company = new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                // Two lines of 5 for the same item. A file row of 4 must allocate 4 in all, not 4
                // on each line, so 6 stay free.
                var order = sales.Order((bolt, 5, 0), (bolt, 5, 0));
                var file = Path.Combine(company.Folder, "allocations.csv");
                File.WriteAllLines(file, new[] { "Order,Item,Quantity", order.DocumentNo + ",BOLT,4" });

                Assert.Empty(new ImportStockAllocationsCoordinator(file).Process());
                Assert.Equal(6, Free(bolt));
            }
        }

        [Fact]
        public void DeleteLines_CancelsOrCutsTheLinesOfTheFile()
        {
            using (var company = new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var nut = sales.Item("NUT");
                var order = sales.Order((bolt, 5, 5), (nut, 4, 0));
                var all = Path.Combine(company.Folder, "deletions.csv");
                // A row without a quantity removes the whole line: the bolt line goes and its 5
                // allocated come back, so 10 are free. A row with a quantity cuts the line by that
                // amount: nut goes from 4 to 3, which is 3 × 10 = 30 net.
                File.WriteAllLines(all, new[] { "Order,Item", order.DocumentNo + ",BOLT" });
                var some = Path.Combine(company.Folder, "reductions.csv");
                File.WriteAllLines(some, new[] { "Order,Item,Quantity", order.DocumentNo + ",NUT,1" });

                Assert.Empty(new DeleteLinesCoordinator(all, false).Process());
                Assert.Empty(new DeleteLinesCoordinator(some, false).Process());

                Assert.Null(Line(order, "BOLT"));
                Assert.Equal(10, Free(bolt));
                Assert.Equal(3, Line(order, "NUT").LineQuantity);
                Assert.Equal(30, Reread(order).TotalNetValue);
            }
        }

        [Fact]
        public void RecalculateOrders_SetsPriceBandPrices()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var band = new Sage.Accounting.PersistentPriceBand { Name = "Standard" };
                band.Update();
                // A price band price of 12 for the bolt. Recalculating makes the line of 5 worth
                // 60 net and 72 gross with 20% tax.
                new Sage.Accounting.PersistentStockItemPrice { ItemDbKey = bolt.Item, PriceBandDbKey = band.PriceBand, Price = 12 }.Update();
                var order = sales.Order((bolt, 5, 0));

                using (var form = new RecalculateMultipleOrdersForm())
                {
                    Field<CheckBox>(form, "includeInvoicedCheckBox").Checked = true;
                    Process(form, order);
                }

                Assert.Equal(12, Line(order, "BOLT").UnitSellingPrice);
                Assert.Equal(60, Line(order, "BOLT").LineTotalValue);
                Assert.Equal(72, Reread(order).TotalGrossValue);
            }
        }

        [Fact]
        public void ResetLineVatCodes_GivesLinesTheCustomersCode()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var order = sales.Order((bolt, 5, 0));
                var zero = new TaxCode { Code = 0, Name = "Zero", TaxRate = 0 };
                zero.Update();
                // Read as a standard item line so its tax code can be changed and posted back. The
                // zero rate gives 0 tax.
                var line = (SOPStandardItemLine)new SOPStandardItemLine();
                line.Read(Line(order, "BOLT").SOPOrderReturnLine);
                line.TaxCode = zero;
                line.Post();
                Assert.Equal(0, Line(order, "BOLT").LineTaxValue);

                using (var form = new ResetLineVatCodesToCustomerVatCodesForm())
                    Process(form, order);

                // The customer's 20% code on 50 net gives 10 tax and 60 gross.
                Assert.Equal(sales.Vat.SYSTaxRate, Line(order, "BOLT").TaxCodeDbKey);
                Assert.Equal(10, Line(order, "BOLT").LineTaxValue);
                Assert.Equal(60, Reread(order).TotalGrossValue);
            }
        }

        [Fact]
        public void CancelOrders_ReversesDespatchesAndCancels()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var order = sales.Order((bolt, 5, 5));
                // Despatching 2 takes stock from 10 to 8. After the cancel with reversal, the 2
                // are back and the 3 still allocated are released, so 10 are free.
                Helpers.SOP.DespatchOrder(order, new List<OrderLineToShip> { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 2 } }, DateTime.Today, false);
                Assert.Equal(8, bolt.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock));

                using (var form = new CancelMultipleOrdersForm())
                    Process(form, order);

                Assert.Empty(SOPOrderReturnLinesOf(order));
                Assert.Equal(Sage.Accounting.OrderProcessing.DocumentStatusEnum.Cancelled, Reread(order).DocumentStatus);
                Assert.Equal(10, Free(bolt));
            }
        }

        [Fact]
        public void AllocatePostedInvoice_AgainstTheOrdersLinkedTransaction()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var order = sales.Order((bolt, 3, 3));
                Helpers.SOP.DespatchOrder(order, new List<OrderLineToShip> { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 3 } }, DateTime.Today, false);
                Helpers.SOP.Invoice(order);
                Helpers.SOP.Post(order, false);
                // A customer credit of 36 matches the invoice: 3 × 10 net plus 20% tax. Linking it
                // to the order is what the allocation uses, and afterwards neither entry has
                // anything outstanding.
                var deposit = new PostedSalesAccountEntry { CustomerDbKey = sales.Customer.SLCustomerAccount, EntryType = Sage.Accounting.TradingAccountEntryTypeEnum.CreditDebitAdjustment, InstrumentNo = "DEP1", DocumentGrossValue = -36, DocumentOutstandingValue = -36 };
                deposit.Update();
                new TLTDSOPLinkedTransaction { SOPOrderReturn = order.SOPOrderReturn, LinkedTransaction = deposit.SLPostedCustomerTran }.Update();
                var invoices = new SOPInvoiceCredits();
                invoices.Find();

                AllocateSOPPostedInvoiceCoordinator.Allocate(invoices.First);

                var entries = new PostedSalesAccountEntries();
                entries.Find();
                Assert.Equal(2, entries.Count);
                Assert.All(entries.Cast<PostedSalesAccountEntry>(), e => Assert.Equal(0, e.DocumentOutstandingValue));
            }
        }

        [Fact]
        public void ClearAndRecalculatePrices_GivesUninvoicedLinesThePriceBandPrice()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                var nut = sales.Item("NUT");
                var band = new Sage.Accounting.PersistentPriceBand { Name = "Standard" };
                band.Update();
                foreach (var item in new[] { bolt, nut })
                    new Sage.Accounting.PersistentStockItemPrice { ItemDbKey = item.Item, PriceBandDbKey = band.PriceBand, Price = 12 }.Update();
                // The nut line is despatched and invoiced, so it keeps its price of 10: 2 × 10 =
                // 20. The uninvoiced bolt line takes the band price of 12: 5 × 12 = 60. Together
                // they make 80 net.
                var order = sales.Order((bolt, 5, 0), (nut, 2, 2));
                Helpers.SOP.DespatchOrder(order, new List<OrderLineToShip> { new OrderLineToShip { ItemCode = "NUT", QuantityToShip = 2 } }, DateTime.Today, false);
                Helpers.SOP.Invoice(order);

                using (var form = new ClearAndRecalcuateOrderLinePricesForm())
                    Process(form, order);

                Assert.Equal(60, Line(order, "BOLT").LineTotalValue);
                Assert.Equal(20, Line(order, "NUT").LineTotalValue);
                Assert.Equal(80, Reread(order).TotalNetValue);
            }
        }

        [Fact]
        public void CancelOrders_UndespatchedOnly_OrWithoutReversingTheDespatches()
        {
            using (new Company())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                // Each order has 2 bolts despatched, leaving stock at 6. After the cancels, no
                // allocation remains, so all 6 are free.
                var first = sales.Order((bolt, 5, 5));
                var second = sales.Order((bolt, 4, 4));
                foreach (var order in new[] { first, second })
                    Helpers.SOP.DespatchOrder(order, new List<OrderLineToShip> { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 2 } }, DateTime.Today, false);

                using (var form = new CancelMultipleOrdersForm())
                {
                    // The options are changed between the two orders on the same screen. The first
                    // order cancels only its undespatched quantity: the line is cut to 2 and the
                    // order stays open. The second cancels without reversing its despatch: the
                    // line keeps its 2 and the order is cancelled.
                    Field<CheckBox>(form, "_cbCancelUndespatched").Checked = true;
                    Process(form, first);
                    Field<CheckBox>(form, "_cbCancelUndespatched").Checked = false;
                    Field<CheckBox>(form, "_cbNoReverse").Checked = true;
                    Process(form, second);
                }

                Assert.Equal(new[] { 2m, 2m }, new[] { Line(first, "BOLT").LineQuantity, Line(second, "BOLT").LineQuantity });
                Assert.NotEqual(Sage.Accounting.OrderProcessing.DocumentStatusEnum.Cancelled, Reread(first).DocumentStatus);
                Assert.Equal(Sage.Accounting.OrderProcessing.DocumentStatusEnum.Cancelled, Reread(second).DocumentStatus);
                Assert.Equal(new[] { 20m, 20m }, new[] { Reread(first).TotalNetValue, Reread(second).TotalNetValue });
                Assert.Equal(6, Free(bolt));
            }
        }

        [Fact]
        public void MultipleOrders_AFileOfInvoiceNumbers_ListsTheOrdersInvoiced()
        {
            using (var company = new Company())
            using (var form = new CancelMultipleOrdersForm())
            {
                var sales = new Sales();
                var bolt = sales.Item("BOLT");
                sales.Order((bolt, 1, 0));
                var invoiced = sales.Order((bolt, 2, 2));
                Helpers.SOP.DespatchOrder(invoiced, new List<OrderLineToShip> { new OrderLineToShip { ItemCode = "BOLT", QuantityToShip = 2 } }, DateTime.Today, false);
                Helpers.SOP.Invoice(invoiced);
                var invoices = new SOPInvoiceCredits();
                invoices.Find();
                var file = Path.Combine(company.Folder, "invoices.csv");
                // The file holds an invoice number, not an order number. The list must end with
                // only the order that invoice came from, not the uninvoiced order.
                File.WriteAllLines(file, new[] { invoices.First.DocumentNo });

                // The screen's own handler: its warning closed, the file chosen in its open dialog
                var dialog = Field<OpenFileDialog>(form, "openFileDialog");
                // The handler shows a warning and then an open-file dialog, both on the UI thread.
                // This timer closes the warning and, once the dialog's inner form is visible,
                // enters the file name and presses Open.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (o, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        box.Close();
                    // Until the dialog's inner form is shown, there is nothing to fill in.
                    if (Field<Form>(dialog, "form")?.Visible != true)
                        return;
                    Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                    Field<Button>(dialog, "openSaveButton").PerformClick();
                };
                timer.Start();
                // Looked up on BaseMultipleOrdersForm because the handler is private there. A
                // lookup on the derived type, as Handle does, does not find a base type's private
                // method.
                typeof(BaseMultipleOrdersForm).GetMethod("buttonUnselect_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                timer.Stop();

                var list = Field<Sage.ObjectStore.Controls.List>(form, "list");
                Assert.Equal(new[] { invoiced.DocumentNo }, list.Items.Cast<Sage.Common.Controls.ListItem>().Select(i => ((SOPOrderItem)i.DataSource).DocumentNo));
            }
        }
    }
}
