using CsvHelper;
using NLog;
using Sage.Accounting;
using Sage.Accounting.Exceptions;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.SOP
{
	public class DespatchOrdersCoordinator : ProgressCoordinator
	{
		private readonly string _Filename;

		public int OrderCount { get; private set; }

		public bool PrintDespatchNotes { get; set; }

		public DespatchOrdersCoordinator(string Filename)
		{
			_Filename = Filename;
			PrintDespatchNotes = true;
		}

		protected override string Title
		{
			get { return "Despatch Orders"; }
		}

		public List<GenericError> Process()
		{
			Run();
			return Errors;
		}

		StockSetting _StockSetting;

		protected override void Execute()
		{
			var errors = new List<GenericError>();

			Errors = errors;

			var processedRows = 0;

			var rows = new List<string>();

			//  Read the text file, one order number per line, trimming each line and
			//  skipping blank lines.

			var importText = File.ReadAllLines(_Filename);

			foreach (var line in importText)
			{
				var processed = line.Trim();
				if (processed.Length>0)
				{
					rows.Add(processed);
				}
			}

			OrderCount = rows.Count;

			Log.Info($"Importing {rows.Count} rows from {_Filename}");

			_StockSetting = StockLedgerFactory.Factory.Fetch().Setting;

			//  Get some flyweight objects to use in the queries

			var orders = new SOPOrders();
			var orderNumberFilter = new Filter("OrderReturnNo", null);
			orders.Query.Filters.Add(orderNumberFilter);

			using (var progress = CreateScope())
			{
				progress.Show(rows.Count, "Loading Import Tasks ...");

				foreach (var orderNumber in rows)
				{
					ThrowIfCancelled(processedRows, rows.Count);

					progress.Increment();
					progress.Pump();

					processedRows++;

					try
					{
						//  Find the order requested

						orderNumberFilter.Value = orderNumber;
						orders.Find();
						var order = orders.First;
						if (order == null)
						{
							throw new ApplicationException("Order has not been found");
						}
						if (order.DocumentStatus != DocumentStatusEnum.InputReady)
						{
							throw new ApplicationException($"You can only confirm and post orders that have the status of 'InputReady',  This order is '{StatusString(order.DocumentStatus)}'");
						}

						//  Update the print status if this order is new

						UpdatePrintResult(order);

						//  Confirm and post the order

						var orderLineCount = ConfirmAndPostOrder(order);

						if (orderLineCount == 0)
						{
							throw new ApplicationException($"Unable to confirm any lines on order!  This order has returned to the status '{StatusString(order.DocumentStatus)}'");
						}

						Log.Info($"Confirmed {orderLineCount} lines of order {orderNumber}");
					}
					catch (Exception ex)
					{
						Log.Error("Unable to confirm order " + orderNumber + ":  " + ex.Message);
						errors.Add(new GenericError(orderNumber, ex.Message));
					}
				}
			}
		}

		private static void UpdatePrintResult(SOPOrder order)
		{
			//  Label an order that has not yet been printed as 'PrintedOncePlusPrintHasChanged'.  Having it
			//  left as not yet printed prevents the order from being despatched

			if (order.DocumentPrintStatus != DocumentPrintStatusEnum.NotYetBeenPrinted)
			{
				return;
			}
			order.DocumentPrintStatusDbKey = new DbKey(1);
			order.Update();
			Log.Info("Updated print status of " + order.DocumentNo + " to 'Printed once plus print has changed'");
		}

		private int ConfirmAndPostOrder(SOPOrder order)
		{
			var confirmCount = 0;

			//  Generate a despatch receipt adjustment instance

			var adjustment = new SOPDespatchReceiptAdjustment();
			try
			{

				//  The Confirm of DespatchNotes and Invoices is tied to a 'DoDespatch' flag.
				//  Switch this on.

				adjustment.DoDespatches = true;

				//  If a zero length is added to the adjustment, Sage will choose the one item
				//  selected in the view so set DoConfirmationOnly to false.

				adjustment.DoConfirmationOnly = false;

				//  Set both from and to range for this order number

				adjustment.OrderReturnNoFrom = adjustment.OrderReturnNoTo = order.DocumentNo;

				//  Populate the orders

				adjustment.PopulateDespatchReceipts();

				if (adjustment.DespatchReceiptItems.First==null)
				{
					return 0;
				}

				foreach (SOPDespatchReceiptItem item in adjustment.DespatchReceiptItems)
				{
					item.Quantity = item.QuantityValidToDespatch;

					if (item.Quantity>0)
					{
						confirmCount++;
					}

					HandleTraceable(item);
				}

				if (confirmCount == 0)
				{
					return 0;
				}

				//  Post the despatches to take the stock out

				adjustment.Post();

				//  Print the despatch note if we're printing them

				if (!PrintDespatchNotes)
				{
					return confirmCount;
				}

				if (!adjustment.SOPLedger.Setting.PrintDespatchNotes)
				{
					return confirmCount;
				}
				var ids = new List<DbKey>();
				foreach (SOPPrintDespatchItem item in adjustment.PrintCoordinator.PrintDespatchItems)
				{
					ids.Add(item.DespatchNoteID);
				}

				if (ids.Count==0)
				{
					return confirmCount;
				}

				//  Print the note

				var report = Application.ReportingService.CreateReport();
				var criteria = report.Criteria;
				var criterion = criteria.Add();
				criterion.Name = "Despatch Note ID";
				criterion.Values = ids.ToArray();
				report.FileName = @"Orders\Despatch notes\DH - Despatch Note.rpx";
				report.Criteria = criteria;
				report.Run();
			}
			finally
			{
				adjustment.Dispose();
			}

			return confirmCount;
		}

		void HandleTraceable(SOPDespatchReceiptItem item)
		{
			if (item.Quantity <= 0)
			{
				return;
			}

			if (item.TraceableType == TraceableTypeEnum.None)
			{
				return;
			}

			//  If this is normally handled by Sage the don't worry about it here

			if (_StockSetting.AllocateIndividualItems)
			{
				return;
			}

			//  Need to select the item in the traceable adjustment

			var adjustment = item.TraceableAdjustment;

			//  NB: There are two instances of traceableAdjustment in the property, and they have
			//  different temporary dbKeys.  If you choose the first time then you'll get an abject
			//  failure.  It has to be the view in this case

			//  Auto select the traceable items for this item

			adjustment.AutoSelect();

			//  Count the quantity chosen

			decimal allocated = 0;
			foreach (TraceableAdjustmentItem adjustmentItem in adjustment.AdjustmentItems)
			{
				if (!adjustmentItem.IsSelected)
				{
					continue;
				}

				allocated += adjustmentItem.Quantity;
			}

			if (allocated != item.Quantity)
			{
				throw new ApplicationException($"Could not allocate stock code {item.StockItem.Code} - Can only allocate {allocated} from stock, required quantity is {item.Quantity}");
			}

			//  Confirm the transfer

			adjustment.Confirm();
		}

		static string StatusString(DocumentStatusEnum status) =>  Regex.Replace(status.ToString().Replace("DocumentStatus", string.Empty), "([A-Z])", " $1");

	}
}
