using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Draroro.Sage200.Tests
{
    /// <summary>A fresh SAGE200_DATA folder holding one empty company, logged on to for the test.</summary>
    public sealed class Company : IDisposable
    {
        private readonly Sage.Accounting.Application application = new Sage.Accounting.Application();

        // Under Mono a desktop domain (MMS.exe, which starts the add-on's NLog log) crashes when NLog's item factory is
        // first built in a second such domain; built first in the runner's own domain, every desktop domain starts.
        static Company() => NLog.Config.ConfigurationItemFactory.Default.GetType();

        public Company()
        {
            // A new folder for every test, so no company data carries over between tests.
            Folder = Path.Combine(Path.GetTempPath(), "sage200-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // An empty Test.db in SAGE200_DATA is what shows up as the company named Test below.
            File.WriteAllBytes(Path.Combine(Folder, "Test.db"), new byte[0]);
            // Must be set before Connect, which looks for companies under it.
            Environment.SetEnvironmentVariable("SAGE200_DATA", Folder);
            application.Connect();
            application.ActiveCompany = application.Companies.Single(c => c.Name == "Test");
        }

        public string Folder { get; }

        /// <summary>Runs plain SQL against the company file.</summary>
        public void Sql(string sql)
        {
            using (DbConnection connection = Sage.ObjectStore.DbConnectionFactory.CreateNew())
            {
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            // Disconnects before the folder, and with it the company file, is deleted.
            application.Disconnect();
            Environment.SetEnvironmentVariable("SAGE200_DATA", null);
            Directory.Delete(Folder, true);
        }
    }
}
