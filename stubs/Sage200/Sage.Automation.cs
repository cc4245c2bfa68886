// Stands in for the pieces of Sage 200 that the add-on's automation console (ConsoleFunctionHandler) calls when it
// starts a session outside the desktop: the data model factory whose connection it binds and tests, and the report
// designer registration.
using System.Data.Common;
using Sage.ObjectStore;

namespace Sage.Data
{
    public class DataModelFactory
    {
        private DataModelFactory(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; }

        /// <summary>The data model bound to the active company, null until BindConnection succeeds.</summary>
        public Sage.Accounting.DataModel.DataContext ModelContext { get; private set; }

        public static DataModelFactory CreateNew(string Name) => new DataModelFactory(Name);

        public void ResetModelContext()
        {
            ModelContext?.Dispose();
            ModelContext = null;
        }

        /// <summary>Opens a connection to the active company's file; false when no company is connected.</summary>
        public bool BindConnection()
        {
            if (ModelContext != null) return true;
            if (string.IsNullOrEmpty(CompanyStore.FilePath)) return false;
            DbConnection connection = CompanyStore.CreateConnection();
            connection.Open();
            ModelContext = new Sage.Accounting.DataModel.DataContext(connection);
            return true;
        }
    }
}

namespace Sage.Accounting.Reporting
{
    public static class Globals
    {
        /// <summary>Sage's report designer is not part of the stand-in: there is nothing to register.</summary>
        public static void RegisterReportDesigner() { }
    }
}
