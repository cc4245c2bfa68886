using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Stock;
using Draroro.Sage200.API.Models.Stock;
using Draroro.Sage200.Helpers;

namespace Draroro.Sage200.API.Coordinators
{
    /// <summary>
    /// Reads and mutates stock levels and locations. All quantity writes go through
    /// <see cref="Draroro.Sage200.Helpers.Stock"/> so the transaction/ledger behaviour
    /// matches Sage's own desktop operations.
    /// </summary>
    public static class StockCoordinator
    {
        /// <summary>
        /// Returns the per-warehouse levels for an item. Deliberately read from the
        /// <see cref="StockItem"/> rather than a WarehouseItems collection query: that
        /// collection's fetch of the Warehouse relation is lazy, so its Warehouse filter
        /// silently matches nothing (it returns 0 rows even when holdings exist).
        /// </summary>
        public static List<WarehouseLevel> Levels(StockItem item)
        {
            var levels = new List<WarehouseLevel>();
            foreach (WarehouseItem level in item.Warehouses)
            {
                levels.Add(new WarehouseLevel(level));
            }

            return levels.OrderBy(l => l.Warehouse, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static AdjustmentResult Adjust(StockItem item, AdjustmentRequest request)
        {
            if (request == null)
            {
                throw ApiException.BadRequest("An adjustment request body is required.");
            }
            if (request.Quantity <= 0)
            {
                throw ApiException.BadRequest("Quantity must be greater than zero.");
            }
            if (string.IsNullOrWhiteSpace(request.Reference))
            {
                throw ApiException.BadRequest("Reference is required for stock adjustments.");
            }
            // Traceable stock carries serial/batch numbers that this v1 endpoint can't
            // supply, so it's rejected up front rather than failing mid-transaction.
            if (item.IsItemTraceable)
            {
                throw ApiException.Conflict("Stock item '" + item.Code + "' is traceable; adjustments against serial or batch numbers aren't supported by this endpoint.");
            }

            var warehouse = Resolve.Warehouse(request.Warehouse);
            var date = request.Date ?? DateTime.MinValue;

            var result = new AdjustmentResult
            {
                ItemCode = item.Code,
                Type = request.Type.ToString(),
                Warehouse = warehouse.Name,
                Quantity = request.Quantity,
                Reference = request.Reference,
                CostPrice = request.CostPrice,
            };

            switch (request.Type)
            {
                case AdjustmentType.GoodsIn:
                    var goodsInLevel = Resolve.WarehouseItem(warehouse, item);
                    result.CostPrice = Draroro.Sage200.Helpers.Stock.AddStock(
                        goodsInLevel,
                        request.Reference,
                        request.SecondReference ?? "",
                        request.Quantity,
                        request.CostPrice,
                        date);
                    break;

                case AdjustmentType.WriteOff:
                    var writeOffLevel = Resolve.WarehouseItem(warehouse, item);

                    // Mirror Sage's availability check: taking more than is free is
                    // refused unless the product group allows negative item levels.
                    var available = writeOffLevel.ConfirmedQtyInStock
                        - writeOffLevel.QuantityAllocatedSOP
                        - writeOffLevel.QuantityAllocatedStock
                        - writeOffLevel.QuantityAllocatedBOM
                        - writeOffLevel.QuantityReserved;
                    if (request.Quantity > available && !item.ProductGroup.CanItemLevelsGoNegative)
                    {
                        throw new ApiException(System.Net.HttpStatusCode.Conflict,
                            string.Format("Only {0} of item '{1}' is available in warehouse '{2}', which is fewer than the {3} requested. Receive stock first, or use a product group that allows negative item levels.",
                                available,
                                item.Code,
                                warehouse.Name,
                                request.Quantity));
                    }

                    var category = Resolve.WriteOffCategory(request.WriteOffCategory);
                    // The write-off runs inside its own transaction, which is committed
                    // once the adjustment has been posted.
                    using (var trans = new Sage.ObjectStore.PersistentObjectTransaction())
                    {
                        result.CostPrice = Draroro.Sage200.Helpers.Stock.StockWriteOff(
                            writeOffLevel,
                            request.Quantity,
                            request.Reference,
                            request.SecondReference,
                            category,
                            date);
                        trans.Commit();
                    }
                    break;

                case AdjustmentType.Transfer:
                    var toWarehouse = Resolve.Warehouse(request.ToWarehouse);
                    if (toWarehouse.Name == warehouse.Name)
                    {
                        throw ApiException.BadRequest("The source and destination warehouses must be different for a transfer.");
                    }

                    // A transfer into a warehouse the item has no holding in creates the
                    // holding (and a default "Main" bin) on demand, like the desktop.
                    var sourceLevel = Resolve.WarehouseItem(warehouse, item);
                    var sourceAvailable = sourceLevel.ConfirmedQtyInStock
                        - sourceLevel.QuantityAllocatedSOP
                        - sourceLevel.QuantityAllocatedStock
                        - sourceLevel.QuantityAllocatedBOM
                        - sourceLevel.QuantityReserved;
                    if (request.Quantity > sourceAvailable)
                    {
                        throw new ApiException(System.Net.HttpStatusCode.Conflict,
                            string.Format("Only {0} of item '{1}' is available in warehouse '{2}', which is fewer than the {3} requested to transfer.",
                                sourceAvailable,
                                item.Code,
                                warehouse.Name,
                                request.Quantity));
                    }

                    var source = sourceLevel.Bins.First;
                    if (source == null)
                    {
                        throw ApiException.Conflict("Stock item '" + item.Code + "' has no bin in warehouse '" + warehouse.Name + "'.");
                    }

                    BinItem destination = null;
                    foreach (WarehouseItem level in item.Warehouses)
                    {
                        if (level.Warehouse.Name == toWarehouse.Name)
                        {
                            destination = level.Bins.First;
                        }
                    }

                    // Item.AddLocation -> Bin.Create creates the WarehouseItem holding
                    // (if needed) and the BinItem itself; no explicit save is required.
                    if (destination == null)
                    {
                        destination = item.AddLocation("Main", toWarehouse);
                        result.LocationCreated = true;
                    }

                    Draroro.Sage200.Helpers.Stock.TransferStock(
                        request.Date ?? DateTime.Today,
                        request.Reference,
                        request.SecondReference ?? "",
                        source,
                        destination,
                        request.Quantity,
                        (TraceableItem)null);

                    result.ToWarehouse = toWarehouse.Name;
                    break;

                default:
                    throw ApiException.BadRequest("Unknown adjustment type '" + request.Type + "'.");
            }

            // Re-read the item fresh so the returned levels reflect the write.
            result.Levels = StockCoordinator.Levels(Resolve.StockItem(item.Code));
            return result;
        }
    }
}
