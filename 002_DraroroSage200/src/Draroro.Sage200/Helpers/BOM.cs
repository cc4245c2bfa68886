/*
 * Reserves, allocates and builds a quantity of an item from its latest active bill of materials,
 * limited to one warehouse. An allocation coordinator reserves and allocates first, then hands its
 * allocation and allocation number to a build coordinator. The allocation is marked completed once
 * the build finishes.
 */
using Sage.Manufacturing.BusinessObjects.BillOfMaterials;
using Sage.Manufacturing.BusinessObjects.BillOfMaterials.Factories;
using Sage.Manufacturing.BusinessObjects.Stock.Factories;

namespace Draroro.Sage200.Helpers
{
    public class BOM
    {
        public static void AllocateAndBuild(Sage.Accounting.Stock.WarehouseItem WarehouseItem, decimal Quantity)
        {
            var allocationCoordinator = AllocationCoordinatorFactory.Factory.CreateNew();

            var activeBomRecord = BomRecordFactory.Factory.FetchLatestActive(WarehouseItem.Item.Code);

            var bomAllocationTask = BomProcessingTaskFactory.Factory.CreateNew();
            bomAllocationTask.BomRecord = activeBomRecord;
            bomAllocationTask.Quantity = Quantity;

            allocationCoordinator.Tasks.Add(bomAllocationTask);

            // Clearing the list and adding back only the matching warehouse limits allocation to
            // the item's own warehouse. If no warehouse matches, the list stays empty.
            allocationCoordinator.Options.Warehouses.Clear();

            foreach (Sage.Manufacturing.BusinessObjects.Stock.MseWarehouse warehouse in Sage.Manufacturing.BusinessObjects.Stock.Factories.MseWarehouseCollectionFactory.Factory.CreateNew())
            {
                if (warehouse.WarehouseDbKey == WarehouseItem.WarehouseDbKey)
                {
                    allocationCoordinator.Options.Warehouses.Add(warehouse);
                    break;
                }
            }

            allocationCoordinator.Reserve();

            allocationCoordinator.Allocate();

            var buildCoordinator = BomBuildCoordinatorFactory.Factory.CreateNew();

            buildCoordinator.BomAllocation = allocationCoordinator.BomAllocation;
            // The build reuses the allocation number as its build number.
            buildCoordinator.BuildNumber = allocationCoordinator.BomAllocation.AllocationNumber;

            buildCoordinator.Prepare();
            buildCoordinator.Build();

            // The status changes only after Build returns, and Update saves it.
            allocationCoordinator.BomAllocation.BomAllocationStatus = BomAllocationStatus.Completed;
            allocationCoordinator.BomAllocation.Update();
        }
    }
}
