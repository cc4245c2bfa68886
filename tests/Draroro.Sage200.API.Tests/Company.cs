using System;
using System.IO;
using Draroro.Sage200.API.Common;
using Sage.Accounting.CashBook;
using Sage.Accounting.NominalLedger;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Sage.MMS.SAA.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Draroro.Sage200.API.Tests
{
    /// <summary>
    /// A fresh SAGE200_DATA folder holding one company, signed on to as Connector.CreateSession signs on (short of
    /// its licence check), with a 20% tax code, customer CUS001, supplier SUP001, warehouse Main holding 10 WIDGET,
    /// warehouse Second, nominal 4000, bank BANK1 and a write-off reason.
    /// </summary>
    public sealed class Company : IDisposable
    {
        private const SessionSourceEnum Source = SessionSourceEnum.SSE_AccountingSystemManager;

        public Company()
        {
            Folder = Path.Combine(Path.GetTempPath(), "sage200-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // An empty file; the sign-on below looks up a company named Test in this folder, and
            // the tests connect to "Test" by name.
            File.WriteAllBytes(Path.Combine(Folder, "Test.db"), new byte[0]);
            // SAGE200_DATA and the SAAClientAPI sign-on hold for the whole process, which is why
            // the assembly turns off parallel tests.
            Environment.SetEnvironmentVariable("SAGE200_DATA", Folder);

            SAAClientAPI.Logon(new LogonFlags { UnattendedMode = true }, Source);
            // Find gives null when no company is named Test, and the next line then throws a
            // NullReferenceException.
            var company = SAAClientAPI.CompaniesGetAll().Find(c => c.CompanyName == "Test");
            SAAClientAPI.ConnectCompany(company.TenantID, company.CompanyNumber, Source);
            var model = Sage.Data.DataModelFactory.CreateNew("FinancialSageContext");
            model.BindConnection();
            Session = new Session(Sage.Common.Contexts.SessionContextValues.SessionID, model.ModelContext);
            // Applied as Connector.CreateSession applies it, so the coordinators log as they do
            // under the Web API.
            Connector.ApplyLoggingContext(Session);

            var vat = new TaxCode { Code = 1, Name = "Standard", TaxRate = 20 };
            vat.Update();
            new Customer { Reference = "CUS001", Name = "Customer", DefaultTaxCode = vat }.Update();
            new Supplier { Reference = "SUP001", Name = "Supplier", DefaultTaxCode = vat }.Update();
            var main = new Warehouse { Name = "Main" };
            main.Update();
            new Warehouse { Name = "Second" }.Update();
            var general = new ProductGroup { Code = "GEN", Description = "General" };
            general.Update();
            var widget = new StockItem { Code = "WIDGET", Name = "Widget", StandardCost = 2, ProductGroup = general };
            widget.Update();
            // 10 WIDGET at unit cost 1 in Main; every stock level the tests assert starts from
            // these 10.
            Helpers.Stock.AddStock(main, widget, "OPENING", "", 10, 1m, DateTime.Today);
            new NominalCode { Reference = "4000", CostCentre = "", Department = "", Name = "Sales" }.Update();
            new Bank { Reference = "BANK1", Name = "Current" }.Update();
            new WriteOffCategory { Name = "Damaged" }.Update();
            // Purchase orders and returns get their numbers generated; the purchase tests take the
            // number back from the create call.
            new POPSetting { AutoGenOrderReturnNos = true }.Update();
        }

        public string Folder { get; }

        public Session Session { get; }

        public void Dispose()
        {
            // Everything that uses the company is closed before the folder is deleted last.
            Session.Context.Dispose();
            // Disconnect and logoff act on the session context, so it is set back to this session
            // first.
            SAAClientAPI.SetSessionContext(Session.SessionID);
            SAAClientAPI.DisconnectCompany();
            SAAClientAPI.Logoff();
            Environment.SetEnvironmentVariable("SAGE200_DATA", null);
            Directory.Delete(Folder, true);
        }
    }
}
