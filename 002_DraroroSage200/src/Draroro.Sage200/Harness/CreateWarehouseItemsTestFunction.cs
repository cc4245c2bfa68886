using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sage.Accounting.Stock;
using Sage.MMS.Controls;
using Sage.ObjectStore;
using Draroro.Sage200.Coordinators.Stock;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Forms.Stock;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Harness
{
	/// <summary>
	/// A console function that acts as a crude test harness for CreateWarehouseItemsCoordinator and for the form that
	/// drives it.  Failed checks and unhandled exceptions are counted, and any failures end the function with an exception.
	/// </summary>
	public class CreateWarehouseItemsTestFunction : ConsoleFunction
	{
		// How-to-use instructions:
		// "parse <file>" show information about instructions in the file.
		// "load <warehouse> all" show information about how all the items in that warehouse would be processed
		// "load <warehouse> group <code>" same but for all items that have the product group
		// "load <warehouse> file <filename>" same but for all items listed in the file
		// "create <warehouse> all|group <code>|file <filename>" same but adding those that are missing
		// "show <warehouse> <code>..." the warehouse and the listed items in it
		// "sample <filename> <number>[ <skip>]" create a sample file
		// "create-warehouse <name>" create an empty warehouse, or reuse the one with that name
		// "delete-warehouse <name>" delete a warehouse
		// "forms <warehouse> <file>" drive the create stock items in warehouse form and check its behaviour

		const string usage = @"Usage: parse <file> | load <warehouse> all|group <code>|file <file> | create <warehouse> all|group <code>|file <file> [reorder minimum maximum] | show <warehouse> [code...] | sample <file> <count> [skip] | create-warehouse <name> | delete-warehouse <name> | forms <warehouse> <file>";
		private int failedTestsCount;

		public override void Start(string[] Arguments)
		{
			// A null or empty argument list gives an empty command, which falls through to the
			// usage text.
			string command = Arguments?.Length > 0 ? Arguments[0].ToLowerInvariant() : "";
			// The command word is dropped, so args[0] is its first operand. A missing operand
			// throws IndexOutOfRangeException, which the catch below counts as a failure.
			var args = Arguments?.Skip(1).ToArray() ?? new string[0];
			try
			{
				switch (command)
				{
					case "parse": Parse(args[0]); break;
					case "load": Process(args, false); break;
					case "create": Process(args, true); break;
					case "show": ShowItems(args[0], args.Skip(1).ToList()); break;
					case "sample": MakeSample(args[0], int.Parse(args[1]), args.Length > 2 ? int.Parse(args[2]) : 0); break;
					case "create-warehouse": NewWarehouse(args[0]); break;
					case "delete-warehouse": DeleteWarehouse(args[0]); break;
					case "forms": FormsDriven(args[0], args[1]); break;
					default: Console.WriteLine(usage); break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("An unhandled " + ex.GetType().Name + ": " + ex.Message);
				Console.WriteLine(ex.StackTrace);
				// An unhandled exception counts as one failed test, so the final check still ends
				// the run with an exception.
				this.failedTestsCount++;
			}
			// If I have a console function as a test harness, I want the exit code to say that some tests have failed
			if (this.failedTestsCount > 0) throw new System.ApplicationException($"{this.failedTestsCount} tests failed");
		}

		private void AssertStep(bool condition, string message)
		{
			// Passes are only logged, while failures are logged as errors and counted towards the
			// exception raised at the end of Start.
			if (condition) Log.Info("Passed: " + message);
			else { this.failedTestsCount++; Log.Error("FAILED: " + message); }
		}

		private static void Parse(string file)
		{
			var errors = new List<GenericError>();
			var actions = CreateWarehouseItemsCoordinator.ParseFile(file, errors);
			Console.WriteLine($"{actions.Count} actions and {errors.Count} errors");
			foreach (var action in actions)
			{
				Console.WriteLine($"{action.Line}: {action.Code} {Decimal(action.ReorderLevel)}/{Decimal(action.MinimumLevel)}/{Decimal(action.MaximumLevel)}");
			}
			foreach (var error in errors)
			{
				Console.WriteLine("Line " + error.Reference + ": " + error.Message);
			}
		}

		/// <summary>
		/// A null level shows as "blank". Otherwise the value is formatted with three decimals in
		/// the current culture, so 2.5 becomes "2.500".
		/// </summary>
		private static string Decimal(decimal? value) => value.HasValue ? value.Value.ToString("N3") : "blank";

		private static void Process(string[] args, bool create)
		{
			var warehouse = WarehouseInternal(args[0]);
			var selection = args[1].ToLowerInvariant();
			// n is the index of the first optional level argument, because "all" takes no operand
			// while "group" and "file" take one. For "create W group G 5 1 10", args is [W, group,
			// G, 5, 1, 10], n is 3 and the levels are 5/1/10.
			int n = selection == "all" ? 2 : 3;
			var levels = new decimal[3];
			// Levels are read in invariant culture so "1.5" parses the same under any regional
			// setting. A level that is not given becomes 0.
			for (int i = 0; i < 3; i++) levels[i] = args.Length > n + i ? decimal.Parse(args[n + i], CultureInfo.InvariantCulture) : 0;
			var processor = new CreateWarehouseItemsCoordinator(warehouse.Warehouse, levels[0], levels[1], levels[2]);
			var stopwatch = Stopwatch.StartNew();
			switch (selection)
			{
				case "all": processor.LoadAllItems(); break;
				case "group": processor.LoadProductGroup(ProductGroupInternal(args[2])); break;
				case "file": processor.LoadFile(args[2]); break;
				default: throw new System.ApplicationException("Expected all, group or file");
			}
			Console.WriteLine($"{processor.Items.Count} items, {warehouse.Name}, {selection}, {stopwatch.ElapsedMilliseconds}ms, {processor.Errors.Count} errors, {levels[0]:n3}/{levels[1]:n3}/{levels[2]:n3}");
			// Only the first ten items are listed, to keep the output short for large warehouses.
			foreach (var item in processor.Items.Take(10)) Console.WriteLine($"  {item.Code} {item.StockItem} {Decimal(item.ReorderLevel)}/{Decimal(item.MinimumLevel)}/{Decimal(item.MaximumLevel)}");
			if (processor.Items.Count > 10) Console.WriteLine($"  and {processor.Items.Count - 10} more");
			foreach (var error in processor.Errors) Console.WriteLine("  " + error.Reference + ": " + error.Message);
			// Nothing is created unless this is a create run and the load reported no errors.
			if (!create || processor.Errors.Count > 0) { Console.WriteLine(create ? "...and not creating items because there were errors" : "...and not changing anything because this is only a load"); return; }
			// Now apply the changes and time the apply separately from the parsing and loading
			var itemsBefore = CountItemsInternal(warehouse);
			stopwatch.Restart();
			var errors = processor.Process();
			stopwatch.Stop();
			// The zero-item guard avoids a division by zero. The per-item figure is an integer
			// division, so 950ms over 100 items shows 9.
			Console.WriteLine($"{processor.Summary} in {stopwatch.Elapsed.TotalSeconds:n2}s - {(processor.Items.Count == 0 ? 0 : stopwatch.ElapsedMilliseconds / processor.Items.Count)}ms per item");
			// At most fifty apply errors are printed, followed by a count of the rest.
			foreach (var error in errors.Take(50)) Console.WriteLine("  " + error.Reference + ": " + error.Message);
			if (errors.Count > 50) Console.WriteLine($"  and {errors.Count - 50} more");
			Console.WriteLine($"Warehouse {warehouse.Name} now has {CountItemsInternal(warehouse)} items, formerly {itemsBefore}");
		}

		private static Warehouse WarehouseInternal(string name)
		{
			var warehouses = new Warehouses();
			warehouses.Query.Filters.Add(new Filter("Name", name));
			warehouses.Find();
			// Only the first match is used if several warehouses share the name.
			if (warehouses.First == null) throw new System.ApplicationException("Warehouse " + name + " doesn't exist");
			return warehouses.First;
		}

		private static ProductGroup ProductGroupInternal(string code)
		{
			var groups = new ProductGroups();
			groups.Query.Filters.Add(new Filter("ProductGroup", code));
			groups.Find();
			if (groups.First == null) throw new System.ApplicationException("Product group " + code + " doesn't exist");
			return groups.First;
		}

		private static int CountItemsInternal(Warehouse warehouse)
		{
			var items = new WarehouseItems();
			items.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
			items.Find();
			return items.Count;
		}

		private static void ShowItems(string name, List<string> codes)
		{
			var warehouse = WarehouseInternal(name);
			Console.WriteLine($"{warehouse.Name}, number {warehouse.Warehouse}, {CountItemsInternal(warehouse)} items");
			foreach (var code in codes)
			{
				var stockItems = new StockItems();
				stockItems.Query.Filters.Add(new Filter("Item", code));
				stockItems.Find();
				if (stockItems.First == null) { Console.WriteLine($"  {code} isn't a stock item"); continue; }
				var items = new WarehouseItems();
				items.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
				items.Query.Filters.Add(new Filter("StockItem", stockItems.First.Item));
				items.Find();
				var item = items.First;
				if (item == null) { Console.WriteLine($"  {code} doesn't exist in warehouse\n"); continue; }
				string bins = string.Join(", ", BinItemsInternal(item).Select(p => p.BinName));
				Console.WriteLine($"  {code}: {item.ReorderLevel} {item.MinimumLevel} {item.MaximumLevel} [{bins}]");
			}
		}

		private static List<BinItem> BinItemsInternal(WarehouseItem item)
		{
			var bins = new BinItems();
			bins.Query.Filters.Add(new Filter("WarehouseItem", item.WarehouseItem));
			bins.Find();
			return bins.Cast<BinItem>().ToList();
		}

		private static void MakeSample(string file, int count, int skip)
		{
			var items = new StockItems();
			items.Query.Sorts.Add(new Sort("Item", true));
			items.Find();
			var content = new StringBuilder();
			content.AppendLine("-- Sample CREATE file - delete this line when you've read it");
			int number = 0;
			// The sort by Item gives skip and count a repeatable range of items.
			foreach (var item in items.Cast<StockItem>().Skip(skip).Take(count))
			{
				number++;
				// Codes containing a space are wrapped in double quotes. Other codes are written
				// bare.
				string code = item.Code.Contains(" ") ? "\"" + item.Code + "\"" : item.Code;
				// Every third line carries levels, and the rest carry the code alone. Item 3
				// writes "code, 3, 1, 30", because 3 / 2 truncates to 1.
				content.AppendLine(number % 3 == 0 ? $"{code}, {number}, {number / 2}, {number * 10}" : code);
			}
			File.WriteAllText(file, content.ToString(), Encoding.UTF8);
			Console.WriteLine($"Written {file} with {number} items");
		}

		private static void NewWarehouse(string name)
		{
			var nameOnly = new Warehouses();
			nameOnly.Query.Filters.Add(new Filter("Name", name));
			nameOnly.Find();
			// An existing warehouse with the same name is reused, so running this twice never
			// makes a second one.
			if (nameOnly.First != null)
			{
				Console.WriteLine($"Reusing warehouse {name}, {nameOnly.First.Warehouse}");
				return;
			}
			var warehouse = new Warehouse { Name = name };
			warehouse.Update();
			Console.WriteLine($"Created warehouse {name}, {warehouse.Warehouse}");
		}

		private static void DeleteWarehouse(string name)
		{
			var warehouse = WarehouseInternal(name);
			var items = new WarehouseItems();
			items.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
			items.Find();
			var itemList = items.Cast<WarehouseItem>().ToList();
			// Every item is checked for confirmed or unconfirmed stock before anything is deleted,
			// so a refusal leaves the warehouse untouched.
			if (itemList.Any(i => i.ConfirmedQtyInStock != 0 || i.UnconfirmedQtyInStock != 0)) throw new System.ApplicationException("Warehouse " + name + " has stock in it so Sage won't delete it");
			var watch = Stopwatch.StartNew();
			int deleted = 0;
			// Each item gets its own transaction, so a failure partway through leaves the earlier
			// items already deleted.
			foreach (var item in itemList)
			{
				// The bin items go before the warehouse item they belong to, both in one transaction
				using (var transaction = new PersistentObjectTransaction())
				{
					foreach (var bin in BinItemsInternal(item)) bin.Delete();
					item.Delete();
					transaction.Commit();
				}
				deleted++;
			}
			// The warehouse itself goes only after all its items, and outside any transaction.
			warehouse.Delete();
			Console.WriteLine($"Deleted warehouse {name} and its {deleted} items in {watch.Elapsed.TotalSeconds:n1}s");
		}

		/// <summary>
		/// Drives the Create Stock Items in Warehouse form off screen: checks how the radio choices enable the other controls,
		/// then presses OK after each kind of preparation and checks the dialogs raised, and finally that the warehouse
		/// still has as many items as before.
		/// </summary>
		private void FormsDriven(string warehouseName, string file)
		{
			// This is an instance method because its checks go through AssertStep and update the
			// failure count.
			var warehouse = WarehouseInternal(warehouseName);
			int itemsBefore = CountItemsInternal(warehouse);
			FormCapture.Run(() =>
			{
				using (var form = new CreateStockItemsInWarehouseForm())
				{
					FormCapture.ShowOffScreen(form);
					AssertStep(Find<RadioButton>(form, "_reorderAll").Checked && !Find<Control>(form, "_warehouseNameTextBox").Enabled && !Find<Control>(form, "_findFileButton").Enabled && !Find<Control>(form, "_fileNameTextBox").Enabled, "A1 => _reorderAll radio is the enabled one");
					// The form is pumped after each radio change, before the enabled states are
					// checked.
					Find<RadioButton>(form, "_reorderSelect").Checked = true; FormCapture.Pump();
					AssertStep(!Find<RadioButton>(form, "_reorderAll").Checked && Find<Control>(form, "_warehouseNameTextBox").Enabled && !Find<Control>(form, "_findFileButton").Enabled, "A2 => _reorderSelect radio is the enabled one");
					Find<RadioButton>(form, "_reorderFile").Checked = true; FormCapture.Pump();
					AssertStep(!Find<RadioButton>(form, "_reorderSelect").Checked && !Find<Control>(form, "_warehouseNameTextBox").Enabled && Find<Control>(form, "_findFileButton").Enabled && Find<Control>(form, "_fileNameTextBox").Enabled, "A3 => _reorderFile radio is the enabled one");
					form.Close();
				}
			});
			// B1: no preparation at all
			Capture(f => { }, 1, "B1-F1_Warehouse", "found no warehouse previously selected");
			// C1: a warehouse prefilled, with and without a radio choice
			Capture(f => SetWarehouse(f, warehouse), 1, "C1-F2_ProductGroup filled on common data", "warehouse prefilled");
			Capture(f => { SetWarehouse(f, warehouse); Find<RadioButton>(f, "_reorderGroup").Checked = true; }, 1, "C1-F4_ProductGroup filled on reorder GROUP", "warehouse prefilled with reorder GROUP");
			// D1: a warehouse prefilled with the stock selection file filled
			Capture(f => { SetWarehouse(f, warehouse); Find<RadioButton>(f, "_reorderSelect2").Checked = true; Find<Control>(f, "_fileNameTextBox").Text = file; }, 1, "D1-F5_StockSelectionFile filled", "warehouse prefilled with a stock selection file");
			// F1: a warehouse prefilled with reorder ALL
			Capture(f => { SetWarehouse(f, warehouse); Find<RadioButton>(f, "_reorderAll").Checked = true; }, 1, "F1-F10_Button_Go", "warehouse prefilled with reorder ALL");
			// Pressing OK in each scenario above must not have added or removed any warehouse
			// items.
			AssertStep(CountItemsInternal(warehouse) == itemsBefore, $"Warehouse {warehouse.Name} still has {itemsBefore} items");
		}

		/// <summary>
		/// A scenario passes only when exactly expectedDialogs dialogs were captured and their
		/// joined text contains expected.
		/// </summary>
		private void Capture(Action<Form> Prepare, int expectedDialogs, string expected, string description)
		{
			FormCapture.Run(() =>
			{
				using (var form = new CreateStockItemsInWarehouseForm())
				{
					FormCapture.ShowOffScreen(form);
					Prepare(form);
					FormCapture.Pump();
					Find<Button>(form, "_okButton").PerformClick();
					FormCapture.Pump();
					form.Close();
				}
			});
			// The dialogs are read after Run returns, joined with " | " for the log message.
			string dialogs = string.Join(" | ", FormCapture.Dialogs);
			AssertStep(FormCapture.Dialogs.Count == expectedDialogs && dialogs.Contains(expected), $"{description} => {dialogs}");
		}

		private static void SetWarehouse(Form form, Warehouse warehouse) => Find<WarehousesLookup>(form, "_warehousesDropDown").Warehouse = warehouse;

		/// <summary>
		/// The search includes nested containers and takes the first match. A missing control, or
		/// one of another type, throws rather than returning null.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control => form.Controls.Find(name, true).FirstOrDefault() as T ?? throw new System.ApplicationException($"{form.Name} has no {typeof(T).Name} called {name}");
	}
}
