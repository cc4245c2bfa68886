using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.Models;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's support screens and pieces: reports, logs, options, progress, error list.</summary>
    public class SupportTests
    {
        /// <summary>
        /// Finds the method by name alone, so an overloaded name throws AmbiguousMatchException. A
        /// throwing method arrives wrapped in TargetInvocationException, not as its own exception
        /// type.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        [Fact]
        public void Report_printer_finds_a_keyed_report_and_exports_it_with_the_criteria_last_set()
        {
            using (Company company = new Company())
            {
                Directory.CreateDirectory(Path.Combine(company.Folder, "Reports"));
                File.WriteAllText(Path.Combine(company.Folder, "Reports", "Aged.report"), "<Report />");
                // The key's leading "@" is dropped and ".report" appended, giving "Aged.report".
                // The file is written first so the lookup has something to find.
                string file = ReportPrinter.GetReportFileNameFromKey("@Aged");
                string pdf = Path.Combine(company.Folder, "aged.pdf");

                var printer = new ReportPrinter(file, new Sage.Accounting.Reporting.Criteria { new Sage.Accounting.Reporting.Criterion { Name = "Customer", Values = new[] { "A", "B" } } });
                // The constructor's Customer criterion must be gone from the export, so
                // SetCriteria replaces the earlier criteria instead of adding to them.
                printer.SetCriteria(new Sage.Accounting.Reporting.Criteria { new Sage.Accounting.Reporting.Criterion { Name = "Region", Values = "North" } });
                printer.Export(pdf);

                string written = File.ReadAllText(pdf);
                Assert.Equal("Aged.report", file);
                Assert.Contains("Region: North", written);
                Assert.DoesNotContain("Customer", written);
            }
        }

        [Fact]
        public void Error_list_shows_each_error_reference_as_its_code()
        {
            using (var form = new GenericErrorListForm("Errors", new List<GenericError> { new GenericError("INV10", "Could not find transaction") }))
            {
                // The list must hold exactly one row, and its first column is the reference passed
                // to GenericError.
                ListViewItem row = Field<ListView>(form, "mErrorList").Items.Cast<ListViewItem>().Single();
                Assert.Equal(new[] { "INV10", "Could not find transaction" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            }
        }

        [Fact]
        public void Purging_logs_deletes_the_dated_folders_and_legacy_files_before_the_date()
        {
            using (Company company = new Company())
            using (var form = new PurgeLogsForm())
            {
                string root = Path.Combine(company.Folder, "Logs", "Test");
                string app = Path.Combine(root, "Draroro.Sage200.Coordinator");
                // Each dated folder and legacy file has one case before the cutoff and one after
                // it, so the test shows the purge is bounded by the date.
                Directory.CreateDirectory(Path.Combine(app, "20200105"));
                Directory.CreateDirectory(Path.Combine(app, "20991231"));
                Directory.CreateDirectory(Path.Combine(root, "Legacy"));
                File.WriteAllText(Path.Combine(root, "Legacy", "2020-01-05.log"), "old");
                File.WriteAllText(Path.Combine(root, "Legacy", "2099-12-31.log"), "new");

                // Invoked by reflection, so a change to PurgeLogs' parameters only fails here, at
                // run time.
                Call(form, "PurgeLogs", root, new DateTime(2026, 1, 1), null, CancellationToken.None);

                Assert.Equal(new[] { "20991231" }, Directory.GetDirectories(app).Select(Path.GetFileName));
                Assert.Equal(new[] { "2099-12-31.log" }, Directory.GetFiles(Path.Combine(root, "Legacy")).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void Options_are_saved_to_the_settings()
        {
            using (new Company())
            {
                using (var form = new OptionsForm())
                {
                    Field<TextBox>(form, "_tbLoggingFolder").Text = "/var/log/draroro";
                    Field<TextBox>(form, "_tbSmtpServer").Text = "127.0.0.1";
                    Field<TextBox>(form, "_tbSmtpPort").Text = "2525";
                    Field<TextBox>(form, "_tbFromName").Text = "Draroro";
                    Field<TextBox>(form, "_tbFromAddress").Text = "sage@example.com";
                    Field<TextBox>(form, "_tbResultsAddress").Text = "results@example.com";
                    Call(form, "Save");
                }

                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                Assert.Equal("/var/log/draroro", settings.LoggingFolder);
                Assert.Equal("127.0.0.1", settings.EmailServer);
                // The port text is stored as a number, so 2525 is compared as an int.
                Assert.Equal(2525, settings.EmailPort);
                // Sender name and address are stored as one quoted display-name string.
                Assert.Equal("\"Draroro\" <sage@example.com>", settings.EmailSender);
                Assert.Equal("results@example.com", settings.AutomationErrorEmails);
                // A new form must split the stored sender back into its name.
                using (var again = new OptionsForm())
                    Assert.Equal("Draroro", Field<TextBox>(again, "_tbFromName").Text);
            }
        }

        [Fact]
        public void Analysis_code_options_switch_the_hierarchy_on()
        {
            using (new Company())
            using (var form = new AnalysisCodeOptionsForm())
            {
                Field<CheckBox>(form, "checkBoxEnableHierarchy").Checked = true;
                // The handler is called directly with the form as sender, as a click would.
                Call(form, "buttonOK_Click", form, EventArgs.Empty);

                Assert.True(QUAVONEXSettings.Fetch().EnableAnalysisCodeHierarchy);
            }
        }

        [Fact]
        public void Log_viewer_lists_what_is_logged_and_counts_errors()
        {
            using (var form = new LogViewerForm("Log"))
            {
                form.Attach();
                NLog.LogManager.GetLogger("SupportTests").Error("Posting failed");
                NLog.LogManager.GetLogger("SupportTests").Warn("Slow");
                // Counts are read after Detach, so they must outlast it.
                form.Detach();

                Assert.Equal(1, form.Errors);
                Assert.Equal(1, form.Warnings);
            }
        }
    
        [Fact]
        public void Building_a_bill_of_materials_uses_up_the_components_and_stocks_the_built_item()
        {
            using (new Company())
            {
                var warehouse = new Sage.Accounting.Stock.Warehouse { Name = "Main" };
                warehouse.Update();
                var kit = new Sage.Accounting.Stock.StockItem { Code = "KIT", Name = "Kit" };
                kit.Update();
                var bolt = new Sage.Accounting.Stock.StockItem { Code = "BOLT", Name = "Bolt" };
                bolt.Update();
                var kitBin = kit.AddLocation("A1", warehouse);
                var boltBin = bolt.AddLocation("B1", warehouse);
                // 10 bolts in stock. Building 3 kits at 2 bolts each uses 6, leaving 4 with
                // nothing still allocated.
                new Sage.Accounting.Stock.StockDiscoveryGoodsInMovementActivity { Location = boltBin, Quantity = 10 }.Update();
                var bom = new Sage.Manufacturing.BusinessObjects.BillOfMaterials.BomRecord { Reference = "KIT", BomStateID = 1 };
                bom.Update();
                new Sage.Manufacturing.BusinessObjects.BillOfMaterials.BomComponentLine { BomRecordDbKey = bom.BomRecordDbKey, StockCode = "BOLT", Quantity = 2 }.Update();

                Draroro.Sage200.Helpers.BOM.AllocateAndBuild(kitBin.WarehouseItem, 3);

                boltBin.Read();
                kitBin.Read();
                Assert.Equal(new[] { 4m, 0m }, new[] { boltBin.ConfirmedQtyInStock, boltBin.QuantityAllocatedStock });
                Assert.Equal(3m, kitBin.ConfirmedQtyInStock);
                // A second build of 3 needs 6 bolts but only 4 remain, so it must throw.
                Assert.Throws<InvalidOperationException>(() => Draroro.Sage200.Helpers.BOM.AllocateAndBuild(kitBin.WarehouseItem, 3));
            }
        }
    
        [Fact]
        public void Inflater_decodes_a_fixed_code_block_with_a_back_reference()
        {
            var bits = new List<int>();
            // Header fields go least significant bit first, while Huffman codes go most
            // significant bit first.
            void Field(int value, int count) { for (int i = 0; i < count; i++) bits.Add((value >> i) & 1); }
            void Code(int code, int length) { for (int i = length - 1; i >= 0; i--) bits.Add((code >> i) & 1); }
            Field(1, 1);
            Field(9, 4);                                  // last block, fixed codes
            // A fixed code for a literal below 144 is 8 bits long: the byte plus 0x30.
            foreach (char c in "ABC") Code(0x30 + c, 8);  // literals
            Code(1, 7);                                   // length 3 (symbol 257)
            Code(2, 5);                                   // distance 3 (symbol 2)
            Code(0, 7);                                   // end of block
            // Bits fill each byte from its lowest bit, and a partial last byte is rounded up. Here
            // 48 bits make 6 bytes.
            byte[] packed = new byte[(bits.Count + 7) / 8];
            for (int i = 0; i < bits.Count; i++) packed[i / 8] |= (byte)(bits[i] << (i % 8));

            var output = new MemoryStream();
            // The type is looked up by the bare name "Inflater". If it is renamed or moved into a
            // namespace, GetType returns null and this line throws.
            typeof(ReportExporter).Assembly.GetType("Inflater").GetMethod("Decompress").Invoke(null, new object[] { new MemoryStream(packed), output });

            // Length 3 at distance 3 copies the three literals once more.
            Assert.Equal("ABCABC", System.Text.Encoding.ASCII.GetString(output.ToArray()));
        }
    }
}
