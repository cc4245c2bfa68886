// Stands in for Sage 200's desktop program (MMS.exe). It logs on to a company (the -db: argument, else the first in the
// data folder), starts the add-on as the desktop does (creates its Initiator), then opens what the arguments name as a
// Sage menu item would: a form of the add-on or a Sage screen stand-in, by full type name. Sage screens are offered to
// the add-on's form amendments when they load (Sage.MMS.BaseForm raises AmendableForm.Opened).
//   mono MMS.exe [-db:"<company>"] [<form type full name>]
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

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
                Type type = new[] { addon, typeof(Sage.MMS.BaseForm).Assembly }.Select(a => a.GetType(formType)).FirstOrDefault(t => t != null);
                if (type == null || !typeof(Form).IsAssignableFrom(type))
                {
                    Console.Error.WriteLine("No form " + formType + ".");
                    return 1;
                }
                Console.WriteLine("Opening " + type.FullName);
                Application.Run((Form)Activator.CreateInstance(type));
            }
            sage.Disconnect();
            return 0;
        }
    }
}
