using CsvHelper;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.SOP
{

	/// <summary>
	/// This is for the case where you want to allocate Sage SOP lines from stock, reading the order number, stock code and quantity from a CSV file
	/// </summary>

	public class ImportStockAllocationsCoordinator : ProgressCoordinator
	{
		private readonly string _Filename;

		public ImportStockAllocationsCoordinator(string Filename)
		{
			_Filename = Filename;
		}

		protected override string Title => "Allocate Stock CSV Import on Sage SOP Lines";

		public List<GenericError> Process()
		{
			Run();
			return Errors;
		}

		protected override void Execute()
		{
			Errors = new List<GenericError>();

			var processedRows = 0;

			//  Read the CSV file and load each import request

			using (var reader = new StreamReader(_Filename))
			using (var csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture, false))
			{
				csv.Read();
				csv.ReadHeader();

				var importRequests = new List<Dictionary<string, string>>();
				while (csv.Read()) {
					var record = csv.HeaderRecord.ToDictionary(header => header, header => csv.GetField(header));
					importRequests.Add(record);
				}

				// The file must have exactly three columns. This is checked after all rows are
				// read, so a wrong file fails as a whole.
				if (csv.HeaderRecord.Length != 3) {
					throw new ApplicationException("CSV file must contain 3 columns; Order number, Stock code and Allocated quantity");
				}

				//  Get some flyweight objects to use in the queries

				var orders = new SOPOrders();
				// These filter objects are reused for every row. Only their Value changes before
				// each Find.
				var orderNumberFilter = new Filter("OrderReturnNo", null);
				orders.Query.Filters.Add(orderNumberFilter);

				var stockLineQuery = new SOPStandardItemLines();
				stockLineQuery.Query.Filters.Add(new Filter("LineType", LineTypeEnum.Product));
				stockLineQuery.Query.Filters.Add(new Filter("StockItemType", StockItemTypeEnum.Normal));
				var orderFilter = new Filter("SOPOrderReturn", null);
				var stockCodeFilter = new Filter("ItemCode", null);
				stockLineQuery.Query.Filters.Add(orderFilter);
				stockLineQuery.Query.Filters.Add(stockCodeFilter);

				using (var progress = CreateScope())
				{
					progress.Show(importRequests.Count, "Loading Import Tasks ...");

					foreach (var request in importRequests)
					{
						ThrowIfCancelled(processedRows, importRequests.Count);

						progress.Increment();
						progress.Pump();

						processedRows++;

						var orderNumber = request[csv.HeaderRecord[0]];

						try
						{
							//  Populate the import request from the CSV file

							var stockCode = request[csv.HeaderRecord[1]];
							var quantityText = request[csv.HeaderRecord[2]];

							//  Find the order requested
							orderNumberFilter.Value = orderNumber;
							orders.Find();
							var order = orders.First;
							if (order == null)
							{
								throw new ApplicationException("Order has not been found");
							}
							orderFilter.Value = order.SOPOrderReturn;
							stockCodeFilter.Value = stockCode;
							stockLineQuery.Find();
							// This only checks that the stock line exists. The allocation below
							// matches lines by ItemCode among the manual allocation lines.
							if (stockLineQuery.First == null)
							{
								throw new ApplicationException($"{stockCode} is not a valid stock code for this order");
							}
							// The order and the stock line are looked up before parsing, so their
							// errors are reported first. TryParse uses the current culture, not
							// the invariant one used to read the file.
							if (!decimal.TryParse(quantityText, out decimal quantity))
							{
								throw new ApplicationException($"Could not parse '{quantityText}' to assign to '{stockCode}'");
							}

							//  Update the header status if required

							if (order.DocumentStatus == DocumentStatusEnum.OnHold)
							{
								// The status change is saved before any allocation is posted.
								order.DocumentStatus = DocumentStatusEnum.InputReady;
								order.Update();
							}

							//  Generate Sage SOP Batch Stock Allocation object
							//  These values can be adjusted to process more than one order in a single adjustment batch or to display 
							//  zero allocations

							var adjustment = new SOPAllocationAdjustment()
							{
								OrderNumberFrom = orderNumber,
								OrderNumberTo = orderNumber
							};

							//  Get the manual allocations

							adjustment.PopulateManualAllocations();
							// The full quantity goes to the first matching adjustment line, and
							// every later match is posted as 0. E.g. 5 over two lines gives 5 and
							// 0.
							var remainingQuantity = quantity;

							foreach (AllocationManualLine line in adjustment.ManualLines)
							{
								if (line.ItemCode == stockCode)
								{
									foreach (AllocationAdjustmentLine adjustmentLine in line.AllocationAdjustmentLines)
									{
										adjustmentLine.Quantity = remainingQuantity;
										adjustmentLine.Post();
										remainingQuantity = 0;
									}
								}
							}
						}
						catch (Exception ex)
						{
							// A failed row is recorded against its order number and the loop
							// carries on.
							Errors.Add(new GenericError(orderNumber, ex.Message));
						}
					}
				}
			}
		}
	}
}
