using System;
using System.Linq;
using Sage.Accounting.Stock;
using Xunit;

namespace Draroro.Sage200.Tests
{
    public class StockTests
    {
        private static Warehouse NewWarehouse(string name)
        {
            var warehouse = new Warehouse { Name = name };
            warehouse.Update();
            return warehouse;
        }

        private static StockItem NewItem(string code, bool negative = false)
        {
            var group = new ProductGroup { Code = "G" + code, CanItemLevelsGoNegative = negative };
            group.Update();
            var item = new StockItem { Code = code, Name = code, ProductGroup = group };
            item.Update();
            return item;
        }

        private static decimal Level(StockItem item, string warehouse) =>
            item.Warehouses.Cast<WarehouseItem>().Where(w => w.Warehouse.Name == warehouse).Sum(w => w.ConfirmedQtyInStock);

        [Fact]
        public void StockHelper_GoodsIn_WriteOff_Transfer_And_Levels()
        {
            using (new Company())
            {
                var north = NewWarehouse("North");
                var south = NewWarehouse("South");
                var item = NewItem("BOLT");
                new WriteOffCategory { Name = "Damaged" }.Update();

                Helpers.Stock.AddStock(north, item, "GRN1", "", 10, 2m, default);
                var holding = item.Warehouses.Cast<WarehouseItem>().Single();
                Assert.Equal(10, holding.ConfirmedQtyInStock);

                Assert.Equal(2m, Helpers.Stock.StockWriteOff(holding, 3, "WO1"));
                Assert.Equal(7, Level(item, "North"));
                using (new Sage.ObjectStore.PersistentObjectTransaction())
                    Assert.Throws<ApplicationException>(() => Helpers.Stock.StockWriteOff(holding, 8, "WO2"));

                var to = item.AddLocation("Main", south);
                Helpers.Stock.TransferStock(DateTime.Today, "TR1", "", holding.Bins.First, to, 4, null);
                Assert.Equal(3, Level(item, "North"));
                Assert.Equal(4, Level(item, "South"));
            }
        }
    }
}
