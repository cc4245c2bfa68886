// Stands in for Sage 200's desktop program (MMS.exe). It logs on to a company (the -db: argument, else the first in the
// data folder), starts the add-on as the desktop does (creates its Initiator), then opens what the arguments name as a
// Sage menu item would: a form of an add-on beside it or a Sage screen stand-in, by full type name; a Sage screen that
// shows a record is opened on the one named (as Sage's list -> Amend hands it over). Sage screens are offered to the
// add-on's form amendments when they load (Sage.MMS.BaseForm raises AmendableForm.Opened).
//   mono MMS.exe [-db:"<company>"] [<form type full name> [<record: its number, code or key>]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sage.Common.Data;
using Sage.ObjectStore;

namespace Sage200Desktop
{
    internal static class Program
    {
        private const string AddonAssembly = "Draroro.Sage200";
        private const string InitiatorType = "Draroro.Sage200.Initiators.Initiator";

        [STAThread]
        private static int Main(string[] args)
        {
            string company = args.Where(a => a.StartsWith("-db:")).Select(a => a.Substring(4).Trim('"')).FirstOrDefault();
            string formType = args.FirstOrDefault(a => !a.StartsWith("-"));
            string record = args.Where(a => !a.StartsWith("-")).Skip(1).FirstOrDefault();
            Application.EnableVisualStyles();

            var sage = new Sage.Accounting.Application();
            sage.Connect();
            sage.ActiveCompany = sage.Companies.FirstOrDefault(c => company == null || string.Equals(c.Name, company, StringComparison.OrdinalIgnoreCase));
            if (sage.ActiveCompany == null)
            {
                Console.Error.WriteLine("No company " + (company ?? "") + " in " + Sage.Accounting.Application.DataFolder);
                return 1;
            }
            Console.WriteLine("Logged on to " + sage.ActiveCompany.Name);

            Assembly addon = Assembly.Load(AddonAssembly);
            Type initiator = addon.GetType(InitiatorType);
            if (initiator == null)
                Console.Error.WriteLine("The add-on has no " + InitiatorType + ".");
            else
                Activator.CreateInstance(initiator);

            if (formType != null)
            {
                Type type = new[] { addon, typeof(Sage.MMS.BaseForm).Assembly }.Concat(Beside(formType)).Select(a => a.GetType(formType)).FirstOrDefault(t => t != null);
                if (type == null || !typeof(Form).IsAssignableFrom(type))
                {
                    Console.Error.WriteLine("No form " + formType + ".");
                    return 1;
                }
                Console.WriteLine("Opening " + type.FullName);
                Form form = (Form)Activator.CreateInstance(type);
                string missing = Open(form, record);
                if (missing != null)
                {
                    Console.Error.WriteLine("No " + missing + " " + record + ".");
                    return 1;
                }
                Application.Run(form);
            }
            sage.Disconnect();
            return 0;
        }

        /// <summary>The add-on assemblies beside MMS.exe that may hold the type: those named by a leading part of its
        /// namespace (Draroro.Sage200.API.Forms.UserForm is in Draroro.Sage200.API.dll).</summary>
        private static IEnumerable<Assembly> Beside(string typeName)
        {
            for (int dot = typeName.LastIndexOf('.'); dot > 0; dot = typeName.LastIndexOf('.', dot - 1))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeName.Substring(0, dot) + ".dll");
                if (File.Exists(file)) yield return Assembly.LoadFrom(file);
            }
        }

        /// <summary>
        /// Binds a Sage screen to what it shows, as Sage does before showing it: a new order for Enter New Order, the
        /// company's stock takes for Manage Stock Takes, and for a screen of a record the one named (by the number or code
        /// a user knows, else its key). Returns the kind of record not found, else null.
        /// </summary>
        private static string Open(Form screen, string record)
        {
            var bound = (screen as Sage.MMS.BaseForm)?.BoundObjects;
            if (screen is Sage.MMS.POP.EnterNewOrderForm)
                return Bind(bound, null, new object(), new Sage.Accounting.POP.POPOrder());
            if (screen is Sage.MMS.Stock.ManageStockTakesForm)
                ((Sage.ObjectStore.Controls.List)screen.Controls.Find("StocktakesList", true)[0]).DataSource = Records<Sage.Accounting.Stock.Stocktake>();
            if (record == null)
                return null;
            switch (screen)
            {
                case Sage.MMS.SOP.AmendOrderDetailsForm _:
                    // Sage's order screens bind the order second.
                    return Bind(bound, "sales order", new object(), Record<Sage.Accounting.SOP.SOPOrder>("DocumentNo", record));
                case Sage.MMS.POP.MaintainOrderLineForm _:
                    return Bind(bound, "purchase order line", Record<Sage.Accounting.POP.POPOrderReturnLine>(null, record));
                case Sage.MMS.Stock.WarehouseDetailsForm _:
                    return Bind(bound, "warehouse", Record<Sage.Accounting.Stock.Warehouse>("Name", record));
                case Sage.MMS.Stock.EnterStockTakeValuesForm _:
                    var stocktake = Record<Sage.Accounting.Stock.Stocktake>("StocktakeName", record);
                    if (stocktake == null) return "stock take";
                    var sheet = new Sage.Accounting.Stock.Views.StocktakeCountSheetViews();
                    sheet.Query.Filters.Add(new Filter("StocktakeDbKey", stocktake.Stocktake));
                    ((Sage.ObjectStore.Controls.Grid)screen.Controls.Find("gridItemResults", true)[0]).DataSource = sheet;
                    break;
            }
            return null;
        }

        /// <summary>Binds the objects to the screen in turn; the kind of record missing when one of them is null.</summary>
        private static string Bind(System.Collections.IList bound, string kind, params object[] objects)
        {
            if (objects.Contains(null)) return kind;
            foreach (object o in objects) bound.Add(o);
            return null;
        }

        /// <summary>The company's records of the class, as Sage's list of them shows them.</summary>
        private static PersistentObjectCollection Records<T>() where T : PersistentObject, new()
        {
            var records = new PersistentObjectCollection();
            records.Query.Owner = new T();
            return records;
        }

        /// <summary>The record whose member is the value given (its number or code), else whose key it is; null when none.</summary>
        private static T Record<T>(string member, string record) where T : PersistentObject, new()
        {
            if (member != null)
            {
                PersistentObjectCollection records = Records<T>();
                records.Query.Filters.Add(new Filter(member, record));
                records.Find();
                if (!records.IsEmpty) return (T)records.First;
            }
            T read = new T();
            return long.TryParse(record, out long key) && read.Read(new DbKey(key)) ? read : null;
        }
    }
}
