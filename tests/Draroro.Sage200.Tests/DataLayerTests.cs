using System;
using System.Linq;
using Draroro.Sage200.Views;
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's records round-trip through its own classes in a company file.</summary>
    public class DataLayerTests
    {
        [Fact]
        public void Transfer_numbers_are_taken_in_turn()
        {
            using (new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.NextTransferNumber = 41;
                settings.Update();

                Assert.Equal("41", settings.GetNextTransferNumber());
                Assert.Equal("42", QUAVONEXSettings.Fetch().GetNextTransferNumber());
            }
        }

        [Fact]
        public void Job_bag_lists_its_items_in_sequence_and_deletes_with_them()
        {
            using (new Company())
            {
                QUAVONEXJobBag bag = new QUAVONEXJobBag { Name = "Nightly", EmailAddresses = "ops@example.com" };
                bag.Update();
                new QUAVONEXJobBagItem { QUAVONEXJobBagDbKey = bag.QUAVONEXJobBag, Sequence = 2, ClassName = "Jobs.Second", AssemblyFile = "Jobs.dll", Enabled = true }.Update();
                new QUAVONEXJobBagItem { QUAVONEXJobBagDbKey = bag.QUAVONEXJobBag, Sequence = 1, ClassName = "Jobs.First", AssemblyFile = "Jobs.dll", Enabled = true }.Update();

                QUAVONEXJobBag found = QUAVONEXJobBags.FetchByName("Nightly");
                Assert.Equal(new[] { "First", "Second" }, found.FetchItems().Cast<QUAVONEXJobBagItem>().Select(i => i.FunctionName));

                found.DeleteWithChildren();
                Assert.Null(QUAVONEXJobBags.FetchByName("Nightly"));
                QUAVONEXJobBagItems left = new QUAVONEXJobBagItems();
                left.Find();
                Assert.True(left.IsEmpty);
            }
        }

        [Fact]
        public void Email_queue_pops_the_oldest_unprocessed_email()
        {
            using (new Company())
            {
                QUAVONEXEmailQueues.Push(new Email(new[] { "a@example.com" }, "first", "body", new string[0]));
                QUAVONEXEmailQueues.Push(new Email(new[] { "b@example.com" }, "second", "body", new string[0]));

                QUAVONEXEmailQueue first = QUAVONEXEmailQueues.Pop();
                QUAVONEXEmailQueue second = QUAVONEXEmailQueues.Pop();

                Assert.Contains("first", first.EmailObject);
                Assert.Contains("second", second.EmailObject);
                Assert.NotEqual(DateTime.MinValue, first.Processed);
                Assert.Null(QUAVONEXEmailQueues.Pop());
            }
        }

        [Fact]
        public void Entity_log_entry_is_kept_against_its_entity()
        {
            using (new Company())
            {
                QUAVONEXEntityLogs.CreateEntry("SOP", "SOPOrderReturn", new Sage.Common.Data.DbKey(1234), "Despatched");

                QUAVONEXEntityLogs logs = new QUAVONEXEntityLogs();
                logs.Query.Filters.Add(new Filter(PersistentQUAVONEXEntityLog.FIELD_ENTITYKEY, 1234L));
                logs.Find();
                Assert.Equal("SOPOrderReturn", logs.First.Entity);
                Assert.Equal("Despatched", logs.First.Message);
            }
        }

        [Fact]
        public void Stock_transfer_moves_its_items_and_completes()
        {
            using (new Company())
            {
                StockItem item = new StockItem { Code = "WIDGET", Name = "Widget" };
                item.Update();
                Warehouse from = new Warehouse { Name = "Home" }, to = new Warehouse { Name = "Shop" };
                from.Update();
                to.Update();
                BinItem source = item.AddLocation("A1", from), destination = item.AddLocation("B1", to);
                source.ConfirmedQtyInStock = 10;
                source.Update();

                QUAVONEXStockTransfer transfer = new QUAVONEXStockTransfer { TransferNumber = "T1", Reference2 = "Restock", TransferDate = DateTime.Today, SourceLocation = from, DestinationLocation = to };
                transfer.Update();
                new QUAVONEXStockTransferItem { QUAVONEXStockTransfer = transfer, StockItem = item, SourceBinItem = source, DestinationBinItem = destination, Quantity = 4 }.Update();

                transfer.Transfer();

                Assert.Equal(6m, ReadBin(source).ConfirmedQtyInStock);
                Assert.Equal(4m, ReadBin(destination).ConfirmedQtyInStock);
                QUAVONEXStockTransfers transfers = new QUAVONEXStockTransfers();
                transfers.Find();
                Assert.Equal((int)StockTransferStatusEnum.Complete, transfers.First.TransferStatus);
                Assert.Single(transfers.First.QUAVONEXStockTransferItems.Cast<QUAVONEXStockTransferItem>());
            }
        }

        private static BinItem ReadBin(BinItem bin)
        {
            BinItem read = new BinItem();
            read.Read(bin.BinItem);
            return read;
        }

        [Fact]
        public void Analysis_code_links_are_found_by_code_and_value()
        {
            using (new Company())
            {
                new QUAVONEXAnalysisCodeLink { AnalysisCodeKey = 7, ParentAnalysisCodeKey = 3 }.Update();
                new QUAVONEXAnalysisCodeValueLink { AnalysisCodeValueKey = 70, ParentAnalysisCodeValueKey = 30, ExtendedDescription = "North region" }.Update();

                Assert.Equal(3, QUAVONEXAnalysisCodeLinks.FetchForCode(7).ParentAnalysisCodeKey);
                Assert.Equal("North region", QUAVONEXAnalysisCodeValueLinks.FetchForValue(70).ExtendedDescription);
                Assert.Null(QUAVONEXAnalysisCodeLinks.FetchForCode(8));
            }
        }

        [Fact]
        public void Analysis_code_filters_match_an_entity_by_value_or_in_list()
        {
            using (new Company())
            {
                new QUAVONEXAnalysisCodeFilter { EntityDbKey = 100, EntityType = "Rule", ClassDbKey = (int)AnalysisCodeMappingFriendlyClassNameEnum.Customer, SlotIndex = 1, Value = "NORTH" }.Update();
                QUAVONEXAnalysisCodeFilter inList = new QUAVONEXAnalysisCodeFilter { EntityDbKey = 200, EntityType = "Rule", ClassDbKey = (int)AnalysisCodeMappingFriendlyClassNameEnum.Customer, SlotIndex = 1, Value = "" };
                inList.Update();
                new QUAVONEXAnalysisCodeInFilter { QUAVONEXAnalysisCodeFilter = inList, Value = "SOUTH" }.Update();
                new QUAVONEXAnalysisCodeInFilter { QUAVONEXAnalysisCodeFilter = inList, Value = "WEST" }.Update();

                Assert.Equal(200L, (long)QUAVONEXAnalysisCodeFilters.FindMatch(new { AnalysisCode1 = "WEST" }, "Rule", AnalysisCodeMappingFriendlyClassNameEnum.Customer));
                Assert.Equal(100L, (long)QUAVONEXAnalysisCodeFilters.FindMatch(new { AnalysisCode1 = "NORTH" }, "Rule", AnalysisCodeMappingFriendlyClassNameEnum.Customer));
                Assert.Null(QUAVONEXAnalysisCodeFilters.FindMatch(new { AnalysisCode1 = "EAST" }, "Rule", AnalysisCodeMappingFriendlyClassNameEnum.Customer));
            }
        }

        [Fact]
        public void Reserve_stock_view_reads_each_reservation_line_with_its_header()
        {
            using (Company company = new Company())
            {
                new ObbezoReserveStockViews().Find();
                company.Sql("INSERT INTO ObbezoReserveStock (ObbezoReserveStockID, ReserveNumber, Status) VALUES (1, 'R0001', 1);"
                    + "INSERT INTO ObbezoReserveStockLine (ObbezoReserveStockLineID, ObbezoReserveStockID, ItemCode, Quantity) VALUES (10, 1, 'WIDGET', 5), (11, 1, 'GADGET', 2.5);");

                ObbezoReserveStockViews views = new ObbezoReserveStockViews();
                views.Query.Filters.Add(new Filter(ObbezoReserveStockView.FIELD_ITEMCODE, "GADGET"));
                views.Find();

                Assert.Equal(1, views.Count);
                Assert.Equal("R0001", views.First.ReserveNumber);
                Assert.Equal(2.5m, views.First.Quantity);
            }
        }

        [Fact]
        public void Bom_component_view_joins_component_items_under_their_aliases()
        {
            using (Company company = new Company())
            {
                new BOMComponentLineViews().Find();
                company.Sql("INSERT INTO BomRecord (BomRecordID, Reference) VALUES (1, 'KIT');"
                    + "INSERT INTO BOM (BomRecordID, ItemID) VALUES (1, 50);"
                    + "INSERT INTO BomItem (ItemID) VALUES (50), (60);"
                    + "INSERT INTO BomComponentLine (BomComponentLineID, BomRecordID, StockCode, StockLink, Quantity, IsAlternative, DeletedFlag) VALUES (5, 1, 'SCREW', 60, 4, 0, 0), (6, 1, 'ALT', 60, 1, 1, 0), (7, 1, 'GONE', 60, 1, 0, 1);");

                BOMComponentLineViews views = new BOMComponentLineViews();
                views.Find();

                Assert.Equal(1, views.Count);
                Assert.Equal("KIT", views.First.BOMCode);
                Assert.Equal("SCREW", views.First.Code);
                Assert.Equal(50L, (long)views.First.BomItemID);
                Assert.Equal(60L, (long)views.First.ComponentItemID);
            }
        }

        [Fact]
        public void Kit_component_usage_view_names_the_kit_that_uses_the_component()
        {
            using (Company company = new Company())
            {
                new ObbezoKitComponentUsageViews().Find();
                company.Sql("INSERT INTO StockItem (ItemID, Code) VALUES (50, 'KIT'), (60, 'SCREW');"
                    + "INSERT INTO ObbezoKitTemplate (ObbezoKitTemplateID, ItemID) VALUES (1, 50);"
                    + "INSERT INTO ObbezoKitTemplateLine (ObbezoKitTemplateID, ItemID) VALUES (1, 60);");

                ObbezoKitComponentUsageViews views = new ObbezoKitComponentUsageViews();
                views.Find();

                Assert.Equal("SCREW", views.First.ComponentCode);
                Assert.Equal("KIT", views.First.KitCode);
                Assert.Equal(50L, (long)views.First.KitItemID);
            }
        }

        [Fact]
        public void Boxes_view_reads_the_despatch_receipt_of_each_box()
        {
            using (Company company = new Company())
            {
                new ObbezoBoxDespatchReceiptViews().Find();
                new ObbezoBoxesViews().Find();
                company.Sql("INSERT INTO ObbezoWABBox (ObbezoWABBoxID, IdentificationNo) VALUES (1, 'BOX1');"
                    + "INSERT INTO ObbezoWABBoxDespatchReceipt (ObbezoWABBoxDespatchReceiptID, ObbezoWABBoxID, SOPDespatchReceiptID) VALUES (7, 1, 900);");

                ObbezoBoxesViews views = new ObbezoBoxesViews();
                views.Find();

                Assert.Equal("BOX1", views.First.IdentificationNo);
                Assert.Equal(900L, (long)views.First.SOPDespatchReceiptID);
            }
        }

        [Fact]
        public void Linked_transaction_types_are_checked_once()
        {
            using (Company company = new Company())
            {
                new TLTDSOPLinkedTransaction { SOPOrderReturn = 1, LinkedTransaction = 900 }.Update();
                new TLTDSOPLinkedTransaction { SOPOrderReturn = 1, LinkedTransaction = 901 }.Update();
                new SLLinkedTransactionTypeViews().Find();
                company.Sql("UPDATE TLTDSOPLinkedTransaction SET SLPostedCustomerTranID = LinkedTransactionID;"
                    + "INSERT INTO SLPostedCustomerTran (SLPostedCustomerTranID, SYSTraderTranTypeID) VALUES (900, "
                    + (int)Sage.Accounting.TradeLedger.TradingAccountEntryTypeEnum.tatReceipt + "), (901, "
                    + (int)Sage.Accounting.TradeLedger.TradingAccountEntryTypeEnum.tatPayment + ");");

                TLTDSOPLinkedTransactions.CheckTypes();

                TLTDSOPLinkedTransactions links = new TLTDSOPLinkedTransactions();
                links.Find();
                Assert.Equal(new[] { (long)LinkedTransactionTypeEnum.Receipt, (long)LinkedTransactionTypeEnum.Payment }, links.Cast<TLTDSOPLinkedTransaction>().Select(l => l.LinkedTransactionTypeDbKey));
                Assert.True(QUAVONEXSettings.Fetch().LinkedTransTypesUpdated);
            }
        }
    }
}
