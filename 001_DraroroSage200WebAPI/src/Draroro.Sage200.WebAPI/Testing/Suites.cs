/*
 * Four suites that drive the company routes the way a client would, each built from chains of Call
 * steps. Every Call names the step it follows as its last argument, and creation calls capture the
 * new document number through their callback for the routes that come after them. The sales and
 * purchase suites each run an order chain and a return chain that both start from the dataset
 * step. The ledger suite hangs all its calls on the dataset step, and the stock suite runs one
 * chain on a single item route.
 */
using Draroro.Sage200.API.Testing;

namespace Draroro.Sage200.WebAPI.Testing {
	/// <summary>A sales order acknowledged, allocated, despatched, invoiced and posted; a sales return received, credited and posted.</summary>
	public class SalesSuite : TestSuite {
		public override string Name => "sales";
		public override string Description => "Sales orders and returns: create, acknowledge, allocate, despatch, invoice / receive, credit, post";

		protected override TestStep Steps(TestContext context, TestStep dataset) {
			var d = context.Dataset;
			string order = null, returned = null;
			// One line of quantity 1 of the discovered item, shared by the order and the return.
			var lines = new[] { new { ItemCode = d.Item, Quantity = 1 } };

			var created = Call(context, "create sales order", "POST", "SalesOrders",
				new { Customer = d.Customer, Warehouse = d.Warehouse, CustomerDocumentNo = context.Reference("so"), Lines = lines }, r => order = (string)r, dataset);
			// The route is built after the create call returns, so it carries the order number
			// only if the callback has set it by then; otherwise order is still null here.
			var acknowledged = Call(context, "acknowledge sales order", "POST", "SalesOrders/" + order + "/Acknowledge", null, null, created);
			var allocated = Call(context, "allocate sales order", "POST", "SalesOrders/" + order + "/Allocate", null, null, acknowledged);
			var despatched = Call(context, "despatch sales order", "POST", "SalesOrders/" + order + "/Despatch", null, null, allocated);
			var invoiced = Call(context, "invoice sales order", "POST", "SalesOrders/" + order + "/Invoice", null, null, despatched);
			Call(context, "post sales order invoice", "POST", "SalesOrders/" + order + "/Post", null, null, invoiced);

			// The return chain follows the dataset step rather than the order chain's last step.
			var createdReturn = Call(context, "create sales return", "POST", "SalesReturns",
				new { Customer = d.Customer, Warehouse = d.Warehouse, CustomerDocumentNo = context.Reference("sr"), Lines = lines }, r => returned = (string)r, dataset);
			var received = Call(context, "receive sales return", "POST", "SalesReturns/" + returned + "/Receive", null, null, createdReturn);
			var credited = Call(context, "credit sales return", "POST", "SalesReturns/" + returned + "/Credit", null, null, received);
			return Call(context, "post sales return credit", "POST", "SalesReturns/" + returned + "/Post", null, null, credited);
		}
	}

	/// <summary>A purchase order received and invoiced; a purchase return returned and credited.</summary>
	public class PurchaseSuite : TestSuite {
		public override string Name => "purchases";
		public override string Description => "Purchase orders and returns: create, receive, invoice / return, credit";

		protected override TestStep Steps(TestContext context, TestStep dataset) {
			var d = context.Dataset;
			string order = null, returned = null;
			var lines = new[] { new { ItemCode = d.Item, Quantity = 1 } };

			var created = Call(context, "create purchase order", "POST", "PurchaseOrders", new { Supplier = d.Supplier, Warehouse = d.Warehouse, Lines = lines }, r => order = (string)r, dataset);
			// Receive sends a GRN reference and Invoice a supplier reference, each made by
			// context.Reference with its own tag.
			var received = Call(context, "receive purchase order", "POST", "PurchaseOrders/" + order + "/Receive", new { GRN = context.Reference("grn") }, null, created);
			Call(context, "invoice purchase order", "POST", "PurchaseOrders/" + order + "/Invoice", new { Reference = context.Reference("pinv") }, null, received);

			var createdReturn = Call(context, "create purchase return", "POST", "PurchaseReturns", new { Supplier = d.Supplier, Warehouse = d.Warehouse, Lines = lines }, r => returned = (string)r, dataset);
			var goneBack = Call(context, "return goods", "POST", "PurchaseReturns/" + returned + "/Return", null, null, createdReturn);
			return Call(context, "credit purchase return", "POST", "PurchaseReturns/" + returned + "/Credit", new { Reference = context.Reference("pcn") }, null, goneBack);
		}
	}

