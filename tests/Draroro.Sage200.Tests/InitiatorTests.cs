using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Draroro.Sage200.Forms;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's start as the desktop runs it: MMS.exe executed in its own domain, so that it is the entry program.</summary>
    public class InitiatorTests
    {

        [Fact]
        public void DesktopStartRunsEveryStepOfTheInitiator()
        {
            using (var company = new Company())
            {
                // Set before MMS.exe starts, so that the Initiator's log lands in the company
                // folder and is read below.
                string logs = Path.Combine(company.Folder, "Logs");
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.LoggingFolder = logs;
                settings.Update();
                // This builds a chain: serial SN1 held in bin A1, despatched on DN1 for order SO1.
                // Deleting the held item in the desktop domain must log that chain.
                var bin = new BinItem { BinName = "A1" };
                bin.Update();
                var serial = new TraceableItem { IdentificationNo = "SN1" };
                serial.Update();
                var held = new TraceableBinItem { TraceableItemDbKey = serial.TraceableItem, BinItemDbKey = bin.BinItem };
                held.Update();
                var despatch = new SOPDespatchReceipt { DocumentNo = "DN1" };
                despatch.Update();
                var line = new SOPDespatchReceiptLine { SOPDespatchReceiptDbKey = despatch.SOPDespatchReceipt, DespatchReceiptQuantity = 1, OrderReturnNo = "SO1" };
                line.Update();
                new TraceSOPDespRcptLine { SOPDespatchReceiptLineDbKey = line.SOPDespatchReceiptLine, TraceableBinItemDbKey = held.TraceableBinItem }.Update();

                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // Not unloaded: Mono's WinForms does not survive unloading a domain that has shown forms (later tests crashed).
                AppDomain desktop = AppDomain.CreateDomain("MMS", null, new AppDomainSetup { ApplicationBase = folder });
                // The return value is MMS.exe's exit code. -db:Test selects the company.
                Assert.Equal(0, desktop.ExecuteAssembly(Path.Combine(folder, "MMS.exe"), new[] { "-db:Test" }));
                // Domain data carries the key as a plain long, and InTheDesktop rebuilds the DbKey
                // from it.
                desktop.SetData("held", (long)held.TraceableBinItem);
                // A static method with no captured state, so nothing but the domain data crosses
                // over.
                desktop.DoCallBack(InTheDesktop);
                // This is the refusal box's title. It stays null if InvokeSetup returned false.
                Assert.Equal("Draroro License", desktop.GetData("setup"));

                string log = File.ReadAllText(Directory.GetFiles(Path.Combine(logs, "Test"), "*.log").Single());
                Assert.Contains("traceable item SN1", log);
                Assert.Contains("despatched on DN1 for order SO1", log);
                Assert.DoesNotContain("FormController:", log);
                // No licence server is reachable here, so the refresh fails and its response must
                // also appear in the log.
                Assert.Contains("Unable to contact license server", QUAVONEXLicenses.Fetch().LastRefreshResponse);
                Assert.Contains(QUAVONEXLicenses.Fetch().LastRefreshResponse, log);
                Assert.True(QUAVONEXSettings.Fetch().LinkedTransTypesUpdated);
            }
        }

        /// <summary>Runs in MMS.exe's domain after the Initiator (MMS.exe logged off): a traceable bin item deleted, a registered
        /// screen opened, and the stock transfer module's setup (its settings screen, refused by the licence gate).</summary>
        private static void InTheDesktop()
        {
            var application = new Sage.Accounting.Application();
            application.Connect();
            application.ActiveCompany = application.Companies.Single(c => c.Name == "Test");
            var held = new TraceableBinItem();
            held.Read(new Sage.Common.Data.DbKey((long)AppDomain.CurrentDomain.GetData("held")));
            held.Delete();
            using (var screen = new Sage.MMS.SOP.AmendOrderDetailsForm())
                screen.Show();

            string refusal = null;
            // While the setup call blocks, this polls every 200 ms. Any open form that is not a
            // Sage screen is taken as the refusal box; its title is kept and the box is closed so
            // the call can return.
            var dismiss = new Timer { Interval = 200 };
            dismiss.Tick += (o, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Sage.MMS.BaseForm));
                if (box == null)
                    return;
                refusal = box.Text;
                box.Close();
            };
            dismiss.Start();
            bool invoked = FormController.InvokeSetup(LicenseTypeEnum.BatchStockTransfer);
            dismiss.Stop();
            AppDomain.CurrentDomain.SetData("setup", invoked ? refusal : null);
        }
    }
}
