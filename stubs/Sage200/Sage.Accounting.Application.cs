// Stands in for Sage 200's Sage.Accounting.Application: the session. The companies are the <Company>.db files of the
// data folder (SAGE200_DATA, default a Sage200Data folder beside the running exe); connecting to one points the
// object store at its file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    public class Application : IDisposable
    {
        private static Company _activeCompany;

        /// <summary>The folder holding the company files.</summary>
        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SAGE200_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    string exe = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                    folder = Path.Combine(string.IsNullOrEmpty(exe) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(exe), "Sage200Data");
                }
                return folder;
            }
        }

        /// <summary>Sage's shared root folder: the data folder.</summary>
        public static string RootPath => DataFolder;

        public static string ActiveUserName => Environment.UserName;

        public static bool IsConnected => _activeCompany != null;

        public static Company StaticActiveCompany => _activeCompany;

        public static string StaticActiveCompanyName => _activeCompany?.Name;

        public static Licence Licence { get; } = new Licence();

        public static Sage.Accounting.Common.AllowableWarnings AllowableWarnings { get; } = new Sage.Accounting.Common.AllowableWarnings();

        public static Sage.Accounting.Reporting.ReportingService ReportingService { get; } = new Sage.Accounting.Reporting.ReportingService();

        /// <summary>Logs on: lists the companies of the data folder.</summary>
        public void Connect()
        {
            Directory.CreateDirectory(DataFolder);
            Companies = Directory.GetFiles(DataFolder, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new Company { Name = Path.GetFileNameWithoutExtension(f) }).ToList();
        }

        public List<Company> Companies { get; private set; } = new List<Company>();

        /// <summary>The company the session works in; setting it opens that company's file.</summary>
        public Company ActiveCompany
        {
            get { return _activeCompany; }
            set
            {
                _activeCompany = value;
                CompanyStore.FilePath = value == null ? null : Path.Combine(DataFolder, value.Name + ".db");
            }
        }

        public void Disconnect() => ActiveCompany = null;

        /// <summary>Locks the record for the active user until the returned lock is disposed.</summary>
        public static Sage.Accounting.Common.ActiveLock Lock(PersistentObject record)
        {
            var activeLock = new Sage.Accounting.Common.ActiveLock { TableName = record.Map.Table, RecordID = record.PrimaryKey.GetInt64(), UserName = ActiveUserName, LockTime = DateTime.Now };
            activeLock.Update();
            return activeLock;
        }

        public void Dispose() { }

        // Called by the automation console by reflection before it works; there is no registration to check here.
        private static void CheckApplicationRegistration() { }
    }

    public class Company
    {
        public string Name { get; set; }
        /// <summary>The company's database: its file, and its name as the catalogue.</summary>
        public string ConnectString => "Data Source=" + Path.Combine(Application.DataFolder, Name + ".db") + ";Initial Catalog=" + Name;
        public override string ToString() => Name;
    }

    public class Licence
    {
        /// <summary>The customer's entitlement, read from the company's data (an empty one when it holds none).</summary>
        public CustomerEntitlement CustomerEntitlement
        {
            get
            {
                var entitlements = new CustomerEntitlements();
                entitlements.Query.Max = 1;
                entitlements.Find();
                return (CustomerEntitlement)entitlements.First ?? new CustomerEntitlement();
            }
        }
    }

    [PersistentObject(TableName = "CustomerEntitlement")]
    public class CustomerEntitlement : PersistentObject
    {
        protected Field _CustomerEntitlement;
        protected Field _CustomerIdentifier;

        [MetaDataField(FieldPropertyName = "_CustomerEntitlement", ColumnName = "CustomerEntitlementID", IsPrimaryKey = true, DbType = System.Data.DbType.Int64)]
        public Sage.Common.Data.DbKey CustomerEntitlementDbKey => _CustomerEntitlement.GetDbKey();

        [MetaDataField(FieldPropertyName = "_CustomerIdentifier", DbType = System.Data.DbType.String)]
        public string CustomerIdentifier { get { return _CustomerIdentifier.GetString(); } set { _CustomerIdentifier.Value = value; } }
    }

    public class CustomerEntitlements : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new CustomerEntitlement());
    }
}
