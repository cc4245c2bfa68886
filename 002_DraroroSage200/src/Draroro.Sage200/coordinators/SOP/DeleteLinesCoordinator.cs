/*
 * Reads a CSV of order number, stock code and an optional quantity, and for each row lowers or
 * cancels the matching product line on a Sage sales order. All rows are loaded into dictionaries
 * keyed by header name before the column count is checked. One order query and one line query are
 * reused, with only their filter values changed per row. When preallocations are enabled, the
 * bridge first cuts preallocated stock down to what the line still needs, in the same transaction
 * as the line change and the order recalculation. Each failed row is added to Errors with its
 * order number, and the loop moves on to the next row.
 */
using CsvHelper;
using NLog;
using Sage.Accounting;
using Sage.Accounting.Exceptions;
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
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Coordinators.SOP
{

	public class DeleteLinesCoordinator : ProgressCoordinator
	{
		private readonly string _Filename;
		private readonly bool _Preallocations;

		public DeleteLinesCoordinator(string Filename, bool Preallocations)
		{
			_Filename = Filename;
			_Preallocations = Preallocations;
		}

		protected override string Title
		{
			get { return "Delete E-Way CSV Import Lines"; }
		}

		public List<GenericError> Process()
		{
			Run();
			return Errors;
		}

		protected override void Execute()
		{
			Errors = new List<GenericError>();

			int processedRows = 0;

			//  Load Obbezo if enabled

			var spName = string.Empty;

			// If TryLoad returns a name in spName, the whole run stops before the file is read.
			// With preallocations off, spName stays empty and obbezo is null, so the preallocation
			// reduction further down is skipped.
			ObbezoDistributionBridge obbezo = _Preallocations ? ObbezoDistributionBridge.TryLoad(out spName) : null;

			if (!string.IsNullOrEmpty(spName))
			{
				throw new ApplicationException($"Order not redistributed for {spName}");
			}

			//  Read the CSV file and load each import request

			using (var reader = new StreamReader(_Filename))
			using (var csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture, false))
			{
				// Read followed by ReadHeader makes the first row the header. Columns are then
				// reached by position through HeaderRecord[i], and duplicate header names would
				// make ToDictionary throw.
				csv.Read();
				csv.ReadHeader();

				var importRequests = new List<Dictionary<string, string>>();
				while (csv.Read())
				{
					var record = csv.HeaderRecord.ToDictionary(header => header, header => csv.GetField(header));

					importRequests.Add(record);
				}

				// The column check runs only after every row is loaded, and it fails the whole run
				// rather than a single row.
				if (csv.HeaderRecord.Length < 2 || csv.HeaderRecord.Length > 3) {
					throw new ApplicationException("CSV file must contain 2 or three columns; Order number, Stock code and optionally quantity");
				}

				//  Get some flyweight objects to use in the queries

				var orders = new SOPOrders();
				// Each filter is added once and only its Value changes per row, so every Find
				// reruns the same query with new values.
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
							string quantityText = null;
							decimal quantity = 0;

							var stockCode = request[csv.HeaderRecord[1]];
							// With a third column, quantity is the amount to remove. A value that
							// will not parse fails only this row.
							if (csv.HeaderRecord.Length == 3)
							{
								quantityText = request[csv.HeaderRecord[2]];
								if (!decimal.TryParse(quantityText, out quantity))
								{
									throw new ApplicationException($"Could not decimal '{quantityText}' to $'{stockCode}'.");
								}
							}
							//  Find the order requested
							orderNumberFilter.Value = orderNumber;
							orders.Find();
							// When several orders or lines match, only the first is used.
							var order = orders.First;
							if (order == null)
							{
								throw new ApplicationException("Order has not been found");
							}
							orderFilter.Value = order.SOPOrderReturn;
							stockCodeFilter.Value = stockCode;
							stockLineQuery.Find();
							var orderLine = stockLineQuery.First;
							if (orderLine == null)
							{
								throw new ApplicationException($"{stockCode} is not a valid stock code for this order");
							}

							//  Update the header status if required

							if (order.DocumentStatus == DocumentStatusEnum.OnHold)
							{
								// This Update runs before the transaction below is opened, so the
								// status change is made outside it.
								order.DocumentStatus = DocumentStatusEnum.InputReady;
								order.Update();
							}


							if (quantityText == null)
							{
								// Without a quantity column, the whole undespatched remainder is
								// removed. For example, 10 ordered with 4 despatched gives 6.
								quantity = orderLine.LineQuantity - orderLine.DespatchReceiptQuantity;
							}
							//  Find the allocations
							var obbezoViews = new ObbezoPreallocationViews();
							obbezoViews.AddFilter("SOPOrderReturnLine", orderLine.SOPOrderReturnLine);
							obbezoViews.AddFilter("IsPickingSlip", false);
							obbezoViews.AddFilter("IsIssued", false);
							obbezoViews.Find();


							using (var transaction = new PersistentObjectTransaction())
							{

								if (!obbezoViews.IsEmpty)
								{
									//  If there are allocations, do a bridge and call the API

									var obbezoPreallocationViews = obbezoViews.Cast<ObbezoPreallocationView>().ToList();

									var all = obbezoPreallocationViews.Sum(v => v.PreallocatedQuantity);
									var required = orderLine.LineQuantity - orderLine.DespatchReceiptQuantity - quantity;
									// Example: 8 preallocated, line of 10 with 2 despatched, and 5
									// to remove. Required is 3, so preallocations are cut by 5.
									var needed = all - required;

									if (needed > 0 && obbezo != null)
									{
										var list = obbezoPreallocationViews.Select(v => v.ObbezoPreallocationID).ToList();
										var result = obbezo.ReducePreallocations(list, needed);
										if (!result.Success)
										{
											throw new ApplicationException($"Could not reduce preallocations by {result.Outstanding} for stock code {orderLine.ItemCode}" +
																		   $" for order {order.DocumentNo}, {result.Applied} out of {result.Requested} applied");
										}
									}
								}

								//  Add allowable warnings here

								Application.AllowableWarnings.Add(orderLine, typeof(Ex20284Exception));
								// These warnings are allowed for this line only while it changes.
								// If the change throws, the Delete calls below are skipped.
								Application.AllowableWarnings.Add(orderLine, typeof(StockItemHoldingInsufficientException));
								Application.AllowableWarnings.Add(orderLine, typeof(PriceAndDiscountHaveManualValuesException));

								//  Reduce the order

								if (quantity == orderLine.LineQuantity - orderLine.DespatchReceiptQuantity && orderLine.DespatchReceiptQuantity==0m)
								{
									// The line is cancelled only when the full remainder is
									// removed and nothing has been despatched. Otherwise it is
									// shortened: 10 ordered, 4 despatched, remove 6 leaves
									// LineQuantity at 4.
									orderLine.CancelLine();
								}
								else
								{
									var price = orderLine.UnitSellingPrice;
									orderLine.LineQuantity -= quantity;
									// If changing the quantity repriced the line, the earlier unit
									// price is put back.
									if (orderLine.UnitSellingPrice != price)
									{
										orderLine.UnitSellingPrice = price;
									}
									orderLine.Update();
								}

								Application.AllowableWarnings.Delete(orderLine, typeof(Ex20284Exception));
								Application.AllowableWarnings.Delete(orderLine, typeof(PriceAndDiscountHaveManualValuesException));
								Application.AllowableWarnings.Delete(orderLine, typeof(StockItemHoldingInsufficientException));

								// The lines are reloaded so that CalculateValues sees the changed
								// line. An exception before Commit leaves the transaction
								// uncommitted.
								order.Lines.Find();
								order.CalculateValues();
								order.Update();
								transaction.Commit();
							}
						}
						catch (Exception ex)
						{
							// The error records the order number and the exception message, and
							// the loop continues with the next row.
							Errors.Add(new GenericError(orderNumber, ex.Message));
						}
					}
				}
			}
		}
	}
}
