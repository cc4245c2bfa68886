/*
 * Fills a run's test dataset on the company's own Sage session: the step connects first, then
 * Discover settles each value. The order matters because later picks depend on earlier ones:
 * warehouse before item, item before the second item, customer before tax code. Every value gets a
 * note saying whether it was supplied or how it was found. The step passes only when customer,
 * supplier, item and warehouse are all set; the rest may stay null. A supplied value that fails
 * its check throws out of Discover.
 */
using System;
using System.Linq;
using Draroro.Sage200.API.Common;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Testing;
using Sage.Accounting.CashBook;
using Sage.Accounting.NominalLedger;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Sage.ObjectStore;

namespace Draroro.Sage200.WebAPI.Testing {
	/// <summary>
	/// Step 1 of a run, "Discover dataset": on the company's session, checks each value supplied (a supplied value is
	/// never replaced; an unusable one fails the step) and fills each blank from the company's master files, noting why.
	/// </summary>
	public class DatasetDiscovery : TestSuite {
		public override string Name => "dataset";
		public override string Description => "Discover dataset: the customer, supplier, items, warehouses, bank, tax code, nominal and write-off category the suites use";

		protected override TestStep Steps(TestContext context, TestStep dataset) {
			return context.Step("Discover dataset", step => {
				Connector.GetConnection(context.Company);
				Discover(context.Dataset);
				step.Assert((context.Dataset.Customer != null) && (context.Dataset.Supplier != null) && (context.Dataset.Item != null) && (context.Dataset.Warehouse != null),
					"the company has a customer, a supplier and an item in stock");
			});
		}

		/// <summary>On the connected company: checks the values supplied and fills the blanks.</summary>
		public static void Discover(TestDataset d) {
			d.Customer = Use(d, "customer", d.Customer, v => Resolve.Customer(v), () => All<Customer>(new Customers()).Select(c => c.Reference).FirstOrDefault(), "the first customer account");
			d.Supplier = Use(d, "supplier", d.Supplier, v => Resolve.Supplier(v), () => All<Supplier>(new Suppliers()).Select(s => s.Reference).FirstOrDefault(), "the first supplier account");

			var holdings = All<WarehouseItem>(new WarehouseItems());
			// Holdings are grouped by warehouse name and ranked by total confirmed stock, counting
			// only the supplied item if there is one. With A holding X 5 and Y 3 and B holding X
			// 10, B wins 10 to 8, but a supplied item Y picks A.
			d.Warehouse = Use(d, "warehouse", d.Warehouse, v => Resolve.Warehouse(v), () => holdings.Where(h => d.Item == null || h.Item.Code == d.Item)
				.GroupBy(h => h.Warehouse.Name).OrderByDescending(g => g.Sum(h => h.ConfirmedQtyInStock)).Select(g => g.Key).FirstOrDefault(), "the warehouse with the most stock");
			// Candidates are the items with free stock in the chosen warehouse, largest confirmed
			// quantity first. The first becomes Item and the next different code becomes Item2,
			// which stays null if there is only one.
			var held = holdings.Where(h => h.Warehouse.Name == d.Warehouse && h.FreeStockAvailable > 0).OrderByDescending(h => h.ConfirmedQtyInStock).Select(h => h.Item.Code).ToList();
			// A supplied item must be held in the chosen warehouse, whereas a supplied Item2 need
			// only be a stock item.
			d.Item = Use(d, "item", d.Item, v => Resolve.WarehouseItem(Resolve.Warehouse(d.Warehouse), Resolve.StockItem(v)), () => held.FirstOrDefault(), "the item with the most free stock there");
			d.Item2 = Use(d, "item2", d.Item2, v => Resolve.StockItem(v), () => held.FirstOrDefault(code => code != d.Item), "the next such item");
			d.Warehouse2 = Use(d, "warehouse2", d.Warehouse2, v => Resolve.Warehouse(v), () => All<Warehouse>(new Warehouses()).Select(w => w.Name).FirstOrDefault(name => name != d.Warehouse), "the next warehouse");
			d.Bank = Use(d, "bank", d.Bank, v => Resolve.Bank(v), () => All<Bank>(new Banks()).Select(b => b.Reference).FirstOrDefault(), "the first bank account");

			if (d.TaxCode.HasValue) {
				Resolve.TaxCode(d.TaxCode.Value);
				d.Notes.Add("taxCode " + d.TaxCode + ": supplied");
			}
			else {
				// With no customer, or a customer without a default tax code, the first tax code
				// is taken. The customer is resolved again here to read its default.
				d.TaxCode = (d.Customer == null ? null : Resolve.Customer(d.Customer).DefaultTaxCode?.Code) ?? All<TaxCode>(new TaxCodes()).Select(t => (short?)t.Code).FirstOrDefault();
				d.Notes.Add("taxCode " + d.TaxCode + ": the customer's default, else the first tax code");
			}

			if (d.Nominal != null) {
				// A supplied nominal is checked together with whatever cost centre and department
				// came with it, null included.
				Resolve.Nominal(d.Nominal, d.NominalCostCentre, d.NominalDepartment);
				d.Notes.Add("nominal " + d.Nominal + ": supplied");
			}
			else {
				var nominal = All<NominalCode>(new NominalCodes()).FirstOrDefault();
				d.Nominal = nominal?.Reference;
				d.NominalCostCentre = nominal?.CostCentre;
				d.NominalDepartment = nominal?.Department;
				d.Notes.Add("nominal " + d.Nominal + ": the first nominal account");
			}

			d.WriteOffCategory = Use(d, "writeOffCategory", d.WriteOffCategory, v => Resolve.WriteOffCategory(v), () => All<WriteOffCategory>(new WriteOffCategories()).Select(c => c.Name).FirstOrDefault(), "the first write-off category");
		}

		// A supplied value, checked; else the discovered one. Either way the notes say which and why.
		private static string Use(TestDataset d, string name, string supplied, Action<string> check, Func<string> discover, string why) {
			// A whitespace value counts as blank, so it is replaced by discovery rather than
			// checked.
			if (!string.IsNullOrWhiteSpace(supplied)) {
				check(supplied);
				d.Notes.Add(name + " " + supplied + ": supplied");
				return supplied;
			}

			string found = discover();
			d.Notes.Add(name + " " + (found ?? "(none)") + ": " + why);
			return found;
		}

		private static T[] All<T>(PersistentObjectCollection collection) {
			// The whole collection is loaded into an array, so the holdings read once serve both
			// the warehouse choice and the item choice.
			collection.Find();
			return collection.Cast<T>().ToArray();
		}
	}
}
