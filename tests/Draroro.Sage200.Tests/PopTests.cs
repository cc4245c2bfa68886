using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Draroro.Sage200.Models.POP;
using Xunit;

namespace Draroro.Sage200.Tests
{
    public class PopTests
    {
        [Fact]
        public void Options_save_landed_costs()
        {
            using (new Company())
            {
                using (var form = new Draroro.Sage200.Forms.POP.OptionsForm())
                {
                    // The check box and the OK handler are private, so they are reached by
                    // reflection.
                    var box = (CheckBox)typeof(Draroro.Sage200.Forms.POP.OptionsForm).GetField("OptionCheckBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    // Reading Handle creates the control, so its binding is live; the next assert
                    // checks this.
                    var handle = box.Handle;
                    box.Checked = true;
                    Assert.True(box.DataBindings[0].IsBinding);
                    // Pushes Checked into the bound setting before OK saves it.
                    box.DataBindings[0].WriteValue();
                    typeof(Draroro.Sage200.Forms.POP.OptionsForm).GetMethod("OKToolStripButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
                }

                // Fetched again, so the saved value is what is checked.
                Assert.True(QUAVONEXSettings.Fetch().POPEnableLandedCosts);
            }
        }

        [Fact]
        public void Purchase_order_created_received_and_invoiced()
        {
            using (new Company())
            {
                var vat = new TaxCode { Code = 1, Name = "Standard", TaxRate = 20 };
                vat.Update();
                var supplier = new Supplier { Reference = "SUP001", Name = "Supplier", DefaultTaxCode = vat };
                supplier.Update();
                var warehouse = new Warehouse { Name = "Main" };
                warehouse.Update();
                var item = new StockItem { Code = "BOLT", Name = "Bolt" };
                item.Update();
                item.AddLocation("Unspecified", warehouse);

                var key = Helpers.POP.CreateOrder(supplier, "PO1", "S-1", DateTime.Today, DateTime.MinValue, new List<PurchaseOrderLine> { new PurchaseOrderLine { Item = item, Quantity = 10, UnitPrice = 2 } }, new List<string> { "A1" });
                var order = new POPOrder();
                order.Read(key);
                // The single analysis code given lands in the order's first analysis slot.
                Assert.Equal("A1", order.OrderReturnAnaCode1);

                Helpers.POP.ReceiveOrder(order, "GRN1", new List<OrderLineToReceive> { new OrderLineToReceive(0, "BOLT", 6) });
                Assert.Equal(6, item.Warehouses.Cast<WarehouseItem>().Single().ConfirmedQtyInStock);

                Helpers.POP.MatchInvoiceToOrder(order, "INV9", DateTime.Today, new List<OrderLineToInvoice> { new OrderLineToInvoice(0, "BOLT", 6, 2.5m) });

                var posted = new PostedPurchaseAccountEntries();
                posted.Find();
                var invoice = posted.Cast<PostedPurchaseAccountEntry>().Single();
                Assert.Equal("INV9", invoice.InstrumentNo);
                // Invoiced at 2.5 rather than the order price of 2: 6 × 2.5 = 15.
                Assert.Equal(15m, invoice.DocumentNetValue);
                var line = new POPOrderReturnLine();
                line.Read(order.Lines.First.POPOrderReturnLine);
                Assert.Equal(6, line.InvoiceCreditQuantity);
                // All six received are already invoiced, so matching one more is refused.
                Assert.Throws<ApplicationException>(() => Helpers.POP.MatchInvoiceToOrder(order, "INV10", DateTime.Today, new List<OrderLineToInvoice> { new OrderLineToInvoice(0, "BOLT", 1, null) }));
            }
        }
    }
}
