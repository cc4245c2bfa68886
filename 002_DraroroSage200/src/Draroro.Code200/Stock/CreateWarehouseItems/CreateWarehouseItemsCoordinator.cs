/*
 * Builds a list of stock items and adds each one to a single warehouse, with reorder, minimum and
 * maximum levels and a progress display. Items come from every stock item, from one product group,
 * or from a file of item codes with optional per-row levels. A file is parsed row by row,
 * duplicate codes are merged or rejected, and the codes are resolved to stock item keys. Items is
 * only filled when the file produced no errors. Execute then walks Items and uses the constructor
 * levels wherever an item has none of its own, so a load method has to be called before Process.
 */
using NLog;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.Common.Expressions;
using Sage.ObjectStore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Draroro.Sage200.Coordinators.SystemManager;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Misc;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.Stock
{
    public class CreateWarehouseItemsCoordinator : ProgressCoordinator
    {
        /// <summary>
        /// If the first field of row 1, lowercased, matches one of these, that row is skipped as a
        /// header; for example "ItemCode" becomes "itemcode" and matches, but "Item Code" does not.
        /// </summary>
        private static readonly string[] HeaderCodes =
        {
            "item",
            "code",
            "itemcode",
            "stockitem",
            "stockitemcode",
            "product",
            "productcode",
            "part"
        };

        /// <summary>
        /// Up to this many codes are sent as one IN filter; above it, every stock item is loaded
        /// and matched in memory.
        /// </summary>
        private const int ChunkSize = 2000;

        /// <summary>
        /// Warehouse and default levels are fixed at construction and used for any item whose own
        /// level is null.
        /// </summary>
        private readonly DbKey warehouse;
        private readonly decimal reorderLevel;
        private readonly decimal minimumLevel;
        private readonly decimal maximumLevel;

        public List<Item> Items { get; private set; } = new List<Item>();

        public CreateWarehouseItemsCoordinator(
            DbKey Warehouse,
            decimal ReorderLevel,
            decimal MinimumLevel,
            decimal MaximumLevel)
        {
            warehouse = Warehouse;
            reorderLevel = ReorderLevel;
            minimumLevel = MinimumLevel;
            maximumLevel = MaximumLevel;
        }

        protected override string Title => "Create warehouse items";

        /// <summary>
        /// Both counters are reset at the start of each Execute.
        /// </summary>
        public int Added { get; private set; }
        public int AlreadyInWarehouse { get; private set; }

        public string Summary
        {
            get
            {
                // For example, 5 added, 2 present and 1 error gives "Added 5, 2 already held this
                // warehouse, 1 item(s) not processed".
                string summary = $"Added {Added}, {AlreadyInWarehouse} already held this warehouse";

                if (Errors.Count > 0)
                {
                    summary += $", {Errors.Count} item(s) not processed";
                }

                return summary;
            }
        }

        public void LoadAllItems()
        {
            LoadItems(null);
        }

        public void LoadProductGroup(ProductGroup ProductGroup)
        {
            if (ProductGroup == null)
            {
                throw new ArgumentNullException("Product group must be supplied");
            }

            LoadItems(ProductGroup);
        }

        /// <summary>
        /// Resets Errors and Items, then takes every stock item or only those in the group. Levels
        /// stay null, so all of them come from the screen values.
        /// </summary>
        private void LoadItems(ProductGroup ProductGroup)
        {
            Errors = new List<GenericError>();
            Items = new List<Item>();

            // Load the requested items
            StockItems stockItems = new StockItems();
            if (ProductGroup != null)
            {
                stockItems.Query.Filters.Add(new Filter("ProductGroup", ProductGroup));
            }

            stockItems.Find();

            foreach (StockItem I in stockItems)
            {
                Items.Add(new Item()
                {
                    Code = I.Code,
                    StockItem = I.Item
                });
            }
        }

        /// <summary>
        /// Collects errors in a local list and publishes it as Errors, so callers see parse and
        /// lookup failures together.
        /// </summary>
        public void LoadFile(string Filename)
        {
            var errors = new List<GenericError>();
            Errors = errors;

            // Build the item list
            Items = new List<Item>();
            List<Item> items = ParseFile(Filename, errors);

            // Fail if there were no items
            if (errors.Count == 0 && items.Count == 0)
            {
                errors.Add(new GenericError(Path.GetFileName(Filename ?? ""), "No items were found"));
            }

            // Resolve the codes to stock items
            ResolveStockItems(items, errors);

            // Sort the errors by line
            Errors = errors.OrderBy(e => LineFromReference(e.Reference)).ToList();

            // Only use the items if there were no errors
            if (errors.Count == 0)
            {
                // With any error, Items stays the empty list set above, so a partly valid file is
                // never processed.
                Items = items;
            }
        }

        /// <summary>
        /// A reference that does not start with "Row " maps to 0. Because OrderBy is stable, errors
        /// with equal keys keep the order they were added.
        /// </summary>
        private static int LineFromReference(string Reference)
        {
            string Text = Reference ?? "";

            if (Text.StartsWith("Row "))
            {
                int line;
                if (int.TryParse(Reference.Substring(5), out line))
                {
                    return line;
                }
            }

            // No line (for example zero rows) - report above all file level errors
            return 0;
        }

        /// <summary>
        /// Errors are appended to the caller's list. Row numbers come from the keys returned by
        /// ReadRecords.
        /// </summary>
        public static List<Item> ParseFile(string Filename, List<GenericError> Errors)
        {
            // Parse the file
            List<Item> items = new List<Item>();

            // Track the first row for each distinct code so that duplicates are
            // handled up front rather than failed a row at a time within the transaction
            var byCode = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);

            foreach (var pair in ImportAnalysisCodeValuesCoordinator.ReadRecords(Filename, Errors))
            {
                int Row = pair.Key;
                var Fields = pair.Value;
                string Reference = $"Row {Row}";

                // Skip empty lines and a header row at the top of the file, but
                // fail extra columns
                if (Fields.All(c => c.Length == 0))
                {
                    continue;
                }

                string Code = Fields[0];
                // Header detection only applies to row 1, so the same word further down is treated
                // as an item code.
                if (Row == 1 && HeaderCodes.Contains(Code.ToLowerInvariant()))
                {
                    continue;
                }

                if (Code.Length == 0)
                {
                    Errors.Add(new GenericError(Reference, "Item code is empty"));
                    continue;
                }

                // Up to four columns are accepted: code, reorder, minimum and maximum.
                if (Fields.Count > 4)
                {
                    Errors.Add(new GenericError(Reference, $"Found {Fields.Count} columns, only 4 expected"));
                    continue;
                }

                // Reorder, minimum and maximum default to those on the screen
                bool ok = true;

                // All three ParseLevel calls run even after one fails, so every bad level on the
                // row is reported before the row is dropped.
                Item Item = new Item()
                {
                    Line = Row,
                    Code = Code,
                    ReorderLevel = ParseLevel(Fields, 1, "Reorder", Reference, Errors, ref ok),
                    MinimumLevel = ParseLevel(Fields, 2, "Minimum", Reference, Errors, ref ok),
                    MaximumLevel = ParseLevel(Fields, 3, "Maximum", Reference, Errors, ref ok)
                };

                if (!ok)
                {
                    continue;
                }

                // Matching ignores case. If row 3 is "ABC,5" and row 7 is "abc,5", row 7 is
                // skipped silently; if row 7 is "abc,6", it is reported against row 3. A blank
                // level (null) and an explicit level never count as equal.
                if (byCode.TryGetValue(Code, out Item First))
                {
                    // Duplicates with identical levels are harmless, anything else is a conflict
                    if (First.ReorderLevel == Item.ReorderLevel &&
                        First.MinimumLevel == Item.MinimumLevel &&
                        First.MaximumLevel == Item.MaximumLevel)
                    {
                        continue;
                    }

                    Errors.Add(new GenericError(Reference, $"Item code {Code} appears on row {First.Line} with different levels"));
                    continue;
                }

                byCode.Add(Code, Item);

                items.Add(Item);
            }

            return items;
        }

        /// <summary>
        /// A blank or missing column returns null with OK unchanged. Parsing uses the invariant
        /// culture, so "2.5" gives 2.5. A negative value such as "-1" fails like text does.
        /// </summary>
        private static decimal? ParseLevel(List<string> Row, int Index, string Name, string Reference, List<GenericError> Errors, ref bool OK)
        {
            string Text = Index < Row.Count ? Row[Index] : "";

            if (Text.Length == 0)
            {
                // Omitted or blank - use the screen level
                return null;
            }

            if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var Value) &&
                Value >= 0)
            {
                return Value;
            }

            Errors.Add(new GenericError(Reference, $"{Name} level is {Text}, not a valid number"));
            OK = false;

            return null;
        }

        private static void ResolveStockItems(List<Item> Items, List<GenericError> Errors)
        {
            if (Items.Count == 0)
            {
                return;
            }

            // Keys ignore case, in line with the duplicate check in ParseFile.
            var byCode = new Dictionary<string, DbKey>(StringComparer.OrdinalIgnoreCase);

            // Filter on the codes unless there are too many for one query, then load every item
            StockItems stockItems = new StockItems();
            if (Items.Count <= ChunkSize)
            {
                stockItems.Query.Filters.Add(
                    InFilter.CreateNew("[Item!1].Code",
                        InOperator.In,
                        Items.Select(r => (object)r.Code).ToArray()));
            }

            stockItems.Find();

            // Trailing padding on the stored codes is ignored when matching
            foreach (StockItem I in stockItems)
            {
                string Code = (I.Code ?? "").TrimEnd();
                // When several stored codes trim to the same text, the first one found is kept.
                if (!byCode.ContainsKey(Code))
                {
                    byCode.Add(Code, I.Item);
                }
            }

            foreach (Item Item in Items)
            {
                // A file code that matches no stored code gets an error for its row and keeps a
                // default StockItem.
                if (byCode.TryGetValue(Item.Code, out DbKey Key))
                {
                    Item.StockItem = Key;
                }
                else
                {
                    Errors.Add(new GenericError($"Row {Item.Line}", $"Item {Item.Code} not found"));
                }
            }
        }

        public List<GenericError> Process()
        {
            Run();

            return Errors;
        }

        /// <summary>
        /// Errors and counters are reset here, so load errors are replaced by processing errors
        /// once the run starts.
        /// </summary>
        protected override void Execute()
        {
            Errors = new List<GenericError>();
            Added = 0;
            AlreadyInWarehouse = 0;

            int Position = 0;
            int Total = Items.Count;
            ProgressScope ProgressScope = CreateScope();

            try
            {
                ProgressScope.Show(Total, "Creating warehouse items");

                foreach (Item Item in Items)
                {
                    // The cancellation check comes before the increment, so Position counts only
                    // items already handled when it is called.
                    ThrowIfCancelled(Position, Total);
                    ProgressScope.Increment();
                    ProgressScope.Pump();
                    Position++;

                    try
                    {
                        // A true result counts as added and false as already in the warehouse. A
                        // null level on the item falls back to the screen value, for example
                        // ReorderLevel null with a screen value of 10 uses 10.
                        if (Helpers.Stock.AddStockItemToWarehouse(
                                Item.StockItem,
                                warehouse,
                                Item.ReorderLevel ?? reorderLevel,
                                Item.MinimumLevel ?? minimumLevel,
                                Item.MaximumLevel ?? maximumLevel))
                        {
                            Added++;
                        }
                        else
                        {
                            AlreadyInWarehouse++;
                        }
                    }
                    catch (Exception Exception)
                    {
                        // The error is keyed by item code rather than row, and the loop goes on
                        // with the next item, so one failure does not stop the run.
                        Errors.Add(new GenericError(Item.Code, Exception.Message));
                    }
                }
            }
            finally
            {
                // Disposed in finally, so the progress display is closed even when cancellation or
                // another exception escapes the loop.
                ProgressScope?.Dispose();
            }
        }

        /// <summary>
        /// Line is the file row number and is 0 for items taken from LoadItems. A null level means
        /// the screen value is used.
        /// </summary>
        public class Item
        {
            public int Line;
            public string Code;
            public DbKey StockItem;
            public decimal? ReorderLevel;
            public decimal? MinimumLevel;
            public decimal? MaximumLevel;
        }
    }
}
