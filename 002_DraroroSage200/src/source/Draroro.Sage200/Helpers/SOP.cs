/*
 * Static helpers drive Sage sales order processing coordinators to move allocated stock between
 * bins, despatch and invoice orders in batches, allocate and despatch chosen quantities, receive
 * returns, print acknowledgements and invoices, post invoices, reverse despatches, look up band
 * prices and rewrite allocation references. Most methods follow the same pattern: build a
 * coordinator with the document number as both ends of its range, populate it, set quantities on
 * its items, post, and dispose or clear locks in a finally block. The locking variants take a
 * concurrency lock on the order's key and go on only when every entry is locked. The batch methods
 * split a key list into chunks and pass each chunk to a private _process overload. That overload
 * writes the fetched item collection straight into a non-public field of the coordinator through
 * reflection, in place of the coordinator's own populate call. All members are static and keep no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Sage.Data;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.Reporting;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Forms;
using Sage.Accounting.Exceptions;
using Sage.Accounting.DataModel.SOP_.StoredProcedures;
using Sage.Accounting.PersistentObjects.SOP_.StoredProcedures;

using Sage.Reporting.Engine.Integration;
using Sage.MMS;
using Sage.ObjectStore;
using Sage.Common;
using Sage.Common.Data;
using Sage.Common.Expressions;

using NLog.Fluent;
using NLog;

using System.Data;

using Draroro.Sage200.Models;
using Sage.Accounting.SalesLedger;
using Draroro.Sage200.Models.SOP;


namespace Draroro.Sage200.Helpers
{
	/// <summary>
	/// Holds only static methods; there are no instance fields, so calls share nothing but the
	/// database.
	/// </summary>
	public class SOP
	{
		/// <summary>
		/// Finds a destination bin for the line's item in the given warehouse, then delegates to
		/// the bin overload. If the item has no warehouse record there, AddLocation creates one;
		/// otherwise the first bin of the existing record is used, so an item with several bins in
		/// that warehouse always goes to whichever bin comes first in that collection.
		/// </summary>
		public static void TransferAndReallocate(SOPStandardItemLine Line, Warehouse Warehouse, string Reference1, string Reference2)
		{
			BinItem DestinationBinItem = null;

			WarehouseItems PossibleItems = new WarehouseItems();
			// Item and warehouse filters together select at most the records for this item in this
			// warehouse; First is null when there are none.
			PossibleItems.Query.Filters.Add(new Filter(nameof(WarehouseItem.Item), Line.Item.Item));
			PossibleItems.Query.Filters.Add(new Filter(nameof(WarehouseItem.Warehouse), Warehouse.Warehouse));
			PossibleItems.Find();
			WarehouseItem FoundItem = PossibleItems.First;
			if (FoundItem == null)
			{
				DestinationBinItem = Line.Item.AddLocation(Warehouse.Warehouse, Warehouse);
			}
			else
			{
				DestinationBinItem = FoundItem.Bins.First;
			}

			TransferAndReallocate(Line, DestinationBinItem, Reference1, Reference2);
		}

		/// <summary>
		/// Moves the line's allocated stock from its current bins into DestinationBinItem and
		/// allocates the same total there. It records each allocation line's bin and quantity,
		/// zeroes this line's manual allocation to release the stock, re-reads the line, transfers
		/// each recorded quantity, then points the line at the destination warehouse item and posts
		/// it. Example: 3 allocated from bin A and 2 from bin B give two transfers (3 and 2) and a
		/// line with 5 to allocate at the destination.
		/// </summary>
		public static void TransferAndReallocate(SOPStandardItemLine Line, BinItem DestinationBinItem, string Reference1, string Reference2)
		{
			List<BinQuantity> BinQuantities = new List<BinQuantity>();

			SOPAllocationLines AllocationLines = new SOPAllocationLines();
			AllocationLines.Query.Filters.Add(new Filter(nameof(SOPAllocationLine.SOPOrderReturnLine), Line.SOPOrderReturnLine));
			AllocationLines.Find();

			//Store the Allocated Bins and Quantities
			foreach (SOPAllocationLine AllocationLine in AllocationLines)
			{
				// The snapshot is taken before the deallocation below, because that step changes
				// these allocation lines and their quantities would no longer be available.
				BinQuantities.Add(new BinQuantity(AllocationLine.Bin.BinItem, AllocationLine.AllocatedQuantity));
			}

			//Store Allocated Quantity
			decimal AllocateQuantity = Line.AllocatedQuantity;

			//Deallocate and Remove Allocation Lines
			SOPAllocationAdjustment AllocationAdjustment = new SOPAllocationAdjustment();
			// From and To are the same document number, so the manual order list covers only the
			// order that owns this line.
			AllocationAdjustment.OrderNumberFrom = Line.SOPOrderReturn.DocumentNo;
			AllocationAdjustment.OrderNumberTo = Line.SOPOrderReturn.DocumentNo;
			AllocationAdjustment.PopulateManualOrders();
			var discreteOrders = AllocationAdjustment.OrderList.DiscreteOrders;

			using (var transaction = new PersistentObjectTransaction())
			{
				// Populating the manual allocations and every post after it happen inside the
				// transaction scope, so nothing is committed until Commit at the end.
				AllocationAdjustment.PopulateManualAllocations();
				foreach (AllocationManualLine ManualLine in AllocationAdjustment.ManualLines)
				{
					foreach (SOPAllocationAdjustmentLine lineadj in ManualLine.AllocationAdjustmentLines)
					{
						// Only the adjustment line for this order line is zeroed; the break stops
						// at the first match within each manual line, and the order's other lines
						// keep their allocation.
						if (lineadj.StandardItemLineID == Line.SOPOrderReturnLine)
						{
							lineadj.Quantity = 0;
							lineadj.Post();
							break;
						}
					}
				}

				// Re-reading picks up the state left by the adjustment posts above before the
				// line's warehouse item and quantity are changed.
				Line.Read();

				//Reallocate in new location
				foreach (BinQuantity BinQuantity in BinQuantities)
				{
					// Each source bin is read fresh by its key. Its recorded quantity is
					// transferred, dated today, with the two references passed through unchanged.
					BinItem SourceBinItem = new BinItem();
					SourceBinItem.Read(BinQuantity.BinItemDbKey);
					Sage.Accounting.Stock.Stock.TransferStock(DateTime.Today, Reference1, Reference2, SourceBinItem, DestinationBinItem, BinQuantity.Quantity, null);
				}

				// Setting the destination's warehouse item and the remembered total as
				// ToAllocateQuantity makes the line post allocate from the new location. Commit
				// comes last, so an exception anywhere above leaves the transaction uncommitted.
				Line.WarehouseItem = DestinationBinItem.WarehouseItem;
				Line.ToAllocateQuantity = AllocateQuantity;
				Line.Post();
				transaction.Commit();
			}
		}

		public static void GenerateDespatchReceipts(List<DbKey> OrderKeys, bool Despatches, int BatchSize)
		{
			// DateTime.MinValue tells _process to leave the coordinator's own despatch date
			// untouched.
			GenerateDespatchReceipts(OrderKeys, Despatches, BatchSize, DateTime.MinValue);
		}

		public static void GenerateDespatchReceipts(List<DbKey> OrderKeys, bool Despatches, int BatchSize, DateTime DespatchDate)
		{
			// Runs with no progress reporting and a token that is never cancelled.
			GenerateDespatchReceipts(OrderKeys, Despatches, BatchSize, DespatchDate, default(IProgress<ProgressInfo>), CancellationToken.None);
		}
		/// <summary>
		/// Splits OrderKeys into consecutive batches of BatchSize and despatches each batch through
		/// _process. Example: 7 keys with BatchSize 3 give MaxCounter ceil(7/3) = 3; two full
		/// batches run inside the loop and the last key runs after it. Cancellation is checked only
		/// before each full batch, so a cancel throws OperationCanceledException after earlier
		/// batches have already posted. An empty list still shows a total of 1 and processes
		/// nothing.
		/// </summary>
		public static void GenerateDespatchReceipts(List<DbKey> OrderKeys, bool Despatches, int BatchSize, DateTime DespatchDate, IProgress<ProgressInfo> Progress, CancellationToken CancelToken)
		{
			// Zero is rejected here with an ApplicationException before the division below could
			// fail.
			if (BatchSize == 0)
				throw new ApplicationException(@"BatchSize must not be zero for GenerateDespatchReceipts");

			var OrderSubSet = new List<DbKey>();
			var Counter = 1;
			// The decimal cast keeps the fraction so Ceiling can round up; integer division would
			// drop a final partial batch from the total.
			var MaxCounter = Math.Max(1, (int)Math.Ceiling((decimal)OrderKeys.Count / BatchSize));

			using (var progressScope = new ProgressScope(Progress))
			{
				progressScope.Show(MaxCounter, string.Format("[{0}/{1}]", Counter, MaxCounter));

				foreach (DbKey d in OrderKeys)
				{
					OrderSubSet.Add(d);

					if (OrderSubSet.Count == BatchSize)
					{
						CancelToken.ThrowIfCancellationRequested();
						_process(OrderSubSet, Despatches, DespatchDate);
						OrderSubSet = new List<DbKey>();
						Counter++;
						// The progress value is the number of batches finished while the label
						// shows the next batch. Example: after the first batch Counter is 2,
						// giving Set(1, "[2/3]").
						progressScope.Set(Counter - 1, string.Format("[{0}/{1}]", Counter, MaxCounter));
						progressScope.Pump();
					}
				}

				// Keys left over after the last full batch (fewer than BatchSize) are despatched
				// here without a cancellation check.
				if (OrderSubSet.Count > 0)
				{
					_process(OrderSubSet, Despatches, DespatchDate);
				}
			}
		}

		/// <summary>
		/// Despatches one batch. It queries the despatch and receipt items of every order in the
		/// batch, limited to standard and free text lines, and sets each item to its full
		/// QuantityValidToDespatch. The collection is then written into the coordinator's
		/// non-public despatchReceiptItems field and posted. The item collection and the
		/// coordinator are both disposed in finally, even when Post throws.
		/// </summary>
		static void _process(List<DbKey> OrderSubSet, bool Despatches, DateTime DespatchDate)
		{
			SOPDespatchReceiptAdjustment Adjustment = new SOPDespatchReceiptAdjustment()
			{
				DoDespatches = Despatches,
				DoConfirmationOnly = false
			};

			// MinValue is the marker for "no date given"; in that case the coordinator keeps its
			// default date.
			if (DespatchDate != DateTime.MinValue)
			{
				Adjustment.DespatchReceiptDate = DespatchDate;
			}

			//this is a faster way of creating SOPDespatchReceiptAdjustment data
			SOPDespatchReceiptItems DespatchItems = new SOPDespatchReceiptItems();
			try
			{
				// Set before Find, together with the filters, so it is in place when the query
				// runs.
				DespatchItems.DisplayAllOrderLines = true;
				// A single In filter matches every order key in the batch, so the whole batch is
				// fetched in one query.
				DespatchItems.Query.Filters.Add(InFilter.CreateNew(nameof(SOPDespatchReceiptItem.SOPOrderReturnDbKey), InOperator.In, OrderSubSet.ToArray()));
				Filters FilterGroup = new Filters();
				// The Or group accepts either standard or free text lines; the group as a whole is
				// added next to the order key filter.
				FilterGroup.LogicalOperator = LogicalOperator.Or;
				FilterGroup.Add(new Filter(nameof(SOPOrderLine.LineType), LineTypeEnum.EnumLineTypeStandard));
				FilterGroup.Add(new Filter(nameof(SOPOrderLine.LineType), LineTypeEnum.EnumLineTypeFreeText));
				DespatchItems.Query.Filters.Add(FilterGroup);
				DespatchItems.Find();

				foreach (SOPDespatchReceiptItem Item in DespatchItems)
				{
					// Every fetched line is despatched in full for whatever quantity the platform
					// reports as valid.
					Item.Quantity = Item.QuantityValidToDespatch;
				}

				// The collection is linked to the coordinator before it is stored in the
				// coordinator's field.
				DespatchItems.Parent = Adjustment;

				// The field is found by name at run time. If the platform has no such field,
				// GetField returns null and the next line throws NullReferenceException.
				var fieldInfo = typeof(SOPDespatchReceiptAdjustment).GetField("despatchReceiptItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var value = fieldInfo.GetValue(Adjustment);

				// The field holds a Field wrapper, and its Value is replaced with the prepared
				// collection. Post then works from that collection.
				if (null != value)
				{
					(value as Field).Value = DespatchItems;
				}

				Adjustment.Post();
			}
			finally
			{
				DespatchItems.Dispose();
				Adjustment.Dispose();
			}

		}

		public static List<InvoicedLayout> GenerateInvoiceCredits(List<DbKey> OrderKeys, bool Invoices, int BatchSize, bool ConsolidateDifferentAddresses)
		{
			// DateTime.MinValue makes _process use Clock.Today as the invoice date.
			return GenerateInvoiceCredits(OrderKeys, Invoices, BatchSize, DateTime.MinValue, ConsolidateDifferentAddresses);
		}
		public static List<InvoicedLayout> GenerateInvoiceCredits(List<DbKey> OrderKeys, bool Invoices, int BatchSize, DateTime InvoiceDate, bool ConsolidateDifferentAddresses)
		{
			return GenerateInvoiceCredits(OrderKeys, Invoices, BatchSize, InvoiceDate, ConsolidateDifferentAddresses, default(IProgress<ProgressInfo>), CancellationToken.None);
		}

		/// <summary>
		/// Batches the keys exactly like GenerateDespatchReceipts but gathers the InvoicedLayout
		/// results of each batch into one list. Grouping by layout happens per batch, so the same
		/// layout key can appear once for each batch. Example: 5 orders with BatchSize 2 and one
		/// layout give three entries with that key.
		/// </summary>
		public static List<InvoicedLayout> GenerateInvoiceCredits(List<DbKey> OrderKeys, bool Invoices, int BatchSize, DateTime InvoiceDate, bool ConsolidateDifferentAddresses, IProgress<ProgressInfo> Progress, CancellationToken CancelToken)
		{
			if (BatchSize == 0)
				throw new ApplicationException(@"BatchSize must not be zero for GenerateDespatchReceipts");

			var InvoicedLayouts = new List<InvoicedLayout>();

			var OrderSubSet = new List<DbKey>();
			var Counter = 1;
			var MaxCounter = Math.Max(1, (int)Math.Ceiling((decimal)OrderKeys.Count / BatchSize));

			using (var progressScope = new ProgressScope(Progress))
			{
				progressScope.Show(MaxCounter, string.Format("[{0}/{1}]", Counter, MaxCounter));

				foreach (DbKey d in OrderKeys)
				{
					OrderSubSet.Add(d);

					if (OrderSubSet.Count == BatchSize)
					{
						CancelToken.ThrowIfCancellationRequested();
						// Results are appended in batch order, so earlier orders' layouts come
						// first.
						InvoicedLayouts.AddRange(_process(OrderSubSet, Invoices, InvoiceDate, ConsolidateDifferentAddresses));
						OrderSubSet = new List<DbKey>();
						Counter++;
						progressScope.Set(Counter - 1, string.Format("[{0}/{1}]", Counter, MaxCounter));
						progressScope.Pump();
					}
				}

				if (OrderSubSet.Count > 0)
				{
					InvoicedLayouts.AddRange(_process(OrderSubSet, Invoices, InvoiceDate, ConsolidateDifferentAddresses));
				}
			}

			return InvoicedLayouts;
		}

		/// <summary>
		/// Prepares invoices (Invoices true) or credit notes (false) for one batch. It fetches
		/// order items or return items for the batch keys and writes them into the coordinator's
		/// non-public orderReturnItems field. It then calls the non-public
		/// DoCashbookCloudAuthorisation through reflection and groups the prepared items by
		/// document layout version. Each returned layout lists the invoice or credit ids printed
		/// with it.
		/// </summary>
		static List<InvoicedLayout> _process(List<DbKey> OrderSubSet, bool Invoices, DateTime InvoiceDate, bool ConsolidateDifferentAddresses)
		{
			List<InvoicedLayout> Layouts = new List<InvoicedLayout>();
			var Adjustment = new SOPPrintInvCredCoordinator()
			{
				ConsolidateDifferingAddresses = ConsolidateDifferentAddresses,
				DoPrintInvoices = Invoices,
				InvoiceCreditDate = (InvoiceDate == DateTime.MinValue) ? Clock.Today : InvoiceDate
			};

			SOPOrderItems OrderItems = null;
			SOPReturnItems ReturnItems = null;

			// Typed as object because it holds whichever of the two collection types was fetched.
			object MappedItem = null;
			try
			{
				if (Invoices)
				{
					OrderItems = new SOPOrderItems();
					OrderItems.Query.Filters.Add(InFilter.CreateNew(nameof(SOPOrderItem.SOPOrderReturnDbKey), InOperator.In, OrderSubSet.ToArray()));
					OrderItems.Find();

					MappedItem = OrderItems;
				}
				else
				{
					ReturnItems = new SOPReturnItems();
					ReturnItems.Query.Filters.Add(InFilter.CreateNew(nameof(SOPReturnItem.SOPOrderReturnDbKey), InOperator.In, OrderSubSet.ToArray()));
					ReturnItems.Find();

					MappedItem = ReturnItems;
				}

				var fieldInfo = typeof(SOPPrintInvCredCoordinator).GetField("orderReturnItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var value = fieldInfo.GetValue(Adjustment);

				if (null != value)
				{
					(value as Field).Value = MappedItem;
				}

				try
				{
					// Called through reflection on the coordinator instance with no arguments;
					// PreparedItems is read only after this call.
					var method = typeof(SOPPrintInvCredCoordinator).GetMethod("DoCashbookCloudAuthorisation",
										System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

					method.Invoke(Adjustment, null);

				}
				catch (System.Reflection.TargetInvocationException e)
				{
					// Reflection wraps anything the method throws in TargetInvocationException.
					// PaymentCloudUnexpectedException is swallowed, and any other inner exception
					// is rethrown.
					if (e.InnerException.GetType() != typeof(Sage.Accounting.CashBook.PaymentCloudUnexpectedException))
					{
						throw e.InnerException;
					}
				}

				foreach (SOPInvCredPreparedItem item in Adjustment.PreparedItems)
				{
					// A linear search groups the items by layout. Example: items on layouts L1,
					// L2, L1 give two entries, with L1 holding two invoice ids.
					var Layout = Layouts.Find(x => x.LayoutDbKey == item.SYSDocumentLayoutVersionID);
					if (Layout == null)
					{
						Layout = new InvoicedLayout(item.SYSDocumentLayoutVersionID);
						Layouts.Add(Layout);
					}
					Layout.InvoiceDbKeys.Add(item.InvoiceCreditID);
				}
			}
			finally
			{
				// Only the collection that was created is disposed; the other stays null.
				Adjustment.Dispose();

				if (OrderItems != null)
				{
					OrderItems.Dispose();
				}
				if (ReturnItems != null)
				{
					ReturnItems.Dispose();
				}
			}

			return Layouts;

		}

		/// <summary>
		/// Generate and post invoice credits as per.. SOP->Utilities->Generate Invoices/Credit Notes.... Generate and Post
		/// </summary>
		/// <param name="SleepMinutes">Minutes to sleep while the posting completes
		/// </param>
		public static void PostInvoiceCredits(int SleepMinutes)
		{

			// Starts the platform's populate-and-post run, selecting by despatch. The calling
			// thread then blocks for the given minutes, and the method returns once the sleep
			// ends.
			Log.Info("Post Invoices populate and post");

			var postInvCreds = new SOPPostInvCredCoordinator() { SelectorType = SOPPostInvCredSelectorTypeEnum.ByDespatch };
			var progressManager = postInvCreds.PopulateAndPostInvoiceCredits();

			Log.Info("Populate and post started");
			Log.Info(string.Format("Sleeping [{0}] Minutes", SleepMinutes));
			// Minutes are turned into milliseconds. Example: 5 gives 300000. Zero returns at once,
			// and a negative value makes Thread.Sleep throw.
			System.Threading.Thread.Sleep(SleepMinutes * 60 * 1000);
			Log.Info("All done checking Ok");

			Log.Info("populate and post returned");
		}


		public static void Acknowledge(SOPOrder Order)
		{
			// Does nothing unless the ledger setting to print acknowledgements is on.
			if (SOPLedgerFactory.Factory.Fetch().Setting.PrintOrderAcknowledges)
			{
				var AckCoordinator = new SOPPrintOrderAckCoordinator();

				// Criteria are cleared before the single order number is set, so no earlier
				// selection is kept.
				AckCoordinator.ClearCriteria();
				AckCoordinator.SingleOrderNumber = Order.DocumentNo;
				AckCoordinator.PopulateOrderAcks();

				// Generate report
				Report Report = Sage.Accounting.Application.ReportingService.CreateReport();

				// Create and populate the report filter/variable
				Sage.Accounting.Reporting.Criterion Criterion = Report.Criteria.Add();
				// The report criterion is matched by this exact name; its values are the order ids
				// gathered below.
				Criterion.Name = "Criterion25";
				List<DbKey> OrderDbKeys = new List<DbKey>();
				foreach (SOPPrintOrderAckItem OrderAckItem in AckCoordinator.OrderAckItems)
				{
					OrderDbKeys.Add(OrderAckItem.OrderID);
				}
				// Values come from the items the coordinator populated, which restricts the report
				// to this order's acknowledgement.
				Criterion.Values = OrderDbKeys.ToArray();

				// Set the filename of the report to open
				Report.FileName = "SOR_3180_SalesOrderAckLandscape.rtm";
				Report.Run();

				// Print status is updated only after the report has run; an exception from Run
				// skips it and the Dispose below.
				AckCoordinator.UpdatePrintStatus();
				AckCoordinator.Dispose();
			}
		}

		public static void AllocateOrder(SOPOrder Order, List<OrderLineToAllocate> LinesToAllocate)
		{
			// Locks by default.
			AllocateOrder(Order, LinesToAllocate, true);
		}
		/// <summary>
		/// Allocates requested quantities by item code. It populates manual orders for this order
		/// number and returns quietly if there are none, optionally locks, then fills each matching
		/// adjustment line in turn. Example: 10 of item X against lines with 4 and 8 outstanding
		/// posts 4, then 6. Any amount beyond the outstanding total stays unallocated without
		/// error. Locks are cleared and the coordinator disposed in finally.
		/// </summary>
		public static void AllocateOrder(SOPOrder Order, List<OrderLineToAllocate> LinesToAllocate, bool Lock)
		{
			SOPAllocationAdjustment AllocationCoordinator = null;
			AllocationCoordinator = new SOPAllocationAdjustment()
			{
				OrderNumberFrom = Order.DocumentNo,
				OrderNumberTo = Order.DocumentNo,
			};

			// The order list must be populated first; both the early return and the lock key
			// depend on its first entry.
			AllocationCoordinator.PopulateManualOrders();

			var Order1 = AllocationCoordinator.OrderList.First;
			if (Order1 == null)
				return;

			if (Lock)
			{
				//Lock must occur on population as LockingCoordinator had not been populated at the time of Populate Manual Allocations
				var Lock1 = new ConcurrencyLockKey(nameof(SOPAllocationAdjustment), Order1.SOPOrderReturnDbKey.ToString());
				// The lock is keyed on the coordinator type name and the order's key, with the
				// document number added as a field value.
				AllocationCoordinator.LockingCoordinator.CreateConcurrencyLock(Lock1).AddFieldValue(Order.DocumentNo);
			}

			try
			{
				if (Lock)
				{
					AllocationCoordinator.LockingCoordinator.Lock();
				}

				// Without locking this always goes ahead; with locking it needs every lock entry
				// held, or the else branch throws.
				if (!Lock || (Lock && AllocationCoordinator.LockingCoordinator.AllEntriesAreLocked))
				{
					AllocationCoordinator.PopulateManualAllocations();

					//Assigns allocation from distinct items; will not work if line items with the same item are not allocated together
					foreach (OrderLineToAllocate Line in LinesToAllocate)
					{
						decimal QtyToAllocate = Line.QuantityToAllocate;

						foreach (AllocationManualLine ManualLine in AllocationCoordinator.ManualLines)
						{
							if (ManualLine.ItemCode == Line.ItemCode)
							{
								foreach (AllocationAdjustmentLine AdjustmentLine in ManualLine.AllocationAdjustmentLines)
								{
									// Each adjustment line is capped by its outstanding quantity.
									// Once the remainder reaches zero, later lines get min(0, …) =
									// 0 and are skipped.
									decimal AllocQty = Math.Min(QtyToAllocate, AdjustmentLine.OutstandingQuantity);
									if (AllocQty > 0)
									{
										AdjustmentLine.Quantity = AllocQty;
										AdjustmentLine.Post();
										QtyToAllocate -= AllocQty;
									}
								}//foreach

								//move on once we are done.
								if (QtyToAllocate == 0)
									break;
							}
						} // foreach
					}

					return; // Job Done
				}
				else
				{
					// Thrown inside try, so the finally block still clears the lock and disposes
					// the coordinator.
					throw new ApplicationException("Unable to Lock Order: " + Order.DocumentNo + " for Allocation.  Is the Order already in use?");
				}
			}
			finally
			{
				if (AllocationCoordinator.LockingCoordinator != null)
				{
					AllocationCoordinator.LockingCoordinator.Clear();
				}
				AllocationCoordinator.Dispose();
			}
		}

		public static void DespatchOrder(string documentNo, List<OrderLineToShip> linesToShip)
		{
			SOPOrders Orders = new SOPOrders();
			Orders.Query.Filters.Add(new Filter(nameof(SOPOrder.DocumentNo), documentNo));
			// Orders are matched on document number; only the first match is used.
			Orders.Find();

			SOPOrder Order = Orders.First;
			if (Order == null)
				throw new ApplicationException("Unable to Find Order " + documentNo + " in Sage.  Has it been posted in Sage..");

			DespatchOrder(Order, linesToShip);

		}
		public static void DespatchOrder(SOPOrder Order, List<OrderLineToShip> LinesToShip)
		{
			// Uses today's date and locks the order.
			DespatchOrder(Order, LinesToShip, Sage.Common.Clock.Today, true);
		}

		/// <summary>
		/// Despatches chosen quantities of one order. It populates despatch items for the ship date
		/// and returns without posting if there are none. It zeroes every item, then for each
		/// requested line fills matching items by line id and item code, up to each item's valid
		/// quantity. The matched line id is written back to the request object. A request naming a
		/// line that received nothing throws, and nothing is posted.
		/// </summary>
		public static void DespatchOrder(SOPOrder Order, List<OrderLineToShip> LinesToShip, DateTime ShipDate, bool Lock)
		{
			SOPDespatchReceiptAdjustment AdjCoord = new SOPDespatchReceiptAdjustment()
			{
				DoDespatches = true,
				DoConfirmationOnly = false,
				OrderReturnNoFrom = Order.DocumentNo,
				OrderReturnNoTo = Order.DocumentNo,
				DespatchReceiptDate = ShipDate
			};
			AdjCoord.PopulateDespatchReceipts();
			if (AdjCoord.DespatchReceiptItems.First == null)
				return;

			if (Lock)
			{
				// The lock uses the same key name as allocation, so an order locked for allocation
				// cannot be despatched here at the same time.
				ConcurrencyLockKey Lock1 = new ConcurrencyLockKey(nameof(SOPAllocationAdjustment), Order.SOPOrderReturn.ToString());
				AdjCoord.LockingCoordinator.CreateConcurrencyLock(Lock1).AddFieldValue(Order.DocumentNo);
			}

			try
			{
				if (Lock)
				{
					AdjCoord.LockingCoordinator.Lock();
				}

				if (!Lock || (Lock && AdjCoord.LockingCoordinator.AllEntriesAreLocked))
				{

					foreach (SOPDespatchReceiptItem Line in AdjCoord.DespatchReceiptItems)
					{
						// Zeroing first means only the requested lines are despatched; any item
						// not matched below stays at zero.
						Line.Quantity = 0;
					}
					// Declared outside the loop, so once any line matches it stays true for every
					// later requested line.
					bool linkToLine = false;
					foreach (OrderLineToShip orderLine in LinesToShip)
					{
						decimal QtyToDespatch = orderLine.QuantityToShip;
						long sopReturnLineID = orderLine.SOPOrderReturnLineID;
						bool despatched = false;

						foreach (SOPDespatchReceiptItem despatchItem in AdjCoord.DespatchReceiptItems)
						{
							// A line id of 0 makes any item with the same code eligible, so the
							// quantity spreads across lines in order. Example: 5 requested against
							// items valid for 3 and 4 gives 3, then 2.
							if (sopReturnLineID == 0 || (long)despatchItem.SOPOrderReturnLineDbKey == sopReturnLineID)
							{
								if (despatchItem.ItemCode == orderLine.ItemCode)
								{
									decimal QtyAvail = Math.Min(despatchItem.QuantityValidToDespatch, QtyToDespatch);
									if (QtyAvail > 0)
									{
										despatchItem.Quantity = QtyAvail;
										QtyToDespatch -= QtyAvail;
										// The caller's request object is updated with the order
										// line that was actually despatched.
										orderLine.SOPOrderReturnLineID = (long)despatchItem.SOPOrderReturnLineDbKey;
										linkToLine = true;
										despatched = true;
									}
									if (QtyToDespatch == 0) // order line filled.  move on
										break;
								}
							}
						}

						// This check applies only when a specific line id was requested; with id 0
						// an unmatched item is ignored.
						if (sopReturnLineID != 0 && !despatched)
							throw new ApplicationException($"Line for item {orderLine.ItemCode} Line {orderLine.LineNumber} does not exist on Order {Order.DocumentNo}");

						if (linkToLine == true)
						{
							foreach (SOPDespatchReceiptItem despatchItem in AdjCoord.DespatchReceiptItems)
							{
								// Once stock has been matched, every non-stock item meant for
								// despatch is set to its full valid quantity. This repeats for
								// each later requested line with the same result.
								if (despatchItem.StockItemType != StockItemTypeEnum.EnumStockItemTypeStock && despatchItem.ConfirmationIntentType == SOPConfirmationIntentEnum.Despatch)
								{
									despatchItem.Quantity = despatchItem.QuantityValidToDespatch;
								}
							}
						}
					}

					// Finally we update
					AdjCoord.Post();
					return; // Job Done
				}
				else
				{
					throw new ApplicationException("Unable to Lock Order: " + Order.DocumentNo + " for Delivery Note Despatch.  Is the Order already in use?");
				}
			}
			finally
			{
				if (AdjCoord.LockingCoordinator != null)
				{
					AdjCoord.LockingCoordinator.Clear();
				}
				AdjCoord.Dispose();
			}
		}

		public static void ReceiveReturn(SOPReturn returnOrder, List<OrderLineToShip> linesToReceive)
		{
			// Locks by default and leaves the receipt date at the coordinator's default.
			ReceiveReturn(returnOrder, linesToReceive, true);
		}

		public static void ReceiveReturn(SOPReturn returnOrder, List<OrderLineToShip> linesToReceive, bool lockEntity)
		{
			ReceiveReturn(returnOrder, linesToReceive, DateTime.MinValue, lockEntity);
		}

		/// <summary>
		/// Receives returned goods against a return. It works like DespatchOrder with DoDespatches
		/// false, but it matches only by item code. The quantity already set on an item is
		/// subtracted from its valid quantity, so several requested lines can share one receipt
		/// item. It throws when the return has no items or when nothing at all was received.
		/// </summary>
		public static void ReceiveReturn(SOPReturn returnOrder, List<OrderLineToShip> linesToReceive, DateTime receiptDate, bool lockEntity)
		{
			SOPDespatchReceiptAdjustment AdjCoord = new SOPDespatchReceiptAdjustment()
			{
				DoDespatches = false,
				DoConfirmationOnly = false,
				OrderReturnNoFrom = returnOrder.DocumentNo,
				OrderReturnNoTo = returnOrder.DocumentNo
			};
			if (receiptDate != DateTime.MinValue)
			{
				AdjCoord.DespatchReceiptDate = receiptDate;
			}
			AdjCoord.PopulateDespatchReceipts();
			// The coordinator is disposed here because this check comes before the try/finally
			// block.
			if (AdjCoord.DespatchReceiptItems.First == null)
			{
				AdjCoord.Dispose();
				throw new ApplicationException($"Unable to open return {returnOrder.DocumentNo} for order.");
			}

			if (lockEntity)
			{
				ConcurrencyLockKey Lock1 = new ConcurrencyLockKey(nameof(SOPAllocationAdjustment), returnOrder.SOPOrderReturn.ToString());
				AdjCoord.LockingCoordinator.CreateConcurrencyLock(Lock1).AddFieldValue(returnOrder.DocumentNo);
			}

			try
			{
				if (lockEntity)
				{
					AdjCoord.LockingCoordinator.Lock();
				}

				if (!lockEntity || (lockEntity && AdjCoord.LockingCoordinator.AllEntriesAreLocked))
				{

					foreach (SOPDespatchReceiptItem line in AdjCoord.DespatchReceiptItems)
					{
						line.Quantity = 0;
					}
					decimal totalReceived = 0;
					foreach (OrderLineToShip orderLine in linesToReceive)
					{
						decimal quantityToReceive = orderLine.QuantityToShip;
						foreach (SOPDespatchReceiptItem receiptItem in AdjCoord.DespatchReceiptItems)
						{
							if (receiptItem.ItemCode == orderLine.ItemCode)
							{
								// Example: valid 5 with 2 already set and 4 requested gives min(3,
								// 4) = 3 more, leaving 1 still to receive.
								decimal quantityAvailable = Math.Min(receiptItem.QuantityValidToDespatch - receiptItem.Quantity, quantityToReceive);
								if (quantityAvailable > 0)
								{
									receiptItem.Quantity += quantityAvailable;
									quantityToReceive -= quantityAvailable;
									totalReceived += quantityAvailable;
									orderLine.SOPOrderReturnLineID = (long)receiptItem.SOPOrderReturnLineDbKey;
								}
								if (quantityToReceive == 0) // order line filled.  move on
									break;
							}
						}
					}
					// Thrown before Post, so nothing is received; finally still clears the lock
					// and disposes the coordinator.
					if (totalReceived == 0)
						throw new ApplicationException($"Unable to receive return {returnOrder.DocumentNo} for order.");

					AdjCoord.Post();
					return; // Job Done
				}
				else
				{
					throw new ApplicationException($"Unable to Lock Order: {returnOrder.DocumentNo} for Delivery Note Despatch.  Is the Order already in use?");
				}
			}
			finally
			{
				if (AdjCoord.LockingCoordinator != null)
				{
					AdjCoord.LockingCoordinator.Clear();
				}
				AdjCoord.Dispose();
			}
		}

		public static void Despatch(SOPOrder Order)
		{
			// The count returned by DespatchAll is discarded.
			DespatchAll(Order);
		}

		/// <summary>
		/// Despatches every valid quantity of the order with no lock and posts. If the ledger
		/// prints despatch notes, it then runs the despatch note report for the notes the post
		/// produced. It returns the number of items given a positive quantity, not the number of
		/// notes. Example: items valid for 2, 0 and 5 return 2. An order with no items returns 0
		/// without posting.
		/// </summary>
		public static int DespatchAll(SOPOrder Order)
		{
			int PrintedItems = 0;
			var despatchNoteDbKeys = new List<DbKey>();

			var Coordinator = new SOPDespatchReceiptAdjustment()
			{
				DoDespatches = true,
				DoConfirmationOnly = false,
				OrderReturnNoFrom = Order.DocumentNo,
				OrderReturnNoTo = Order.DocumentNo,
			};

			Coordinator.PopulateDespatchReceipts();
			if (Coordinator.DespatchReceiptItems.First != null)
			{
				foreach (SOPDespatchReceiptItem Item in Coordinator.DespatchReceiptItems)
				{
					Item.Quantity = Item.QuantityValidToDespatch;

					if (Item.Quantity > 0)
					{
						++PrintedItems;
					}
				}

				Coordinator.Post();

				if (Coordinator.SOPLedger.Setting.PrintDespatchNotes)
				{
					// Generate report
					foreach (SOPPrintDespatchItem despatchItem in Coordinator.PrintCoordinator.PrintDespatchItems)
					{
						// Note ids come from the coordinator's print list, filled by the Post
						// above.
						despatchNoteDbKeys.Add(despatchItem.DespatchNoteID);
					}
					if (despatchNoteDbKeys.Count > 0)
					{
						Report Report = Sage.Accounting.Application.ReportingService.CreateReport();
						Criteria CriteriaBlock = Report.Criteria;

						Criterion Criterion1 = CriteriaBlock.Add();
						// The report filters on this criterion name; the note ids are its values.
						Criterion1.Name = "SOP_PrintDespatchItem.DespatchNoteID";
						Criterion1.Values = despatchNoteDbKeys.ToArray();

						Report.FileName = "Despatch Note";
						Report.Criteria = CriteriaBlock;
						Report.Run();
					}
				}
			}

			return PrintedItems;
		}

		public static void Invoice(DbKey orderKey, DateTime invoiceDate)
		{
			SOPOrder order = new SOPOrder();
			// The order is loaded by key before the date overload runs.
			order.Read(orderKey);
			Invoice(order, invoiceDate);
		}

		public static void Invoice(SOPOrder Order)
		{
			Invoice(Order, Sage.Common.Clock.Today);
		}

		/// <summary>
		/// Invoices one order and prints it. Ex20394Exception is registered as an allowable warning
		/// for this coordinator and is removed again at the end. The coordinator is limited to this
		/// order number and prepared, with PaymentCloudUnexpectedException ignored. If anything was
		/// prepared, the invoice report runs over the prepared InvoiceCreditID values.
		/// </summary>
		public static void Invoice(SOPOrder Order, DateTime invoiceDate)
		{
			var SOPPrintInvCredCoordinator = new SOPPrintInvCredCoordinator();
			Sage.Accounting.Common.AllowableWarnings Warnings = Sage.Accounting.Application.AllowableWarnings;

			Type exception20394Type = typeof(Sage.Accounting.Exceptions.Ex20394Exception);
			Warnings.Add(SOPPrintInvCredCoordinator, exception20394Type);

			// Update Coordinator Criteria with Single Order
			SOPPrintInvCredCoordinator.DoPrintInvoices = true;
			SOPPrintInvCredCoordinator.InvoiceCreditDate = invoiceDate;
			// Holds InvoiceCreditID keys for the report criterion.
			var documentNos = new List<DbKey>();
			SOPPrintInvCredCoordinator.OrderNumberFrom = Order.DocumentNo;
			SOPPrintInvCredCoordinator.OrderNumberTo = Order.DocumentNo;

			try
			{
				// Preparing fills PreparedItems, which decides whether the report below runs.
				SOPPrintInvCredCoordinator.PrepareInvoiceCreditsToPrint(false);
			}
			catch (Sage.Accounting.CashBook.PaymentCloudUnexpectedException)
			{
				// the cash book cloud is not installed - ignore it.
			}
			
			// Populate list of invoice documents to report on
			if (!SOPPrintInvCredCoordinator.PreparedItems.IsEmpty)
			{
				foreach (SOPInvCredPreparedItem InvoiceItem in SOPPrintInvCredCoordinator.PreparedItems)
				{
					documentNos.Add(InvoiceItem.InvoiceCreditID);
				}

				Report Report = Sage.Accounting.Application.ReportingService.CreateReport();
				Criteria SelCriterias = Report.Criteria;
				// The first criterion is added with a name only; only the second is given the
				// invoice ids.
				Criterion Criterion1 = SelCriterias.Add();
				Criterion1.Name = "SOP_InvoiceCreditPrepareItem.ReportDocumentLayoutID";
				Criterion Criterion2 = SelCriterias.Add();
				Criterion2.Name = "SOP_InvoiceCreditPrepareItem.InvoiceCreditID";
				Criterion2.Values = documentNos.ToArray();
				Report.FileName = "Invoice/Credit";
				Report.Run();
			}

			//Restore Warnings
			Sage.Accounting.Application.AllowableWarnings.Delete(SOPPrintInvCredCoordinator, exception20394Type);
			SOPPrintInvCredCoordinator.Dispose();
		}





		public static void Post(SOPOrder Order)
		{
			// Prints the posted list by default.
			Post(Order, true);
		}

		/// <summary>
		/// Posts the order's invoices and credit notes, selected by document number. The order
		/// list, then the invoice and credit items, are populated, and then posted, in that order.
		/// The items are copied into a separate collection that serves as the report's data source.
		/// The report runs only when requested and when at least one item was posted.
		/// </summary>
		public static void Post(SOPOrder Order, bool GenerateReport)
		{
			// Coordinator for Post Invoice/Credit Notes Process
			SOPPostInvoiceCreditItems ReportCoordinator = new SOPPostInvoiceCreditItems();

			SOPPostInvCredCoordinator Coordinator = new SOPPostInvCredCoordinator();
			Coordinator.SelectorType = SOPPostInvCredSelectorTypeEnum.ByInvoiceCredit;
			Coordinator.SingleDocumentNo = Order.DocumentNo;

			Coordinator.PopulateOrderList();
			Coordinator.PopulateInvoiceCreditItems();
			Coordinator.PostInvoiceCredits();

			// Copied after posting, so the report lists the items as posted.
			ReportCoordinator.AddRange(Coordinator.InvoiceCreditItems);
			if (GenerateReport)
			{
				if (ReportCoordinator.Count > 0)
				{
					// Print Posted List
					Report Report = Sage.Accounting.Application.ReportingService.CreateReport();
					Report.CatalogSourceName = "SOP_PostInvoiceCreditItem";
					Report.CatalogDataSource = ReportCoordinator;
					Report.FileName = "Invoices_Credit notes Posted";
					Report.Run();
				}
			}


			Coordinator.Dispose();
		}

		public static void Undespatch(SOPDespatchReceipt DespatchReceipt)
		{
			// Locks by default and reports no progress.
			Undespatch(DespatchReceipt, false);
		}
		public static void Undespatch(SOPDespatchReceipt DespatchReceipt, bool NoLocks)
		{
			Undespatch(DespatchReceipt, NoLocks, null);
		}

		/// <summary>
		/// Reverses the despatch on a delivery or return note. It populates the note's line items
		/// and returns if there are none, then builds a lock described by the first item's fields.
		/// Inside a retry loop it locks (unless NoLocks) and zeroes each line's first despatch
		/// item, including traceable items, and posts it. When locking fails, a dialog offers
		/// Retry; any other answer throws. Locks are cleared in finally.
		/// </summary>
		public static void Undespatch(SOPDespatchReceipt DespatchReceipt, bool NoLocks, IProgress<ProgressInfo> Progress)
		{
			// Generate Adjustment Coordinator class
			SOPAmendDespatchAdjustment Adjustment = new SOPAmendDespatchAdjustment();

			try
			{
				// Do not auto apply adjustments.
				Adjustment.DoConfirmationOnly = false;

				// Set selection criteria on Adjustment Coordinator class.
				Adjustment.SingleDespatchNoteNo = DespatchReceipt.DocumentNo;

				// Populate Despatch Items
				Adjustment.PopulateDespatchItems();

				if ((Adjustment.DespatchOrderLineItems.IsEmpty))
					return;

				var despatchItems = Adjustment.DespatchOrderLineItems;
				if ((despatchItems.IsEmpty))
					return;

				//Store the locking references, to diagnose the cause of batch locking problems neater.
				var Lock = new ConcurrencyLockKey(nameof(Adjustment.DespatchReceiptItems), despatchItems.First.SOPOrderReturnDbKey.ToString());
				// The lock is named after the despatch items with the order's key. The field
				// values are added in this order: number, date, customer reference, customer name
				// and value.
				var lockBin = Adjustment.LockingCoordinator.CreateConcurrencyLock(Lock);
				lockBin.AddFieldValue(despatchItems.First.OrderNumber);
				lockBin.AddFieldValue(despatchItems.First.DocumentDate.ToShortDateString());
				lockBin.AddFieldValue(despatchItems.First.CustomerReference);
				lockBin.AddFieldValue(despatchItems.First.CustomerName);
				lockBin.AddFieldValue(despatchItems.First.DocumentValue.ToString());

				bool retry = true;

				while (retry)
				{
					// NoLocks counts as already locked, so the lock step is skipped.
					bool locked = NoLocks;
					if (!NoLocks)
					{
						Adjustment.LockingCoordinator.Lock();
						locked = Adjustment.LockingCoordinator.AllEntriesAreLocked;
					}

					if (locked)
					{
						using (var pscope = new ProgressScope(Progress))
						{
							// The progress total is the number of line items, and each one is
							// counted even when it is skipped.
							pscope.Show(Adjustment.DespatchOrderLineItems.Count, "SOP: Unpost Delivery Note");

							// Process all selected item
							foreach (SOPAmendDespatchOrderLineItem despatchOrderLineItem in Adjustment.DespatchOrderLineItems)
							{
								pscope.Increment();
								pscope.Pump();

								// Only the first despatch item of each line is reversed; lines
								// without one are skipped.
								var adjustment = despatchOrderLineItem.DespatchItems.First;
								if (adjustment == null)
									continue;

								// Both warnings are allowed only for this adjustment and are
								// removed after its post.
								Sage.Accounting.Application.AllowableWarnings.Add(adjustment, typeof(Sage.Accounting.Exceptions.Ex20285Exception));
								Sage.Accounting.Application.AllowableWarnings.Add(adjustment, typeof(Sage.Accounting.Exceptions.Ex20885Exception));

								// Allocation adjustment is turned on before the quantity is
								// zeroed.
								adjustment.DoAdjustAllocations = true;
								adjustment.Quantity = 0;

								// Deal with traceable items
								if (adjustment.TraceableType != TraceableTypeEnum.EnumTraceableTypeNone)
								{
									Sage.Accounting.Stock.TraceableAdjustment traceableAdjustment = adjustment.TraceableAdjustment;

									// Table of traceable adjustment items will be available now
									foreach (TraceableAdjustmentItem adjItem in traceableAdjustment.AdjustmentItems)
									{
										adjItem.Quantity = 0;
									}
									// Every traceable item is zeroed before Confirm, and Confirm
									// runs before the main Post.
									traceableAdjustment.Confirm();
								}

								adjustment.Post();

								Sage.Accounting.Application.AllowableWarnings.Delete(adjustment, typeof(Sage.Accounting.Exceptions.Ex20285Exception));
								Sage.Accounting.Application.AllowableWarnings.Delete(adjustment, typeof(Sage.Accounting.Exceptions.Ex20885Exception));
							}

							// Returning inside using disposes the progress scope; the finally
							// block then clears the locks.
							return;
						}
					}

					FailedBatchLocksForm locksForm = new FailedBatchLocksForm(Adjustment.LockingCoordinator);
					locksForm.Caption = "Despatch Lock Error for Delivery/Return Note";
					// The dialog blocks; Retry loops back and tries the lock again.
					retry = locksForm.ShowDialog() == System.Windows.Forms.DialogResult.Retry;
					locksForm.Dispose();

					if (!retry)
						throw new ApplicationException("Unable to lock the Delivery/Return Note for undespatch.");
				}

			}
			finally
			{
				if (Adjustment != null && Adjustment.LockingCoordinator != null)
				{
					Adjustment.LockingCoordinator.Clear();
				}
			}
		}

		/// <summary>
		/// Asks the pricing enquiry for the customer's unit price of the item, with selling and
		/// pricing units both set to the item's stock unit. If the quantity fails a field integrity
		/// check, the failure is logged and the price is read without that quantity. The price is
		/// rounded to 5 decimal places, so 12.3456789 gives 12.34568.
		/// </summary>
		public static decimal FetchPriceBandUnitPrice(Customer Customer, StockItem StockItem, decimal Quantity)
		{
			//we want to get the prices from the Band...
			SOPPricingEnquiry PriceEnquiry = new SOPPricingEnquiry()
			{
				PricingCustomer = Customer,
			};
			PriceEnquiry.PriceEnquiryLine.PricingStockItem = StockItem;
			PriceEnquiry.PriceEnquiryLine.SellingUnit = StockItem.StockUnitOfMeasure.StockItemUnit;
			PriceEnquiry.PriceEnquiryLine.PricingUnit = StockItem.StockUnitOfMeasure.StockItemUnit;
			try
			{
				PriceEnquiry.PriceEnquiryLine.LineQuantity = Quantity;
			}
			catch (Sage.ObjectStore.FieldIntegrityException ex)
			{
				Log.Info("Price not set: " + ex.Message);
			}

			return Math.Round(PriceEnquiry.PriceEnquiryLine.UnitSellingPrice, 5);

		}


		public static string CustomerDocumentNoAlreadyExists(SOPOrderReturn OrderReturn, string CustomerDocumentNo)
		{
			SOPOrderReturns orders = new SOPOrderReturns();
			// Matches other documents of the same customer and document type that carry the same
			// customer document number.
			orders.Query.Filters.Add(new Filter(nameof(SOPOrderReturn.Customer), OrderReturn.Customer.PrimaryKey.GetLong()));
			orders.Query.Filters.Add(new Filter(nameof(SOPOrderReturn.DocumentType), OrderReturn.DocumentTypeDbKey));
			// NotEqual leaves out the document itself, so it never matches its own number.
			orders.Query.Filters.Add(new Filter(nameof(SOPOrderReturn.SOPOrderReturn), FilterOperator.NotEqual, OrderReturn.PrimaryKey.GetLong()));
			orders.Query.Filters.Add(new Filter(nameof(SOPOrderReturn.CustomerDocumentNo), CustomerDocumentNo));
			orders.Find();

			if (orders.First != null)
			{
				// Only the first match is returned; a null result means the number is not used
				// elsewhere.
				return orders.First.DocumentNo;
			}
			return null;
		}



		/// <summary>
		/// Updates the allocation, allocation balance and stock history references to the order's document number.
		/// </summary>
		/// <param name="OrderReturnDbKey"></param>
		public static void ApplyDocumentNoToAllocationLines(DbKey OrderReturnDbKey)
		{
			// A null key does nothing. Otherwise the method loads the order and walks its standard
			// lines that have stock allocated. Every allocation line with a non-null Reference
			// gets the order's document number. Where the old reference starts with "GR", the
			// matching allocation balances and stock transaction history rows are rewritten first.
			if (!OrderReturnDbKey.IsNull)
			{
				SOPOrder order = new SOPOrder();
				order.Read(OrderReturnDbKey);

				// Declared as the base collection type; each element is cast back to the line type
				// in foreach.
				PersistentObjectCollection SOPStandardItemLines = new SOPStandardItemLines();
				SOPStandardItemLines.Query.Filters.Add(new Filter(nameof(SOPOrderReturnLine.SOPOrderReturn), OrderReturnDbKey));
				SOPStandardItemLines.Query.Filters.Add(new Filter(nameof(SOPStandardItemLine.LineType), LineTypeEnum.EnumLineTypeStandard));
				SOPStandardItemLines.Find();
				foreach (SOPStandardItemLine line in SOPStandardItemLines)
				{
					// Lines with no allocation have no allocation lines to update and are skipped.
					if (line.AllocatedQuantity != 0)
					{
						PersistentObjectCollection AllocationLines = new SOPAllocationLines();
						AllocationLines.Query.Filters.Add(new Filter(nameof(PersistentSOPAllocationLine.SOPOrderReturnLine), line.SOPOrderReturnLine));
						AllocationLines.Find();
						foreach (SOPAllocationLine allocationline in AllocationLines)
						{
							// Read through the Fields indexer by name; a null value leaves that
							// allocation line unchanged.
							object Reference = allocationline.Fields["Reference"].Value;
							if (Reference != null)
							{
								// The old reference is captured here, so the balance and history
								// filters below match the value before it is overwritten.
								string ReferenceString = Reference.ToString();
								if (ReferenceString.StartsWith("GR"))
								{
									// Update Allocation Balances
									PersistentObjectCollection AllocationBalances = new AllocationBalances();
									// Balances must match both the old reference and this line's
									// allocation.
									AllocationBalances.Query.Filters.Add(new Filter(nameof(PersistentAllocationBalance.Reference), ReferenceString));
									AllocationBalances.Query.Filters.Add(new Filter(nameof(PersistentAllocationBalance.Allocation), allocationline.Allocation));
									AllocationBalances.Find();
									foreach (PersistentAllocationBalance balance in AllocationBalances)
									{
										balance.Reference = order.DocumentNo;
										balance.Update();
									}

									// Update Stock History
									PersistentObjectCollection TransactionHistory = new TransactionHistories();
									// History rows are narrowed by transaction type, old reference
									// and this line's item.
									TransactionHistory.Query.Filters.Add(new Filter(nameof(PersistentTransactionHistory.TransactionType), 12));
									TransactionHistory.Query.Filters.Add(new Filter(nameof(PersistentTransactionHistory.Reference), ReferenceString));
									TransactionHistory.Query.Filters.Add(new Filter(nameof(PersistentTransactionHistory.Item), line.Item));
									TransactionHistory.Find();
									foreach (PersistentTransactionHistory th in TransactionHistory)
									{
										th.Reference = order.DocumentNo;
										th.Update();
									}
								}
								// Applies to every non-null reference, whether or not it started
								// with "GR".
								allocationline.Fields["Reference"].Value = order.DocumentNo;
								allocationline.Update();
							}
						}
					}
				}
			}
		}
	}
}