	/// <summary>Invoices, receipts and payments posted straight to the customer's and supplier's accounts.</summary>
	public class LedgerSuite : TestSuite {
		public override string Name => "ledger";
		public override string Description => "Sales and purchase ledger: invoice, credit note, receipt, payment";

		protected override TestStep Steps(TestContext context, TestStep dataset) {
			var d = context.Dataset;
			// One nominal line with a goods value of 10 and the dataset's tax code, used for the
			// invoices and the credit note alike; receipts and payments are for 1.
			var lines = new[] { new { Nominal = d.Nominal, CostCentre = d.NominalCostCentre, Department = d.NominalDepartment, TaxCode = d.TaxCode, GoodsValue = 10m } };

			// Each ledger call follows the dataset step, not the call before it.
			Call(context, "sales invoice", "POST", "Customers/" + d.Customer + "/Invoices", new { Reference = context.Reference("sin"), Lines = lines }, null, dataset);
			Call(context, "sales credit note", "POST", "Customers/" + d.Customer + "/CreditNotes", new { Reference = context.Reference("scn"), Lines = lines }, null, dataset);
			Call(context, "sales receipt", "POST", "Customers/" + d.Customer + "/Receipts", new { BankAccount = d.Bank, Reference = context.Reference("rec"), Value = 1m }, null, dataset);
			Call(context, "purchase invoice", "POST", "Suppliers/" + d.Supplier + "/Invoices", new { Reference = context.Reference("pin"), Lines = lines }, null, dataset);
			return Call(context, "purchase payment", "POST", "Suppliers/" + d.Supplier + "/Payments", new { BankAccount = d.Bank, Reference = context.Reference("pay"), Value = 1m }, null, dataset);
		}
	}

	/// <summary>An item's levels read, then goods in, a write-off and a transfer to the second warehouse.</summary>
	public class StockSuite : TestSuite {
		public override string Name => "stock";
		public override string Description => "Stock: levels, goods in, write-off, transfer";

		protected override TestStep Steps(TestContext context, TestStep dataset) {
			var d = context.Dataset;
			// Unlike the other suites' routes, this one is spelled in full (v1, company and item
			// code), matching the stock controller's route.
			string route = "v1/" + context.Company + "/stock/" + d.Item;

			var levels = Call(context, "stock levels", "GET", route, null, null, dataset);
			// Goods in adds 1 and the write-off removes 1, so when both succeed the item's level
			// ends where it started before any transfer.
			var goodsIn = Call(context, "goods in", "POST", route, new { Type = "GoodsIn", Warehouse = d.Warehouse, Quantity = 1, CostPrice = 1m, Reference = context.Reference("in") }, null, levels);
			var writeOff = Call(context, "write off", "POST", route, new { Type = "WriteOff", Warehouse = d.Warehouse, Quantity = 1, WriteOffCategory = d.WriteOffCategory, Reference = context.Reference("off") }, null, goodsIn);

			// The transfer is skipped only when discovery passed and found no second warehouse. If
			// discovery did not pass, the transfer call is still made, following the write-off.
			if ((dataset.Outcome == TestOutcome.PASS) && (d.Warehouse2 == null)) {
				return context.Skip("transfer", "the company has one warehouse");
			}

			return Call(context, "transfer", "POST", route, new { Type = "Transfer", Warehouse = d.Warehouse, ToWarehouse = d.Warehouse2, Quantity = 1, Reference = context.Reference("tr") }, null, writeOff);
		}
	}
}
