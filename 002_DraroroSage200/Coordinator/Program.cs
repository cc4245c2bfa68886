using System;
using System.Collections.Generic;
using System.IO;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinator
{
    /// <summary>
    /// The automation console, started as JobBagScheduledTask writes it:
    /// Draroro.Sage200.Coordinator.exe -db:"Company" -f:"bin folder" Namespace.ConsoleFunction [arguments] [/T] [/O]
    /// The function is looked for in the bin folder's add-on assemblies and run against the company through
    /// ConsoleFunctionHandler. The exit code is 0 when the run logged no errors.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] Arguments)
        {
            string company = null, typeName = null, folder = AppDomain.CurrentDomain.BaseDirectory;
            List<string> arguments = new List<string>();

            foreach (string argument in Arguments)
            {
                if (company == null && argument.StartsWith("-db:", StringComparison.OrdinalIgnoreCase))
                    company = argument.Substring(4).Trim('"');
                else if (typeName == null && argument.StartsWith("-f:", StringComparison.OrdinalIgnoreCase))
                    folder = argument.Substring(3).Trim('"');
                else if (typeName == null)
                    typeName = argument;
                else
                    arguments.Add(argument);
            }

            if (string.IsNullOrEmpty(company) || string.IsNullOrEmpty(typeName))
            {
                Console.Error.WriteLine("Usage: Draroro.Sage200.Coordinator.exe -db:\"<company>\" -f:\"<bin folder>\" <Type.FullName> [arguments] [/T] [/O]");
                return 2;
            }

            try
            {
                Type type = FindFunction(folder, typeName);
                using (ConsoleFunctionHandler handler = new ConsoleFunctionHandler(company, type.Name, arguments.ToArray()))
                {
                    handler.Function = (ConsoleFunction)ConsoleFunctionLoader.CreateInstance(type);
                    handler.Start();
                    return handler.ErrorsLogged ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The console function of this name in the bin folder's add-on assemblies.
        /// </summary>
        private static Type FindFunction(string Folder, string TypeName)
        {
            foreach (string file in Directory.GetFiles(Folder, ConsoleFunctionScanner.FilePattern))
            {
                Type type = ConsoleFunctionLoader.Load(Path.GetFullPath(file)).GetType(TypeName, false);
                if (type != null && ConsoleFunctionLoader.IsConsoleFunction(type))
                    return type;
            }

            throw new ApplicationException("No console function '" + TypeName + "' was found in " + Folder + ".");
        }
    }
}
