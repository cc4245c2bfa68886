using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Models;
using Draroro.Sage200.Forms.Automation;
using Draroro.Tests;
using Sage.Accounting.Stock;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

namespace Draroro.Sage200.Tests
{
    public class AutomationTests
    {
        /// <summary>The company's settings: a logging folder, an automation folder whose bin holds the console and the add-on, the email queue on.</summary>
        private static QUAVONEXSetting Automation(Company company)
        {
            QUAVONEXSetting setting = QUAVONEXSettings.Fetch();
            setting.LoggingFolder = Path.Combine(company.Folder, "Logs");
            setting.AutomationPath = Path.Combine(company.Folder, "Automation");
            setting.EmailQueueing = true;
            setting.Update();
            // Runs after Update so it works from the saved folders; it fills the bin folder that
            // Run starts the console from.
            setting.GenerateAutomation();
            return setting;
        }

        /// <summary>Starts the console from the bin folder as the job bag screen does; its exit code and standard output.</summary>
        private static Tuple<int, string> Run(QUAVONEXSetting setting, string arguments)
        {
            // The same executable and working folder the scheduled task uses, so the console loads
            // the add-on from the bin folder.
            var start = new ProcessStartInfo(JobBagScheduledTask.Executable(setting), arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = setting.AutomationBinFolder
            };
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit; waiting first can hang
                // once the pipe's buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output);
            }
        }

        private static string[] QueuedEmails()
        {
            var queue = new QUAVONEXEmailQueues();
            queue.Find();
            return queue.Cast<QUAVONEXEmailQueue>().Select(q => q.EmailObject).ToArray();
        }

        [Fact]
        public void TheConsoleRunsAFunctionOnTheCompanyAndWritesItsLog()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting setting = Automation(company);

                // -db names the company and -f the folder of assemblies; the class to run and its
                // parameter follow.
                var run = Run(setting, "-db:\"Test\" -f:\"" + setting.AutomationBinFolder + "\" " + typeof(EmailTester).FullName + " ops@example.com");

