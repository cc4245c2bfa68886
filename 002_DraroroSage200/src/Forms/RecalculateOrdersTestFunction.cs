/*
 * A console harness that runs the bulk sales-order re-calculation form against real orders and
 * checks what it leaves in the database. Start takes the first argument as an action and passes
 * control to it. "show" prints a snapshot of each order. "recalc" snapshots the orders, drives the
 * form's ProcessItem for each one, then re-reads the orders and compares prices, discounts and
 * totals. "sample" picks random orders, and "forms" checks the form's layout and its tip-off
 * dialog. Failures raise the shared errorCount, and Start throws once the action ends if any were
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.ObjectStore;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Forms.SOP;
using Draroro.Sage200.Helpers;

namespace Draroro.Sage200.Harness
{
	/// <summary>
	/// Tests <see cref="RecalculateMultipleOrdersForm"/>. Usage:
	/// <list type="bullet">
	/// <item>Shows all lines of one or more sales orders:
	/// <c>show 123</c> or <c>show 123 234</c> for sales orders 123 and 234.</item>
	/// <item>Runs the bulk re-calculation:
	/// <c>recalc &lt;yes|no&gt; &lt;docnos...&gt;</c></item>
	/// <item>Selects <c>&lt;count&gt;</c> random orders and runs the bulk re-calculation without updating prices.
	/// Also reports the order nos of those orders:
	/// <c>sample &lt;count&gt;</c></item>
	/// </list>
	/// </summary>
	public class RecalculateOrdersTestFunction : ConsoleFunction
	{
		/// <summary>
		/// Printed when the action is missing or not recognised.
		/// </summary>
		private const string Usage = "Usage: show <document no...> | recalc <yes|no> <document no...> | sample <count> | forms";

		/// <summary>
		/// Running count of failures, shared by Check, by Recalc when the form reports an error,
		/// and by Start's catch block; Start throws if it is nonzero after the action runs.
		/// </summary>
		private int errorCount;

		/// <summary>
		/// Don't send the results by registry email.
		/// </summary>
		public override bool SuppressResultsEmail => true;

		/// <summary>
		/// Allows the function to be run by the library test harness.
		/// </summary>
		/// <param name="Arguments">Command line parameters appended to the
		/// command that starts the test harness.</param>
		public override void Start(string[] Arguments)
		{
			// Null or empty arguments give an empty action, which falls to the default case and
			// prints the usage text.
			string action = Arguments?.Length > 0 ? Arguments[0].ToLowerInvariant() : "";
			// The arguments after the action word; for example "recalc yes 123 234" leaves ["yes",
			// "123", "234"].
			string[] args = Arguments?.Skip(1).ToArray() ?? new string[] { };

			try
			{
				switch (action)
				{
					case "show":
						foreach (var documentNo in args)
							Show(Gather(ReadOrderByDocumentNo(documentNo)));
						break;

					case "recalc":
						// The first argument is the overwrite flag, and any value other than "yes"
						// in any letter case means no overwrite. If there are no arguments the
						// indexing throws, and the catch below counts that as one failure.
						Recalc(args[0].Equals("yes", StringComparison.OrdinalIgnoreCase), args.Skip(1).ToArray());
						break;

					case "sample":
						// A count that is not a number makes int.Parse throw, which is caught and
						// counted like any other failure.
						Sample(int.Parse(args[0]));
						break;

					case "forms":
						FormsTest();
						break;

					default:
						Console.WriteLine(Usage);
						break;
				}
			}
			catch (Exception exception)
			{
				// An exception from any action is printed with its stack trace and counted as one
				// failure, so Start still reaches the final throw.
				Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
				Console.WriteLine(exception.StackTrace);
				errorCount++;
			}

			// Fails the harness run as a whole when any check or action failed.
			if (errorCount > 0) throw new ApplicationException($"{errorCount} test(s) failed");
		}

		/// <summary>
		/// Records one assertion: it logs OK on success, or logs an error and raises errorCount so
		/// that Start will throw.
		/// </summary>
		private void Check(bool value, string message)
		{
			if (value) Log.Info("OK: " + message);
			else
			{
				errorCount++;
				Log.Error("Test failed: " + message);
			}
		}

		/// <summary>
		/// Finds the order header by document number and takes the first match; an unknown number
		/// throws, so callers never receive null.
		/// </summary>
		private static SOPOrderItem ReadOrderItemByDocumentNo(string documentNo)
		{
			var items = new SOPOrderItems();
			items.Query.Filters.Add(new Filter("DocumentNo", documentNo));
			items.Find();

			var item = items.First;
			if (item == null)
				throw new ApplicationException($"Unknown document no \"{documentNo}\"");

			return item;
		}

		private static SOPOrder ReadOrderByDocumentNo(string documentNo)
		{
			var item  = ReadOrderItemByDocumentNo(documentNo);
			var order = new SOPOrder();
			// The full order is loaded through the header's SOPOrderReturn key.
			order.Read(item.SOPOrderReturn);
			return order;
		}

		/// <summary>
		/// Returns null when no stock item has this code, which Gather turns into the
		/// decimal.MinValue marker.
		/// </summary>
		private static StockItem FetchStockItem(string itemCode)
		{
			var items = new StockItems();
			items.Query.Filters.Add(new Filter("ItemCode", itemCode));
			items.Find();
			return items.First;
		}

		// Use this info to compare two versions of the same order.
		private class OrderLine
		{
			/// <summary>
			/// The line's key, which Recalc uses to pair each line before re-calculation with the
			/// same line afterwards.
			/// </summary>
			public DbKey        DbKey;
			public string       ItemCode;
			public LineTypeEnum LineType;
			public decimal      Qty;
			public decimal      UnitPrice;
			public decimal      DiscountPercent;
			public decimal      DiscountValue;
			public decimal      TotalPrice;
			/// <summary>
			/// The price-band price, set only for Item lines; it is decimal.MinValue when the stock
			/// item is missing and stays zero for every other line type.
			/// </summary>
			public decimal      ExpectPrice;
		}

		// Use this info to compare two versions of the same order.
		private class OrderInfo
		{
			public string          DocumentNo;
			public string          CustomerReference;
			public string          Customer;
			public decimal         TotalNetValue;
			public decimal         TotalGrossValue;
			public decimal         SubtotalDiscount;
			public List<OrderLine> Lines = new List<OrderLine>();
		}

		/// <summary>
		/// Builds a snapshot by reading a fresh SOPOrder from the key of source, so source supplies
		/// only its key and the caller still owns and disposes it. Lines are queried separately by
		/// that key and sorted by LinePosition. The fresh order is disposed before the snapshot is
		/// returned.
		/// </summary>
		private static OrderInfo Gather(SOPOrder source)
		{
			var order = new SOPOrder();
			order.Read(source.SOPOrderReturn);

			var information = new OrderInfo
			{
				DocumentNo        = order.DocumentNo,
				CustomerReference = order.Customer.Reference,
				Customer          = GetCustomerName(order.Customer),
				TotalNetValue     = order.TotalNetValue,
				TotalGrossValue   = order.TotalGrossValue,
				SubtotalDiscount  = order.SubtotalDiscountValue
			};

			var orderLines = new SOPOrderReturnLines();
			orderLines.Query.Filters.Add(new Filter("SOPOrderReturn", order.SOPOrderReturn));
			orderLines.Query.Sorts.Add(new Sort("LinePosition", true));
			orderLines.Find();
			foreach (SOPOrderReturnLine orderLine in orderLines)
			{
				var lineInfo = new OrderLine
				{
					DbKey           = orderLine.SOPOrderReturnLine,
					ItemCode        = orderLine.ItemCode,
					LineType        = orderLine.LineType,
					Qty             = orderLine.LineQuantity,
					UnitPrice       = orderLine.UnitSellingPrice,
					DiscountPercent = orderLine.UnitDiscountPercent,
					DiscountValue   = orderLine.UnitDiscountValue,
					TotalPrice      = orderLine.LineTotalValue
				};

				if (orderLine.LineType == LineTypeEnum.Item)
				{
					var item = FetchStockItem(orderLine.ItemCode);
					// The expected price depends on the customer, the stock item and the line
					// quantity, so a quantity change can change it.
					lineInfo.ExpectPrice = item == null ? decimal.MinValue : Helpers.SOP.FetchPriceBandUnitPrice(order.Customer, item, orderLine.LineQuantity);
				}

				information.Lines.Add(lineInfo);
			}

			order.Dispose();
			return information;
		}

		/// <summary>
		/// Looks up the customer's name through its contact record and returns an empty string when
		/// the query returns null.
		/// </summary>
		private static string GetCustomerName(Sage.Accounting.SalesLedger.Customer customer)
		{
			var cmd = new SqlCommand($@"
SELECT Name FROM Contact WHERE ContactRef IN
	(SELECT ContactRef FROM Customer WHERE CustomerNo = @Ref)");
			cmd.Parameters.AddWithValue("Ref", customer.PrimaryKey.DbValue);
			object name = Utils.GetScalar(cmd);
			return name == null ? "" : name.ToString();
		}

		private static void Show(OrderInfo information)
		{
			// Prints a header with the document number, customer reference and name, then the net
			// and gross totals with the subtotal discount.
			Console.WriteLine(string.Format(@"
{0}: {1}  {2}
T:  {3} -> {4}, Disc {5}",
				information.DocumentNo, 
				information.CustomerReference, information.Customer,
				information.TotalNetValue, information.TotalGrossValue,
				information.SubtotalDiscount));

			foreach (var l in information.Lines)
			{
				// Item lines get a suffix: a missing-band warning when ExpectPrice is the MinValue
				// marker, otherwise the expected price. For example, UnitPrice 10.00 with
				// ExpectPrice 9.50 gives ", Exp: 9.50, DIFFERENT!".
				string expectedPrice = l.LineType == LineTypeEnum.Item
				                           ? (l.ExpectPrice == decimal.MinValue ? ", REQUIRED PRICE BAND IS MISSING" : $", Exp: {l.ExpectPrice}{(l.ExpectPrice == l.UnitPrice ? "" : ", DIFFERENT!")}") 
				                           : "";

				// The suffix (placeholder 4) is printed last. The P0 format multiplies the
				// discount percent by 100 before showing it.
				Console.WriteLine(string.Format(
					"  {0} {1,10}{2,5:F0} @ {3,7:F2} -> {5,5:P0}/{6,-9:F2}  {7,7:F2}{4}",
					ShortLineType(l.LineType), l.ItemCode, l.Qty,
					l.UnitPrice, expectedPrice, l.DiscountPercent, l.DiscountValue,
					l.TotalPrice));
			}
		}

		/// <summary>
		/// Fixed six-character labels keep the columns aligned; any other line type prints its enum
		/// name.
		/// </summary>
		private static string ShortLineType(LineTypeEnum lineType)
		{
			switch (lineType)
			{
				case LineTypeEnum.Item:     return "Item  ";
				case LineTypeEnum.Text:     return "Note  ";
				case LineTypeEnum.Carriage: return "Carr. ";
				case LineTypeEnum.Misc:     return "Misc  ";
				default:                    return lineType.ToString();
			}
		}

		/// <summary>
		/// Snapshots every order, runs the form over all of them, then re-reads each order and
		/// checks it against its snapshot and against price-band prices.
		/// </summary>
		private void Recalc(bool OverwritePrices, string[] DocumentNos)
		{
			if (DocumentNos.Length == 0)
				throw new ApplicationException("Nothing to do!");

			// Save order info before recalculation.
			var saveInfo = new Dictionary<string, OrderInfo>();
			// Every order is snapshotted before the form runs, so an unknown document number
			// throws here before anything is changed.
			foreach (var documentNo in DocumentNos)
			{
				var savedOrder = ReadOrderByDocumentNo(documentNo);
				saveInfo[documentNo] = Gather(savedOrder);
				savedOrder.Dispose();
			}

			var errors = new Dictionary<string, string>();
			// Errors from ProcessItem are collected per document, so one failing order does not
			// stop the rest of the batch.
			FormCapture.Run(() => 
				{
					using (var form = new RecalculateMultipleOrdersForm())
					{
						// The private checkbox is set through reflection, just as a user would
						// tick it, before any order is processed.
						var checker = FindField<CheckBox>(form, "_overwritePrices");
						checker.Checked = OverwritePrices;
						foreach (var documentNo in DocumentNos)
						{
							// A fresh header and order are read for each document; the finally
							// block disposes the order even when ProcessItem throws.
							var item = ReadOrderItemByDocumentNo(documentNo);
							var order = new SOPOrder();
							order.Read(item.SOPOrderReturn);
							try
							{
								form.ProcessItem(item, order);
							}
							catch (Exception exception)
							{
								errors[documentNo] = exception.Message;
							}
							finally
							{
								order.Dispose();
							}
						}
					}
				}
			);

			int totalErrorPrices = 0;
			foreach (var documentNo in DocumentNos)
			{
				var expectInfo = saveInfo[documentNo];
				// A document the form failed on counts as one failure, and its comparison is
				// skipped.
				if (errors.ContainsKey(documentNo))
				{
					Log.Error(documentNo + " -- form reported an error: " + errors[documentNo]);
					errorCount++;
					continue;
				}

				// Re-reads the order from the database to see what the re-calculation stored.
				var order      = ReadOrderByDocumentNo(documentNo);
				var actualInfo = Gather(order);
				order.Dispose();

				Console.WriteLine();
				Console.WriteLine(string.Format(
					@"{0}: {1} {2}, N {3}->{4}, G {5}->{6}",
					documentNo, actualInfo.CustomerReference, actualInfo.Customer,
					expectInfo.TotalNetValue, actualInfo.TotalNetValue,
					expectInfo.TotalGrossValue, actualInfo.TotalGrossValue));

				// Compare what was expected to what we got.
				Check(actualInfo.Lines.Count == expectInfo.Lines.Count,
				      $"{documentNo}: expected {expectInfo.Lines.Count} lines");

				foreach (var expectLine in expectInfo.Lines)
				{
					// Lines are matched by key rather than position, so reordering does not
					// matter; a line with no match is recorded as a failure.
					var actualLine = actualInfo.Lines.FirstOrDefault(x => x.DbKey == expectLine.DbKey);
					if (actualLine == null)
					{
						Check(false, $"{documentNo} no result for DbKey of {expectLine.ItemCode}");
						continue;
					}

					var   isStockItem = expectLine.LineType == LineTypeEnum.Item;
					var   description = $"{documentNo} {ShortLineType(expectLine.LineType)} {expectLine.ItemCode} {expectLine.Qty}";
					// Any unit price change is printed and added to totalErrorPrices, whether or
					// not the change was expected.
					if (actualLine.UnitPrice != expectLine.UnitPrice)
					{ totalErrorPrices++; Console.WriteLine(string.Format(
						@"Original {0} @ {1:F2} => {2} LT {3:F2} => {4:F2}",
						  description, expectLine.UnitPrice, actualLine.UnitPrice, expectLine.TotalPrice, actualLine.TotalPrice));
					}

					// When overwriting, Item lines must end at the price-band price captured
					// before the run, and every other line must keep its old price. The single &
					// evaluates both operands, which gives the same result here.
					if (OverwritePrices & isStockItem) Check(actualLine.UnitPrice == expectLine.ExpectPrice,
					                    $"{description}: expect {actualLine.UnitPrice} but should be verified by use of persistent FetchStockItem({expectLine.ExpectPrice})");
					else Check(actualLine.UnitPrice == expectLine.UnitPrice                           , $"{description}: expect {actualLine.UnitPrice} unchanged (perhaps because it's misc or a non-stock)");

					// Passes when the discount percent is unchanged, or when there was no percent
					// and the value discount is unchanged. For example, 0% and £1.50 before and
					// after passes.
					Check(actualLine.DiscountPercent == expectLine.DiscountPercent ||
					      expectLine.DiscountPercent == 0M && actualLine.DiscountValue == expectLine.DiscountValue,
					      $"{description}: Disc % {actualLine.DiscountPercent:F4} or Disc b £ {actualLine.DiscountValue:F2} not unchanged");

					// Only lines with no discount at all have their total checked as quantity ×
					// unit price, rounded to 2 places; for example, 3 × 1.333 = 3.999 must total
					// 4.00.
					if (expectLine.DiscountPercent == 0M && expectLine.DiscountValue == 0M)
						Check(actualLine.TotalPrice == Math.Round(actualLine.Qty * actualLine.UnitPrice, 2),
						      $"{description}: Total £ {actualLine.TotalPrice:F2} doesn't equal {actualLine.Qty} x {actualLine.UnitPrice} less discounts");
				}

				// Check total order price (gross or net, any rounding).
				var expectLinesTotal = actualInfo.Lines.Sum(x => x.TotalPrice) - actualInfo.SubtotalDiscount;
				// The sum of the line totals less the subtotal discount must match either the net
				// or the gross total to within a penny. For example, lines of 100.00 and 20.00
				// with a 5.00 discount must give 115.00.
				var isNetAmount   = Math.Abs(actualInfo.TotalNetValue - expectLinesTotal) < 0.01M;
				var isGrossAmount = Math.Abs(actualInfo.TotalGrossValue - expectLinesTotal) < 0.01M;
				Check(isNetAmount || isGrossAmount,
				      $"{documentNo} expect sum of lines {expectLinesTotal}" +
				      $" less discounts {actualInfo.SubtotalDiscount}" +
				      $" compare to {(isNetAmount ? "net" : isGrossAmount ? "gross" : "neither total")}" +
				      $" {(isNetAmount ? actualInfo.TotalNetValue : actualInfo.TotalGrossValue)}");

				// Gross must never fall below net, whichever total matched above.
				Check(actualInfo.TotalGrossValue >= actualInfo.TotalNetValue,
				      $"{documentNo} Gross {actualInfo.TotalGrossValue} should be ≥ Net {actualInfo.TotalNetValue}");

				// Without overwrite, both totals must stay exactly as they were.
				if (!OverwritePrices)
				{
					Check(actualInfo.TotalNetValue == expectInfo.TotalNetValue && actualInfo.TotalGrossValue == expectInfo.TotalGrossValue,
					      $"{documentNo} Unchanged if wasn't going to overwrite prices");
				}
			}

			Console.WriteLine();
			// The middle figure counts lines whose unit price changed, and the error figure counts
			// documents the form failed on.
			Console.WriteLine($"Recalculated {DocumentNos.Length} sales orders, {totalErrorPrices} misc./non-stock item, error(s) {errors.Count}, overwrite = {OverwritePrices}");
		}

		/// <summary>
		/// Picks Count orders in random order using NEWID, limited to DocumentType 10 and to
		/// contact names starting with A to F. It prints one row per order and then the document
		/// numbers on a single line.
		/// </summary>
		private static void Sample(int Count)
		{
			var random = new SqlCommand(@"
SELECT TOP (@Count)
           SOPOrderReturn.DocumentNo
         , ContactName.Name AS Customer
         , SOPOrderReturn.TotalNetValue
         , SOPOrderReturn.TotalGrossValue
         , ContactName.Name
  FROM     SOPOrderReturn
  JOIN     Contact AS ContactName
           ON SOPOrderReturn.CustomerContactRef = ContactName.ContactRef
  WHERE    DocumentType = 10
  AND      LEFT((Name), 1) BETWEEN 'A' AND 'F'
           -- have to constrain it somehow to avoid failure with no customer record
  ORDER BY NEWID()");
			random.Parameters.AddWithValue("Count", Count);
			var data = Utils.GetData(random);
			foreach (DataRow row in data.Rows)
			{
				Console.WriteLine(string.Format(
					@"{0}: {1} {2,8:F2} {3,8:F2} {4}",
					row[0], row[1], row[2], row[3], row[4]));
			}

			// Lists only the chosen document numbers, separated by commas.
			Console.WriteLine(string.Join(", ", data.Rows.Cast<DataRow>().Select(r => r[0])));
		}

		/// <summary>
		/// Shows the form off-screen and checks that the overwrite checkbox starts visible,
		/// unticked and labelled, sits below the button within its right edge, and fits inside its
		/// parent with a bottom edge of at most 95.
		/// </summary>
		private void FormsTest()
		{
			FormCapture.Run
			(
				() =>
				{
					using (var form = new RecalculateMultipleOrdersForm())
					{
						FormCapture.ShowOffScreen(form);

						var clickMe = FindField<CheckBox>(form, "_overwritePrices");
						var button = FindField<Control>(form, "_button");
						Check(clickMe != null && clickMe.Visible && !clickMe.Checked, "Checkbox clickMe ticked");
						Check(clickMe.Text == "Overwrite Prices", $"Check box label is {clickMe.Text} and not 'Overwrite Prices'");

						Check(clickMe.Parent == button.Parent &&
						      clickMe.Top >= button.Bottom &&
						      clickMe.Right <= button.Right,
						      $"button {button.Left} {button.Right} {button.Bottom} vs checkbox {clickMe.Left} {clickMe.Right} {clickMe.Top} {clickMe.Parent == button.Parent}");

						Check(
							clickMe.Bottom <= 95 && clickMe.Parent.ClientRectangle.Contains(clickMe.Bounds),
							$"Checkbox clickMe bottom edge {clickMe.Bottom} on parent height {clickMe.Parent.Height}");
						form.Close();
					}
				}
			);

			// Test there isn't a message box in the wrong place or with the wrong content.
			foreach (bool ticked in new []{false, true})
			{
				// For each checkbox state, calls the base form's non-public TipOff with argument
				// 2. It expects false and exactly one captured dialog that starts with the
				// overwrite warning and mentions leaving prices unchanged only when the box is
				// ticked.
				bool answer = true;
				FormCapture.Run
				(
					() =>
					{
						using (var form = new RecalculateMultipleOrdersForm())
						{
							FindField<CheckBox>(form, "_overwritePrices").Checked = ticked;
							answer = (bool) CallMethod(form, typeof(BaseMultipleOrdersForm), "TipOff", 2);
						}
					}
				);

				// The captured dialog text is read after Run returns; an empty list gives an empty
				// string.
				var text = FormCapture.Dialogs.FirstOrDefault() ?? "";
				Check(answer == false
				      && FormCapture.Dialogs.Count == 1
				      && text.StartsWith("Overwriting the prices")
				      && text.Contains("leave prices unchanged") == ticked,
				      $"Tip-off {ticked} that filter without check should give answer No: {text}");
			}
		}

		/// <summary>
		/// Walks up the type hierarchy because GetField with NonPublic does not return private
		/// fields declared on base types. It returns null when the value is not a T and throws
		/// MissingFieldException when no class declares the field.
		/// </summary>
		private static T FindField<T>(object target, string name) where T : class
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
					return field.GetValue(target) as T;
			}

			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>
		/// Starts at declaringType rather than the object's runtime type and walks up to its base
		/// types. A name with overloads makes GetMethod throw AmbiguousMatchException, and
		/// arguments are passed as given to Invoke.
		/// </summary>
		private static object CallMethod(object target, Type declaringType, string name, params object[] parameters)
		{
			for (var type = declaringType; type != null; type = type.BaseType)
			{
				var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null)
					return method.Invoke(target, parameters);
			}

			throw new MissingMethodException(declaringType.Name, name);
		}
	}
}
