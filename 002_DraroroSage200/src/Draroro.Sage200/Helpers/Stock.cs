/*
 * Static helpers over the Sage 200 stock API that link items to warehouses, move stock between
 * bins, book goods in, write stock off, and allocate or issue stock to internal areas. Most
 * operations build a movement activity, register chosen stock-level exceptions against it in the
 * shared Application.AllowableWarnings registry, set its fields, call Update or Post, and then
 * remove those registrations. Overloads chain downward: Warehouse plus StockItem resolves to a
 * WarehouseItem by filtering WarehouseItems on both, and a WarehouseItem resolves to its bins,
 * where the posting happens. Where a quantity has to be spread over several bins, the bins are
 * walked in query order, each takes what it can, and the remainder is carried on until it reaches
 * zero.
 */
using Sage.Accounting;
using Sage.Accounting.Exceptions;
using Sage.Accounting.NominalLedger;
using Sage.Accounting.Stock;
using Sage.Common;
using Sage.Common.Data;
using Sage.ObjectStore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draroro.Sage200.Helpers
{
    /// <summary>
    /// Has only static methods and no fields, so each call works only on the objects passed in or
    /// read from the database during that call.
    /// </summary>
    public class Stock
    {
        /// <summary>
        /// Calls AddStockItemToWarehouse and discards its result, so a caller cannot tell whether a
        /// new location was created or one already existed.
        /// </summary>
        public static void CreateStockItemWarehouseLocation(DbKey StockItemDbKey, DbKey WarehouseDbKey, decimal ReorderLevel, decimal MinimumLevel, decimal MaximumLevel)
        {
            AddStockItemToWarehouse(StockItemDbKey, WarehouseDbKey, ReorderLevel, MinimumLevel, MaximumLevel);
        }

        /// <summary>
        /// Returns true only when no WarehouseItem existed for this item and warehouse and a new
        /// one was created with a bin named "Default". If one already exists, it returns false and
        /// leaves the existing reorder, minimum and maximum levels unchanged.
        /// </summary>
        public static bool AddStockItemToWarehouse(DbKey StockItemDbKey, DbKey WarehouseDbKey, decimal ReorderLevel, decimal MinimumLevel, decimal MaximumLevel)
        {
            bool result = false;
            BinItem BinItem = null;
            WarehouseItem WarehouseItem = null;

            // The item and warehouse are read in full by key because they are used both as filter
            // values and as the new WarehouseItem's Warehouse and Item.
            StockItem StockItem = new StockItem();
            StockItem.Read(StockItemDbKey);

            Warehouse Warehouse = new Warehouse();
            Warehouse.Read(WarehouseDbKey);

            WarehouseItems WarehouseItems = new WarehouseItems();
            WarehouseItems.Query.Filters.Add(new Filter("Warehouse", Warehouse));
            WarehouseItems.Query.Filters.Add(new Filter("Item", StockItem));
            WarehouseItems.Find();

            // An empty result means the item is not yet stocked in this warehouse; only then is
            // anything written.
            if (WarehouseItems.First == null)
            {
                WarehouseItem = new WarehouseItem();
                WarehouseItem.Warehouse = Warehouse;
                WarehouseItem.Item = StockItem;
                WarehouseItem.ReorderLevel = ReorderLevel;
                WarehouseItem.MinimumLevel = MinimumLevel;
                WarehouseItem.MaximumLevel = MaximumLevel;

                // The warehouse item and its bin are saved inside one transaction, so both are
                // committed by the single Commit call.
                using (var trans = new PersistentObjectTransaction())
                {
                    // The warehouse item is saved first so that its WarehouseItem key exists
                    // before the bin refers to it.
                    WarehouseItem.Update();

                    BinItem = new BinItem();
                    BinItem.WarehouseItemDbKey = WarehouseItem.WarehouseItem;
                    BinItem.ItemDbKey = StockItemDbKey;
                    BinItem.BinName = "Default";
                    BinItem.Update();

                    trans.Commit();
                }

                result = true;
            }

            // On the path where the location already existed, BinItem and WarehouseItem are still
            // null, which is why null-conditional calls are used here.
            StockItem?.Dispose();
            Warehouse?.Dispose();
            BinItem?.Dispose();
            WarehouseItem?.Dispose();
            WarehouseItems?.Dispose();

            return result;
        }

        /// <summary>
        /// Moves Quantity from SourceBinItem to DestinationBinItem, taking the stock item from the
        /// source bin. When TraceableItem is given, the matching traceable line is selected by
        /// IdentificationNo. If no line matches, the transfer is still posted, but without any
        /// traceable selection or activity quantity.
        /// </summary>
        public static void TransferStock(DateTime Date, string Reference, string SecondReference, BinItem SourceBinItem, BinItem DestinationBinItem, decimal Quantity, TraceableItem TraceableItem)
        {
            LocationMovementTransfer LocationMovementTransfer = new LocationMovementTransfer
            {
                TransferDate = Date,
                Reference = Reference,
                SecondReference = SecondReference,
                StockItem = SourceBinItem.Item,
                LocationFrom = SourceBinItem,
                LocationTo = DestinationBinItem
            };
            // These registrations let the transfer post even though it takes the source below its
            // minimum or reorder level or pushes the destination above its maximum. They are
            // removed once Post returns.
            Application.AllowableWarnings.Add(LocationMovementTransfer, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(LocationMovementTransfer, typeof(StockItemHoldingBelowReorderLevelException));
            Application.AllowableWarnings.Add(LocationMovementTransfer, typeof(StockItemHoldingExceedsMaximumException));
            if (TraceableItem != null)
            {
                // Populate loads the traceable lines for the transfer. The loop selects only the
                // first line whose IdentificationNo equals the given item's and then stops.
                LocationMovementTransfer.TraceableAdjustment.Populate();
                bool Found = false;

                foreach (TraceableAdjustmentItem TraceableAdjustmentItem in LocationMovementTransfer.TraceableAdjustment.AdjustmentItems)
                {
                    if (TraceableAdjustmentItem.IdentificationNo == TraceableItem.IdentificationNo)
                    {
                        TraceableAdjustmentItem.IsSelected = true;
                        Found = true;
                        break;
                    }
                }

                if (Found)
                {
                    // Only set when a line was selected, so the traceable quantity and the
                    // transfer quantity agree only in the found case.
                    LocationMovementTransfer.TraceableAdjustment.ActivityQuantity = Quantity;
                }
            }

            // The TransferQuantity setter can raise the below-minimum exception itself. Catching
            // only that type keeps the quantity assignment from ending the method, while any other
            // exception still propagates.
            try
            {
                LocationMovementTransfer.TransferQuantity = Quantity;
            }
            catch (StockItemHoldingBelowMinimumLevelException)
            {
                // Ignore But set, needs to go negative
            }

            // Post writes the transfer while the warnings registered above still apply.
            LocationMovementTransfer.Post();

            Application.AllowableWarnings.Delete(LocationMovementTransfer, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Delete(LocationMovementTransfer, typeof(StockItemHoldingBelowReorderLevelException));
            Application.AllowableWarnings.Delete(LocationMovementTransfer, typeof(StockItemHoldingExceedsMaximumException));
        }

        /// <summary>
        /// Books Quantity into the first bin returned by the bin/warehouse view for the warehouse
        /// item, at CostPrice and dated Clock.Today, inside a transaction. If the view returns no
        /// row, nothing is posted and no error is raised. Unlike AddStock, it registers no
        /// allowable warnings.
        /// </summary>
        public static void StockGoodsInAdjustment(WarehouseItem WarehouseItem, decimal Quantity, decimal CostPrice, string Reference, string SecondReference)
        {
            StockDiscoveryGoodsInMovementActivity StockDiscoveryGoodsInMovementActivity = new StockDiscoveryGoodsInMovementActivity();

            Query Query = new Query();
            // The view is filtered on two key values taken from the warehouse item, and only the
            // first matching row is used.
            Query.Filters.Add(new Filter("Warehouse2.DbKey", WarehouseItem.ItemDbKey));
            Query.Filters.Add(new Filter("Warehouse1.DbKey", WarehouseItem.WarehouseDbKey));

            Sage.Accounting.Stock.Views.BinItemWarehouseViews BinItemViews = new Sage.Accounting.Stock.Views.BinItemWarehouseViews();
            BinItemViews.Find(Query);

            Sage.Accounting.Stock.Views.BinItemWarehouseView Entry = BinItemViews.First;
            if (Entry != null)
            {
                StockDiscoveryGoodsInMovementActivity.StockItem = WarehouseItem.Item;
                StockDiscoveryGoodsInMovementActivity.Location = Entry.BinItem;
                StockDiscoveryGoodsInMovementActivity.Quantity = Quantity;
                StockDiscoveryGoodsInMovementActivity.CostPrice = CostPrice;
                StockDiscoveryGoodsInMovementActivity.ActivityDate = Clock.Today;
                StockDiscoveryGoodsInMovementActivity.Reference = Reference;
                StockDiscoveryGoodsInMovementActivity.SecondReference = SecondReference;

                using (var trans = new PersistentObjectTransaction())
                {
                    StockDiscoveryGoodsInMovementActivity.Update();
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// A null SecondReference becomes an empty string and a null category becomes the first
        /// WriteOffCategory, both in the single-bin overload this chain ends in.
        /// </summary>
        public static decimal StockWriteOff(WarehouseItem WarehouseItem, decimal Quantity, string Reference)
        {
            return StockWriteOff(WarehouseItem, Quantity, Reference, null, null);
        }

        /// <summary>
        /// DateTime.MinValue equals default(DateTime), which the single-bin overload replaces with
        /// DateTime.Today.
        /// </summary>
        public static decimal StockWriteOff(Warehouse Warehouse, StockItem StockItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory)
        {
            return StockWriteOff(Warehouse, StockItem, Quantity, Reference, SecondReference, WriteOffCategory, DateTime.MinValue);
        }

        /// <summary>
        /// Resolves the WarehouseItem for this item and warehouse. If none exists, it throws an
        /// ApplicationException that names the item code and warehouse name.
        /// </summary>
        public static decimal StockWriteOff(Warehouse Warehouse, StockItem StockItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory, DateTime ActivityDate)
        {
            WarehouseItems WarehouseItems = new WarehouseItems();
            WarehouseItems.Query.Filters.Add(new Filter("Warehouse", Warehouse));
            WarehouseItems.Query.Filters.Add(new Filter("Item", StockItem));
            WarehouseItems.Find();

            WarehouseItem WarehouseItem = WarehouseItems.First;
            if (WarehouseItem == null)
            {
                throw new ApplicationException("Warehouse Item " + StockItem.Code + " Not On Warehouse " + Warehouse.Name + ".");
            }

            return StockWriteOff(WarehouseItem, Quantity, Reference, SecondReference, WriteOffCategory, ActivityDate);
        }

        public static decimal StockWriteOff(WarehouseItem WarehouseItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory)
        {
            return StockWriteOff(WarehouseItem, Quantity, Reference, SecondReference, WriteOffCategory, DateTime.MinValue);
        }

        /// <summary>
        /// Spreads a write-off of Quantity across the item's bins in the warehouse. It returns the
        /// cost price from the last bin written off, not a total across bins. Example: Quantity 10,
        /// bins with free stock 4 and 8, negatives not allowed: the first bin writes off 4 (Remain
        /// 6), the second writes off 6 (Remain 0), and the second bin's cost price is returned.
        /// </summary>
        public static decimal StockWriteOff(WarehouseItem WarehouseItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory, DateTime ActivityDate)
        {
            decimal result = 0;

            Sage.Accounting.Stock.Views.BinItemWarehouseViews BinItemWarehouseViews1 = new Sage.Accounting.Stock.Views.BinItemWarehouseViews();
            // Filters the view by item and by the warehouse's key, so only bins of this item in
            // this warehouse are visited.
            BinItemWarehouseViews1.Query.Filters.Add(new Sage.ObjectStore.Filter("Item", WarehouseItem.Item));
            BinItemWarehouseViews1.Query.Filters.Add(new Sage.ObjectStore.Filter("Warehouse1.DbKey", WarehouseItem.WarehouseDbKey));
            BinItemWarehouseViews1.Find();

            decimal Remain = Quantity;

            foreach (Sage.Accounting.Stock.Views.BinItemWarehouseView Entry in BinItemWarehouseViews1)
            {
                // Bins with no free stock are skipped unless the item's product group lets levels
                // go negative, in which case every bin qualifies.
                if (Entry.BinItem.Holding.FreeStockAvailable > 0 || WarehouseItem.Item.ProductGroup.CanItemLevelsGoNegative == true)
                {
                    decimal WriteoffQuantity;
                    // When negatives are allowed, the first qualifying bin takes the whole
                    // remainder, so the loop ends after one write-off.
                    if (WarehouseItem.Item.ProductGroup.CanItemLevelsGoNegative == true)
                    {
                        WriteoffQuantity = Remain;
                    }
                    else
                    {
                        // Caps the write-off at the bin's free stock. For example, free stock 4
                        // and Remain 10 gives 4.
                        WriteoffQuantity = Math.Min(Entry.BinItem.Holding.FreeStockAvailable, Remain);
                    }
                    result = StockWriteOff(Entry.BinItem, WriteoffQuantity, Reference, SecondReference, WriteOffCategory, ActivityDate);

                    Remain -= WriteoffQuantity;

                    // Stops as soon as the requested quantity is covered, so later bins are left
                    // untouched.
                    if (Remain <= 0)
                    {
                        break;
                    }
                }
            }

            // Reached with a remainder when the bins' free stock did not cover Quantity, including
            // when no bins were found. Write-offs already posted for earlier bins in this call
            // stay posted when this throws.
            if (Remain != 0)
            {
                String message = "Cannot Writeoff Quantity {0} for Item {1} Warehouse {2}";
                object[] Args = { Quantity.ToString(), WarehouseItem.Item.Code, WarehouseItem.Warehouse.Name };
                throw new ApplicationException(string.Format(message, Args));
            }

            return result;
        }

        public static decimal StockWriteOff(BinItem BinItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory)
        {
            return StockWriteOff(BinItem, Quantity, Reference, SecondReference, WriteOffCategory, DateTime.MinValue);
        }

        /// <summary>
        /// Writes off Quantity from one bin and returns the activity's CostPrice read back after
        /// Update. Defaults: a null SecondReference becomes "", a default date becomes
        /// DateTime.Today, and a null category becomes the first WriteOffCategory found.
        /// </summary>
        public static decimal StockWriteOff(BinItem BinItem, decimal Quantity, string Reference, string SecondReference, WriteOffCategory WriteOffCategory, DateTime ActivityDate)
        {
            StockWriteOffMovementActivity StockWriteOffMovementActivity = new StockWriteOffMovementActivity();
            StockWriteOffMovementActivity.Reference = Reference;
            StockWriteOffMovementActivity.SecondReference = SecondReference ?? "";
            StockWriteOffMovementActivity.ActivityDate = ActivityDate == default ? DateTime.Today : ActivityDate;

            // Registered before the stock item, location and quantity are assigned, so the
            // allowance covers those assignments as well as Update. This permits going below zero,
            // below free stock and below the reorder level.
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(StockLevelBelowZeroException));
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(InsufficientFreeStockException));
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
            try
            {
                // The stock item comes from the bin's own warehouse item, so it always matches the
                // bin being written off.
                StockWriteOffMovementActivity.StockItem = BinItem.WarehouseItem.Item;
                StockWriteOffMovementActivity.Location = BinItem;
                StockWriteOffMovementActivity.Quantity = Quantity;
                if (WriteOffCategory == null)
                {
                    // An unfiltered WriteOffCategories query is used, so the default category is
                    // whichever comes first in that collection.
                    WriteOffCategory = new WriteOffCategories().First;
                }
                StockWriteOffMovementActivity.Recipient = WriteOffCategory;
                StockWriteOffMovementActivity.Update();
            }
            catch (StockItemHoldingInsufficientDUPEException)
            {
                // Turns this one library exception into an ApplicationException with a readable
                // message. Other exceptions from the block propagate unchanged.
                throw new ApplicationException("Writeoff Transaction not completed as the Stock Replenishment set-up within Business Centre would result in the stock levels taking less than Zero");
            }

            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(StockLevelBelowZeroException));
            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(InsufficientFreeStockException));
            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));

            // The value is read after Update, so it is the cost price the posted write-off
            // carries.
            return StockWriteOffMovementActivity.CostPrice;
        }

        /// <summary>
        /// Books Quantity of StockItem into the named warehouse and bin, at the item's standard
        /// cost and dated today, creating a traceable record with the given IdentificationNo. If no
        /// bin matches the item, warehouse name and bin name, nothing is posted.
        /// </summary>
        public static void CreateTraceableItem(StockItem StockItem, string Reference, string SecondReference, string WarehouseName, string BinName, string IdentificationNo, decimal Quantity)
        {
            StockDiscoveryGoodsInMovementActivity StockDiscoveryGoodsInMovementActivity = new StockDiscoveryGoodsInMovementActivity();
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));

            Query Query = new Query();
            // The view is filtered by the item, the warehouse name and the bin name together, and
            // only the first match is used.
            Query.Filters.Add(new Filter("BinItem.Item", StockItem.Item));
            Query.Filters.Add(new Filter("Warehouse1.Name", WarehouseName));
            Query.Filters.Add(new Filter("BinItem.Name", BinName));

            Sage.Accounting.Stock.Views.BinItemWarehouseViews BinItemViews = new Sage.Accounting.Stock.Views.BinItemWarehouseViews();
            BinItemViews.Find(Query);

            Sage.Accounting.Stock.Views.BinItemWarehouseView Entry = BinItemViews.First;
            if (Entry != null)
            {
                StockDiscoveryGoodsInMovementActivity.StockItem = StockItem;
                StockDiscoveryGoodsInMovementActivity.Location = Entry.BinItem;
                StockDiscoveryGoodsInMovementActivity.Quantity = Quantity;
                StockDiscoveryGoodsInMovementActivity.CostPrice = StockItem.StandardCost;
                StockDiscoveryGoodsInMovementActivity.ActivityDate = DateTime.Today;
                StockDiscoveryGoodsInMovementActivity.Reference = Reference;
                StockDiscoveryGoodsInMovementActivity.SecondReference = SecondReference;
                // The goods-in activity's traceable adjustment is cast to the goods-in type so
                // that new lines can be added to it.
                TraceableGoodsInAdjustment TraceableAdjustment = (TraceableGoodsInAdjustment)StockDiscoveryGoodsInMovementActivity.TraceableAdjustment;

                // A new traceable line is added with the identification number and quantity. It is
                // passed through AddGoodsInItem and the adjustment is confirmed, all before the
                // activity itself is saved.
                TraceableAdjustmentItem TraceableAdjustmentItem = (TraceableAdjustmentItem)TraceableAdjustment.AdjustmentItems.AddNew();
                TraceableAdjustmentItem.IdentificationNo = IdentificationNo;
                TraceableAdjustmentItem.Quantity = Quantity;
                TraceableAdjustmentItem.AddGoodsInItem(false, false, false);
                TraceableAdjustment.Confirm();

                // Update runs after Confirm so the saved goods-in carries the confirmed traceable
                // line.
                StockDiscoveryGoodsInMovementActivity.Update();
                Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
                Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
                Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
            }
        }

        /// <summary>
        /// Wraps the date-aware overload with a default date, so the activity keeps its own date,
        /// and discards the returned cost price.
        /// </summary>
        public static void AddStock(Warehouse Warehouse, StockItem StockItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice)
        {
            AddStock(Warehouse, StockItem, Reference, SecondReference, Quantity, CostPrice, default);
        }

        /// <summary>
        /// Finds the item's location in the warehouse or, if none exists, creates one with a bin
        /// named "Default" through AddLocation. It then books the stock into that location's first
        /// bin.
        /// </summary>
        public static decimal AddStock(Warehouse Warehouse, StockItem StockItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice, DateTime ActivityDate)
        {
            WarehouseItems WarehouseItems = new WarehouseItems();
            WarehouseItems.Query.Filters.Add(new Filter("Warehouse", Warehouse));
            WarehouseItems.Query.Filters.Add(new Filter("Item", StockItem));
            WarehouseItems.Find();

            WarehouseItem WarehouseItem = WarehouseItems.First;
            if (WarehouseItem == null)
            {
                WarehouseItem = StockItem.AddLocation("Default", Warehouse).WarehouseItem;
            }

            return AddStock(WarehouseItem, Reference, SecondReference, Quantity, CostPrice, ActivityDate);
        }

        /// <summary>
        /// Only the first bin of the warehouse item receives the stock; any other bins are not
        /// considered.
        /// </summary>
        public static void AddStock(WarehouseItem WarehouseItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice)
        {
            AddStock(WarehouseItem.Bins.First, Reference, SecondReference, Quantity, CostPrice, default);
        }

        public static decimal AddStock(WarehouseItem WarehouseItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice, DateTime ActivityDate)
        {
            return AddStock(WarehouseItem.Bins.First, Reference, SecondReference, Quantity, CostPrice, ActivityDate);
        }

        /// <summary>
        /// Passing null for cost means the bin-level overload uses the item's AverageBuyingPrice.
        /// </summary>
        public static void AddStock(WarehouseItem WarehouseItem, string Reference, string SecondReference, decimal Quantity)
        {
            AddStock(WarehouseItem.Bins.First, Reference, SecondReference, Quantity, null, default);
        }

        public static void AddStock(BinItem BinItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice)
        {
            AddStock(BinItem, Reference, SecondReference, Quantity, CostPrice, default);
        }

        /// <summary>
        /// Books goods in to a single bin and returns the activity's CostPrice read back after
        /// Update. A null CostPrice falls back to the item's AverageBuyingPrice, so a caller that
        /// passes 0 gets a zero cost rather than the average.
        /// </summary>
        public static decimal AddStock(BinItem BinItem, string Reference, string SecondReference, decimal Quantity, decimal? CostPrice, DateTime ActivityDate)
        {
            StockDiscoveryGoodsInMovementActivity StockDiscoveryGoodsInMovementActivity = new StockDiscoveryGoodsInMovementActivity();
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
            // Besides the level warnings, this also allows identical credit and debit nominal
            // codes on the posting.
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(IdenticalCreditDebitCodesException));

            if (!CostPrice.HasValue)
            {
                CostPrice = BinItem.Item.AverageBuyingPrice;
            }

            StockDiscoveryGoodsInMovementActivity.StockItem = BinItem.Item;
            StockDiscoveryGoodsInMovementActivity.Quantity = Quantity;
            StockDiscoveryGoodsInMovementActivity.Location = BinItem;
            StockDiscoveryGoodsInMovementActivity.CostPrice = CostPrice.GetValueOrDefault();
            StockDiscoveryGoodsInMovementActivity.Reference = Reference;
            StockDiscoveryGoodsInMovementActivity.SecondReference = SecondReference;
            // Unlike the write-off path, a default date is not replaced with today; the activity
            // keeps whatever date it starts with.
            if (ActivityDate != default)
            {
                StockDiscoveryGoodsInMovementActivity.ActivityDate = ActivityDate;
            }

            StockDiscoveryGoodsInMovementActivity.Update();

            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(IdenticalCreditDebitCodesException));
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));

            // The value is read after Update, so the caller receives the cost price of the posted
            // goods-in.
            return StockDiscoveryGoodsInMovementActivity.CostPrice;
        }

        /// <summary>
        /// Books more Quantity against an existing traceable item, placing it in the first bin
        /// listed among that item's traceable bins. No cost price or date is set here. Unlike
        /// CreateTraceableItem, the line's quantity is set after AddGoodsInItem and the existing
        /// item object is attached to the line.
        /// </summary>
        public static void AddStockToTraceableItem(TraceableItem TraceableItem, string Reference, string SecondReference, decimal Quantity)
        {
            StockDiscoveryGoodsInMovementActivity StockDiscoveryGoodsInMovementActivity = new StockDiscoveryGoodsInMovementActivity();
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
            StockDiscoveryGoodsInMovementActivity.StockItem = TraceableItem.StockItem;
            StockDiscoveryGoodsInMovementActivity.Quantity = Quantity;
            StockDiscoveryGoodsInMovementActivity.Location = TraceableItem.TraceableBinItems.First.BinItem;
            StockDiscoveryGoodsInMovementActivity.Reference = Reference;
            StockDiscoveryGoodsInMovementActivity.SecondReference = SecondReference;
            TraceableGoodsInAdjustment TraceableAdjustment = (TraceableGoodsInAdjustment)StockDiscoveryGoodsInMovementActivity.TraceableAdjustment;

            TraceableAdjustmentItem TraceableAdjustmentItem = (TraceableAdjustmentItem)TraceableAdjustment.AdjustmentItems.AddNew();
            TraceableAdjustmentItem.IdentificationNo = TraceableItem.IdentificationNo;
            TraceableAdjustmentItem.AddGoodsInItem(true, true, true);
            TraceableAdjustmentItem.Quantity = Quantity;
            TraceableAdjustmentItem.TraceableItemObject = TraceableItem;

            StockDiscoveryGoodsInMovementActivity.Update();
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Delete(StockDiscoveryGoodsInMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
        }

        /// <summary>
        /// Uses the write-off category named "Adjustments". If no category has that name, null is
        /// passed on as the recipient. No nominal code overrides are applied.
        /// </summary>
        public static void DeductStockFromTraceableItem(TraceableBinItem TraceableBinItem, string Reference, string SecondReference, decimal Quantity)
        {
            WriteOffCategories WriteOffCategories = new WriteOffCategories();
            WriteOffCategories.Query.Filters.Add(new Filter("Name", "Adjustments"));
            WriteOffCategories.Find();
            var WriteOffCategory = WriteOffCategories.First;

            DeductStockFromTraceableItem(TraceableBinItem, Reference, SecondReference, Quantity, WriteOffCategory, null, null);
        }

        /// <summary>
        /// Writes off Quantity of one traceable item from the bin in TraceableBinItem, dated today.
        /// It posts only when the item's IdentificationNo is found among the populated traceable
        /// lines. The nominal codes are optional overrides, each applied only when it is not null.
        /// </summary>
        public static void DeductStockFromTraceableItem(TraceableBinItem TraceableBinItem, string Reference, string SecondReference, decimal Quantity, WriteOffCategory WriteOffCategory, NominalCode IssuesNominalCode, NominalCode StockNominalCode)
        {
            StockWriteOffMovementActivity StockWriteOffMovementActivity = new StockWriteOffMovementActivity();
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
            StockWriteOffMovementActivity.StockItem = TraceableBinItem.TraceableItem.StockItem;
            StockWriteOffMovementActivity.Location = TraceableBinItem.BinItem;
            StockWriteOffMovementActivity.Quantity = Quantity;
            StockWriteOffMovementActivity.Reference = Reference;
            StockWriteOffMovementActivity.SecondReference = SecondReference;
            StockWriteOffMovementActivity.ActivityDate = DateTime.Today;
            StockWriteOffMovementActivity.Recipient = WriteOffCategory;

            if (StockNominalCode != null)
            {
                StockWriteOffMovementActivity.StockNominalCode = StockNominalCode;
            }

            if (IssuesNominalCode != null)
            {
                // The issues code replaces the code on the nominal analysis line at index 1 of the
                // activity.
                StockWriteOffMovementActivity.NominalAnalysisItems[1].NominalCode = IssuesNominalCode;
            }

            // Populate loads the traceable lines available for this write-off, and the loop
            // selects only the first line with a matching IdentificationNo.
            StockWriteOffMovementActivity.TraceableAdjustment.Populate();
            bool Found = false;

            foreach (TraceableAdjustmentItem TraceableAdjustmentItem in StockWriteOffMovementActivity.TraceableAdjustment.AdjustmentItems)
            {
                if (TraceableAdjustmentItem.IdentificationNo == TraceableBinItem.TraceableItem.IdentificationNo)
                {
                    TraceableAdjustmentItem.IsSelected = true;
                    Found = true;
                    break;
                }
            }

            // Sets the traceable quantity, confirms the adjustment and then saves, in that order.
            // This happens only for a matched line, so an unmatched item writes nothing.
            if (Found)
            {
                StockWriteOffMovementActivity.TraceableAdjustment.ActivityQuantity = Quantity;
                StockWriteOffMovementActivity.TraceableAdjustment.Confirm();

                StockWriteOffMovementActivity.Update();
            }

            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(StockItemHoldingExceedsMaximumException));
            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Delete(StockWriteOffMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));

            // The error is raised after the warnings are removed, so a missing item leaves no
            // registrations behind in the shared registry.
            if (!Found)
            {
                throw new ApplicationException("Traceable Item " + TraceableBinItem.TraceableItem.IdentificationNo + " Not Found For Writeoff.");
            }
        }

        /// <summary>
        /// Reduces the item's allocations to the named internal area by UnallocateQuantity,
        /// lowering each allocation line in order until the amount is covered, and then posts.
        /// Example: lines of 3 and 5 with 4 to remove give 0 and 4. Only the warehouse item's Item
        /// is used, and Reference becomes the adjustment description.
        /// </summary>
        public static void AmendInternalAllocation(WarehouseItem WarehouseItem, string InternalArea, decimal UnallocateQuantity, string Reference, string SecondReference)
        {
            InternalAreas InternalAreas = new InternalAreas();
            InternalAreas.Query.Filters.Add(new Filter("Name", InternalArea));
            InternalAreas.Find();

            // The area is looked up by exact name, and the first match is used.
            InternalArea InternalArea1 = InternalAreas.First;
            if (InternalArea1 == null)
            {
                throw new ApplicationException("Internal Area " + InternalArea + " Does not exist.");
            }
            else
            {
                StockAllocationAdjustment StockAllocationAdjustment = new StockAllocationAdjustment();
                StockAllocationAdjustment.InternalArea = InternalArea1;
                StockAllocationAdjustment.AdjustmentDate = Clock.Today;
                StockAllocationAdjustment.AdjustmentDescription = Reference;
                StockAllocationAdjustment.StockItem = WarehouseItem.Item;
                // PopulateAllocations fills Allocations with the existing allocation lines for
                // this item and area; these are the lines the loop edits.
                StockAllocationAdjustment.PopulateAllocations();

                decimal Remain = UnallocateQuantity;
                foreach (StockAllocationAdjustmentItem StockAllocationAdjustmentItem in StockAllocationAdjustment.Allocations)
                {
                    // Takes from each line no more than its current quantity, so no line goes
                    // below zero.
                    decimal FreeAvailable = Math.Min(StockAllocationAdjustmentItem.NewQuantity, Remain);
                    StockAllocationAdjustmentItem.NewQuantity -= FreeAvailable;

                    Remain -= FreeAvailable;
                    if (Remain <= 0)
                    {
                        break;
                    }
                }

                // Posted even when the lines held less than UnallocateQuantity, in which case
                // every line is reduced to zero.
                StockAllocationAdjustment.Post();
            }
        }

        /// <summary>
        /// Allocates Quantity of the item to the named internal area, bin by bin, after checking
        /// warehouse-level free stock. Each bin with free stock gets its own allocation activity
        /// for min(free, remaining), and the loop stops once the remainder is zero.
        /// </summary>
        public static void InternalAllocation(WarehouseItem WarehouseItem, string InternalArea, decimal Quantity, string Reference, string SecondReference)
        {
            // Free stock is in-stock (confirmed plus unconfirmed) minus everything allocated or
            // reserved. Example: confirmed 10, unconfirmed 2, SOP allocated 3, reserved 1 gives 8,
            // so a request for 9 throws.
            decimal TotalInStock = ((WarehouseItem.ConfirmedQtyInStock + WarehouseItem.UnconfirmedQtyInStock) - (WarehouseItem.QuantityAllocatedBOM + WarehouseItem.QuantityAllocatedSOP + WarehouseItem.QuantityAllocatedStock + WarehouseItem.QuantityReserved));

            if (Quantity > TotalInStock)
            {
                throw new ApplicationException("Insufficient Free Stock For " + WarehouseItem.Item.Code + " " + WarehouseItem.Warehouse.Name + " Location");
            }

            InternalAreas InternalAreas = new InternalAreas();
            InternalAreas.Query.Filters.Add(new Filter("Name", InternalArea));
            InternalAreas.Find();

            InternalArea InternalArea1 = InternalAreas.First;
            if (InternalArea1 == null)
            {
                throw new ApplicationException("Internal Area " + InternalArea + " Does not exist.");
            }

            decimal Remain = Quantity;

            BinItems BinItems = new BinItems();
            BinItems.Query.Filters.Add(new Filter("WarehouseItem", WarehouseItem));
            BinItems.Find();
            foreach (BinItem BinItem in BinItems)
            {
                // Uses the same free-stock formula per bin, capped at the remainder. Example: bin
                // free 5 with Remain 3 gives 3, while a bin with free 0 or less is skipped.
                decimal Issued = Math.Min(((BinItem.ConfirmedQtyInStock + BinItem.UnconfirmedQtyInStock) - (BinItem.QuantityAllocatedBOM + BinItem.QuantityAllocatedSOP + BinItem.QuantityAllocatedStock + BinItem.QuantityReserved)), Remain);

                if (Issued > 0)
                {
                    StockBinAllocationActivity StockBinAllocationActivity = new StockBinAllocationActivity();
                    Application.AllowableWarnings.Add(StockBinAllocationActivity, typeof(StockItemHoldingBelowMinimumLevelException));
                    Application.AllowableWarnings.Add(StockBinAllocationActivity, typeof(StockItemHoldingBelowReorderLevelException));
                    StockBinAllocationActivity.StockItem = WarehouseItem.Item;
                    StockBinAllocationActivity.Location = BinItem;
                    StockBinAllocationActivity.Recipient = InternalArea1;
                    StockBinAllocationActivity.Reference = Reference;
                    StockBinAllocationActivity.SecondReference = SecondReference;
                    StockBinAllocationActivity.ActivityDate = Clock.Today;
                    StockBinAllocationActivity.Quantity = Issued;
                    StockBinAllocationActivity.Update();
                    // DeleteAll clears every registration for this activity, so each bin's
                    // activity leaves nothing behind in the registry.
                    Application.AllowableWarnings.DeleteAll(StockBinAllocationActivity);

                    Remain -= Issued;
                }

                // An exact zero test is enough here because Issued never exceeds Remain.
                if (Remain == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Issues Quantity of the item to the named internal area as goods-out, bin by bin, with
        /// the same free-stock check and spreading as InternalAllocation. It returns the sum of the
        /// CostValue of every goods-out posted. Example: free 2 and 4 with Quantity 5 issues 2 and
        /// then 3 and returns the two cost values added together.
        /// </summary>
        public static decimal InternalIssue(WarehouseItem WarehouseItem, string InternalArea, decimal Quantity, string Reference, string SecondReference)
        {
            decimal TotalInStock = ((WarehouseItem.ConfirmedQtyInStock + WarehouseItem.UnconfirmedQtyInStock) - (WarehouseItem.QuantityAllocatedBOM + WarehouseItem.QuantityAllocatedSOP + WarehouseItem.QuantityAllocatedStock + WarehouseItem.QuantityReserved));

            if (Quantity > TotalInStock)
            {
                throw new ApplicationException("Insufficient Free Stock For " + WarehouseItem.Item.Code + " " + WarehouseItem.Warehouse.Name + " Location");
            }

            InternalAreas InternalAreas = new InternalAreas();
            InternalAreas.Query.Filters.Add(new Filter("Name", InternalArea));
            InternalAreas.Find();

            InternalArea InternalArea1 = InternalAreas.First;
            if (InternalArea1 == null)
            {
                throw new ApplicationException("Internal Area " + InternalArea + " Does not exist.");
            }

            // Accumulates cost across bins, so the result is the total value issued, not that of a
            // single bin.
            decimal cost_price = 0;
            decimal Remain = Quantity;
            BinItems BinItems = new BinItems();
            BinItems.Query.Filters.Add(new Filter("WarehouseItem", WarehouseItem));
            BinItems.Find();
            foreach (BinItem BinItem in BinItems)
            {
                // Same per-bin free-stock formula as the allocation path, capped at what remains
                // to issue.
                decimal Issued = Math.Min(((BinItem.ConfirmedQtyInStock + BinItem.UnconfirmedQtyInStock) - (BinItem.QuantityAllocatedBOM + BinItem.QuantityAllocatedSOP + BinItem.QuantityAllocatedStock + BinItem.QuantityReserved)), Remain);

                if (Issued > 0)
                {
                    StockInternalGoodsOutMovementActivity StockInternalGoodsOutMovementActivity = new StockInternalGoodsOutMovementActivity();
                    Application.AllowableWarnings.Add(StockInternalGoodsOutMovementActivity, typeof(StockItemHoldingBelowMinimumLevelException));
                    Application.AllowableWarnings.Add(StockInternalGoodsOutMovementActivity, typeof(StockItemHoldingBelowReorderLevelException));
                    StockInternalGoodsOutMovementActivity.StockItem = WarehouseItem.Item;
                    StockInternalGoodsOutMovementActivity.Location = BinItem;
                    StockInternalGoodsOutMovementActivity.Recipient = InternalArea1;
                    StockInternalGoodsOutMovementActivity.Reference = Reference;
                    StockInternalGoodsOutMovementActivity.SecondReference = SecondReference;
                    StockInternalGoodsOutMovementActivity.ActivityDate = Clock.Today;
                    StockInternalGoodsOutMovementActivity.Quantity = Issued;
                    StockInternalGoodsOutMovementActivity.Update();

                    // CostValue is read after Update, when the posted goods-out carries its cost.
                    cost_price += StockInternalGoodsOutMovementActivity.CostValue;

                    Application.AllowableWarnings.DeleteAll(StockInternalGoodsOutMovementActivity);

                    Remain -= Issued;
                }

                if (Remain == 0)
                {
                    break;
                }
            }

            // Returns 0 when no bin had positive free stock, which can only happen when Quantity
            // itself is 0 or less, since the earlier check would otherwise have thrown.
            return cost_price;
        }
    }
}