                Assert.Equal(0, run.Item1);
                Assert.Contains(" : INFO : Function EmailTester Starting", run.Item2);
                // Logs land under LoggingFolder\company\function\yyyyMMdd. Single means the run
                // wrote exactly one log file.
                string log = Directory.GetFiles(Path.Combine(setting.LoggingFolder, "Test", "EmailTester", DateTime.Today.ToString("yyyyMMdd")), "*.log").Single();
                Assert.Contains("Test email sent to address ops@example.com", File.ReadAllText(log));
                // EmailQueueing is on, so the test email is written to the queue instead of being
                // sent.
                Assert.Contains("ops@example.com", QueuedEmails().Single());
            }
        }

        [Fact]
        public void AJobBagOfTwoItemsRunsFromTheScheduledTasksCommandLine()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting setting = Automation(company);
                var bag = new QUAVONEXJobBag { Name = "Nightly", EmailAddresses = string.Empty };
                bag.Update();
                int sequence = 1;
                foreach (string address in new[] { "first@example.com", "second@example.com" })
                {
                    var item = new QUAVONEXJobBagItem { QUAVONEXJobBagDbKey = bag.QUAVONEXJobBag, Sequence = sequence++, ClassName = typeof(EmailTester).FullName, Parameters = address, Enabled = true };
                    item.SetAssemblyFile(Path.Combine(setting.AutomationBinFolder, "Draroro.Sage200.dll"), setting.AutomationBinFolder);
                    item.Update();
                }

                var run = Run(setting, JobBagScheduledTask.Arguments(setting, "Test", bag));

                Assert.Equal(0, run.Item1);
                Assert.Contains("2 run, 0 failed, 0 skipped", run.Item2);
                string[] queued = QueuedEmails();
                Assert.Equal(2, queued.Length);
                Assert.Contains("second@example.com", queued[1]);

                // Starts at item 2, so only the second item runs. Its email is the third row in
                // the queue (index 2).
                run = Run(setting, JobBagScheduledTask.Arguments(setting, "Test", bag, 2));

                Assert.Contains("completed - 1 run, 0 failed, 0 skipped", run.Item2);
                Assert.Contains("second@example.com", QueuedEmails()[2]);
            }
        }

        [Fact]
        public void TheEmailQueueSendsAQueuedMailAndPurgesRowsOverAMonthOld()
        {
            using (var company = new Company())
            {
                // Port 0 lets the system pick a free port, read back when the setting is saved.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // The sink listens before the processor starts, so its connection has something to
                // accept.
                var received = Task.Run(() => SmtpSink.Receive(listener));
                QUAVONEXSetting setting = QUAVONEXSettings.Fetch();
                setting.EmailServer = "127.0.0.1";
                setting.EmailPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                setting.EmailSender = "sage@example.com";
                setting.Update();
                QUAVONEXEmailQueue old = QUAVONEXEmailQueues.Push(new Email(new[] { "old@example.com" }, "Old", "Old body", null));
                // Two months back puts the row past the one-month purge; Processed is set as well
                // as Created.
                old.Created = old.Processed = DateTime.Now.AddMonths(-2);
                old.Update();
                QUAVONEXEmailQueues.Push(new Email(new[] { "to@example.com" }, "Queued", "Queued body", null));

                new EmailQueueProcessor().Start(new string[0]);

                Assert.True(received.Wait(10000));
                Assert.Contains("RCPT TO:<to@example.com>", received.Result);
                Assert.Contains("Queued body", received.Result);
                // The old row is purged; only the row just sent remains.
                Assert.Contains("to@example.com", QueuedEmails().Single());
            }
        }

        [Fact]
        public void JobBagScreensListScanEditAndRunNowStreamsTheConsoleIntoTheLogViewer()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting setting = Automation(company);
                // Saved without a name; the form supplies Nightly before Run Now, and the viewer
                // title shows it.
                var bag = new QUAVONEXJobBag { Name = string.Empty, EmailAddresses = string.Empty };
                bag.Update();

                // The add job screen lists the console functions its folder scan finds.
                using (var add = new AddJobForm(setting.AutomationBinFolder, new System.Collections.Generic.HashSet<string>()))
                {
                    Handle(add, "AddJobForm_Load");
                    var found = Field<Sage.ObjectStore.Controls.List>(add, "jobList").Items.Cast<Sage.Common.Controls.ListItem>().Select(i => (AutomationClass)i.DataSource).ToList();
                    int sequence = 1;
                    // Only these two of the functions the scan found become items, giving the two
                    // rows the job bag form shows.
                    foreach (AutomationClass function in found.Where(f => f.Name == "EmailTester" || f.Name == "EmailQueueProcessor"))
                    {
                        var item = new QUAVONEXJobBagItem { QUAVONEXJobBagDbKey = bag.QUAVONEXJobBag, Sequence = sequence++, ClassName = function.FullName, Parameters = string.Empty, Enabled = true };
                        item.SetAssemblyFile(function.AssemblyPath, setting.AutomationBinFolder);
                        item.Update();
                    }
                }
                QUAVONEXJobBagItem tester = bag.FetchItems().Cast<QUAVONEXJobBagItem>().Single(i => i.FunctionName == "EmailTester");
                using (var edit = new JobBagItemForm(tester))
                {
                    Field<Control>(edit, "parametersTextBox").Text = "ops@example.com";
                    Handle(edit, "OkButton_Click");
                }

                using (var form = new JobBagForm(bag))
                {
                    Assert.Equal(2, Field<Sage.ObjectStore.Controls.List>(form, "itemsList").Items.Count);
                    Field<Control>(form, "nameTextBox").Text = "Nightly";
                    // A Windows Forms timer still ticks inside a modal dialog's loop, so it can
                    // answer the Yes prompt that Run Now shows.
                    var answer = new Timer { Interval = 200 };
                    answer.Tick += (o, e) =>
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Automation Framework").ToList())
                            box.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes").PerformClick();
                    };
                    answer.Start();
                    Handle(form, "RunNowButton_Click");
                    LogViewerForm viewer = null;
                    // Pumps messages for up to 90 seconds until the viewer's title reports an
                    // error count, which marks the end of the run.
                    for (var started = DateTime.UtcNow; DateTime.UtcNow - started < TimeSpan.FromSeconds(90); System.Threading.Thread.Sleep(50))
                    {
                        Application.DoEvents();
                        viewer = Field<LogViewerForm>(form, "logViewer");
                        if (viewer != null && viewer.Text.Contains("error(s)")) break;
                    }
                    answer.Stop();

                    Assert.Equal("Run Job Bag 'Nightly' — 0 error(s), 0 warning(s)", viewer.Text);
                    var lines = Field<ListView>(viewer, "mLogListView").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + " " + i.SubItems[2].Text).ToList();
                    Assert.Contains(lines, l => l.StartsWith("Info Job bag 'Nightly' against 'Test' completed - 2 run, 0 failed"));
                    Assert.Contains("ops@example.com", QueuedEmails().Single());
                    viewer.Close();
                }

                using (var list = new JobBagListForm())
                {
                    Handle(list, "btnNew_Click");
                    Assert.Equal("Nightly", Field<Sage.ObjectStore.Controls.List>(list, "lstMain").Items[0].Text);
                }
            }
        }

        [Fact]
        public void ScheduleRegistersTheBagsConsoleTaskFindsItAgainMovesItWhenTheBagIsRenamedAndDeleteRemovesIt()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting setting = Automation(company);
                // The task service keeps its tasks as files under this folder, which the test
                // reads at the end.
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_FOLDER", Path.Combine(company.Folder, "Tasks"));
                var bag = new QUAVONEXJobBag { Name = "Nightly", EmailAddresses = string.Empty };
                bag.Update();
                string tasks = Path.Combine(company.Folder, "Tasks", JobBagScheduledTask.RootFolderName, "Test");
                var shown = new System.Collections.Generic.List<string>();
                // Records the text of each task dialog and closes it, and answers every message
                // box Yes.
                var read = new Timer { Interval = 100 };
                read.Tick += (o, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "TaskEditDialog").ToList())
                    {
                        shown.Add(dialog.Controls.OfType<TextBox>().Single().Text);
                        dialog.Close();
                    }
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        box.DialogResult = DialogResult.Yes;
                };
                read.Start();

                using (var form = new JobBagForm(bag))
                {
                    Handle(form, "ScheduleButton_Click");
                    Assert.Contains("\"" + JobBagScheduledTask.Executable(setting) + "\" " + JobBagScheduledTask.Arguments(setting, "Test", bag), shown.Single());
                    var task = new Microsoft.Win32.TaskScheduler.TaskService(null).RootFolder.SubFolders.Single().SubFolders.Single().Tasks.Single();
                    // The trigger is added outside the form; the second Schedule showing it proves
                    // the existing task is found again, not recreated.
                    task.Definition.Triggers.Add("Daily at 02:00");
                    task.RegisterChanges();

                    Handle(form, "ScheduleButton_Click");
                    Assert.Contains("Daily at 02:00", shown[1]);

                    // Renaming moves the task: only Weekly.xml is left, it keeps the trigger, and
                    // its arguments carry the new name.
                    Field<Control>(form, "nameTextBox").Text = "Weekly";
                    Handle(form, "ScheduleButton_Click");
                }
                Assert.Equal(new[] { "Weekly.xml" }, Directory.GetFiles(tasks).Select(Path.GetFileName));
                Assert.Contains("Daily at 02:00", shown[2]);
                Assert.Contains(typeof(JobBagFunction).FullName + " \"Weekly\"", shown[2]);

                using (var list = new JobBagListForm())
                {
                    var bags = Field<Sage.ObjectStore.Controls.List>(list, "lstMain");
                    GC.KeepAlive(bags.Handle);     // the list selects a row once it has its window, as on screen
                    Handle(list, "btnNew_Click");
                    bags.FocusedItem = bags.Items[0];
                    Handle(list, "btnDelete_Click");
                }
                read.Stop();
                // Cleared so later tests use the default task location.
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_FOLDER", null);

                Assert.Empty(Directory.GetFiles(tasks));
                // Deleting the bag removes both its task file and its record.
                Assert.Null(QUAVONEXJobBags.FetchByName("Weekly"));
            }
        }

        [Fact]
        public void ProvingBalancesCorrectsAWarehouseItemToItsBins()
        {
            using (new Company())
            {
                var warehouse = new Warehouse { Name = "North" };
                warehouse.Update();
                var item = new StockItem { Code = "BOLT", Name = "Bolt" };
                item.Update();
                BinItem bin = item.AddLocation("A1", warehouse);
                bin.ConfirmedQtyInStock = 3;
                bin.Update();
                WarehouseItem holding = item.Warehouses.Cast<WarehouseItem>().Single();
                holding.ConfirmedQtyInStock = 5;
                holding.Update();

                // The bin holds 3 and the warehouse claims 5. One STOCK line is reported and the
                // warehouse is set to 3; the second run finds nothing, so the change was saved.
                Assert.Single(ProveBalancesCoordinator.Process(), e => e.StartsWith("STOCK - BOLT in North"));
                Assert.Equal(3, item.Warehouses.Cast<WarehouseItem>().Single().ConfirmedQtyInStock);
                Assert.Empty(ProveBalancesCoordinator.Process());
            }
        }

        [Fact]
        public void ProvingBalancesCorrectsAWarehouseItemsSopAllocationAndPopOnOrderToItsOrderLines()
        {
            using (var company = new Company())
            {
                var warehouse = new Warehouse { Name = "North" };
                warehouse.Update();
                var item = new StockItem { Code = "BOLT", Name = "Bolt" };
                item.Update();
                item.AddLocation("A1", warehouse);
                WarehouseItem holding = item.Warehouses.Cast<WarehouseItem>().Single();
                new Sage.Accounting.SOP.SOPOrderReturnLine { WarehouseItemDbKey = holding.WarehouseItem, LineQuantity = 5, AllocatedQuantity = 4 }.Update();
                var order = new Sage.Accounting.POP.POPOrder();
                order.Update();
                new Sage.Accounting.POP.POPOrderReturnLine { POPOrderReturnDbKey = order.POPOrderReturn, WarehouseItemDbKey = holding.WarehouseItem, LineQuantity = 10, ReceiptReturnQuantity = 3 }.Update();
                // Raw SQL sets wrong totals without going through the business objects: SOP
                // allocated 1 against line allocations of 4, and POP on order 2 against 10 - 3 = 7
                // still to receive.
                company.Sql("UPDATE WarehouseItem SET QuantityAllocatedSOP = 1, QuantityOnPOPOrder = 2");

                // POP is listed before SOP.
                Assert.Equal(new[] { "POP - BOLT in North: quantity on POP order 2, its order lines still to receive 7", "SOP - BOLT in North: quantity allocated to SOP 1, its order lines' allocations 4" }, ProveBalancesCoordinator.Process());
                // Read again; the earlier object holds the values from before the correction.
                holding = item.Warehouses.Cast<WarehouseItem>().Single();
                Assert.Equal(4, holding.QuantityAllocatedSOP);
                Assert.Equal(7, holding.QuantityOnPOPOrder);
                Assert.Empty(ProveBalancesCoordinator.Process());
            }
        }
    }
}
