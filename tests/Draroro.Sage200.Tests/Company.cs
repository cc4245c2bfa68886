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

        public Company()
        {
            Folder = Path.Combine(Path.GetTempPath(), "sage200-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, "Test.db"), new byte[0]);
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
            application.Disconnect();
            Environment.SetEnvironmentVariable("SAGE200_DATA", null);
            Directory.Delete(Folder, true);
        }
    }
}
