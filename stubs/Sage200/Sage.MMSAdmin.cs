// Stands in for Sage 200's administration service (Sage.MMSAdmin.*): the installed add-ons, the company list, add-on
// install/uninstall from .sdbx packages and the company database update, as the add-on's AddonUpdateCoordinator calls them.
// The installed add-ons are kept in AddOns/AddOns.xml of the data folder (their files unpacked beside it, one folder per
// add-on GUID); each company database keeps the add-on versions it was updated to in its own AddOnDatabaseVersion table.
// A .sdbx package is a zip: every Manifest.xml in it is one add-on, the first folder of its path names the component,
// and the add-on's files (DBScript files hold SQL run against the company database) sit beside its manifest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Mono.Data.Sqlite;
using Sage.MMSAdmin.DBSchema.AddOns;
using Sage.MMSAdmin.DBSchema.Others;
using Sage.MMSAdmin.Kernel;
using Sage.MMSAdmin.ManifestSchema;
using Sage.MMSAdmin.Packager;

namespace Sage.MMSAdmin.Kernel
{
    public static class App
    {
        public static bool Authenticated { get; set; }
    }
}

namespace Sage.MMSAdmin.ManifestSchema
{
    [XmlRoot("Manifest")]
    public class Manifest
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Guid { get; set; }
        public string CreationDate { get; set; }
        public bool IsSage200CoreComponent { get; set; }

        [XmlArrayItem(typeof(File)), XmlArrayItem(typeof(DBScript))]
        public List<File> Files { get; set; } = new List<File>();

        [XmlArrayItem("Feature")]
        public List<string> DefinesFeatures { get; set; } = new List<string>();
    }

    public class File
    {
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public bool ServerNeedsRestart { get; set; }
    }

    /// <summary>A SQL script the company database update runs, in Version order, once per database.</summary>
    public class DBScript : File
    {
        [XmlAttribute] public int Version { get; set; }
    }

    public static class SchemaTools
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Manifest));

        public static Manifest DeserializeManifest(XmlDocument document)
        {
            using (var reader = new XmlNodeReader(document))
                return (Manifest)Serializer.Deserialize(reader);
        }
    }
}

namespace Sage.MMSAdmin.Packager
{
    public enum UnpackBehaviour
    {
        /// <summary>Leave the add-on's files in the package; read only its manifests.</summary>
        Skip
    }

    public sealed class PackageFile : IDisposable
    {
        private readonly ZipArchive zip;

        private PackageFile(Stream stream) { zip = new ZipArchive(stream, ZipArchiveMode.Read); }

        public static PackageFile Open(string path) => new PackageFile(System.IO.File.OpenRead(path));

        internal static PackageFile Open(byte[] data) => new PackageFile(new MemoryStream(data));

        private IEnumerable<ZipArchiveEntry> Manifests =>
            zip.Entries.Where(e => e.Name.Equals("Manifest.xml", StringComparison.OrdinalIgnoreCase) && e.FullName.Contains("/"));

        private static string ComponentOf(ZipArchiveEntry entry) => entry.FullName.Substring(0, entry.FullName.IndexOf('/'));

        public IEnumerable<string> GetComponents() => Manifests.Select(ComponentOf).Distinct().ToList();

        /// <summary>The component's add-ons, keyed by the MD5 of their manifest.</summary>
        public Dictionary<string, Manifest> GetAddOnFileList(string component, UnpackBehaviour behaviour)
        {
            var output = new Dictionary<string, Manifest>();
            foreach (ZipArchiveEntry entry in Manifests.Where(e => ComponentOf(e) == component))
            {
                byte[] bytes = Read(entry);
                var document = new XmlDocument();
                document.Load(new MemoryStream(bytes));
                using (var md5 = MD5.Create())
                    output[BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "")] = SchemaTools.DeserializeManifest(document);
            }
            return output;
        }

        /// <summary>Writes the add-on's files (those beside the manifest of that hash) into the folder; returns the manifest text.</summary>
        internal string Unpack(string component, string hash, string folder)
        {
            foreach (ZipArchiveEntry entry in Manifests.Where(e => ComponentOf(e) == component))
            {
                byte[] bytes = Read(entry);
                using (var md5 = MD5.Create())
                    if (BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "") != hash) continue;
                string home = entry.FullName.Substring(0, entry.FullName.Length - entry.Name.Length);
                foreach (ZipArchiveEntry file in zip.Entries.Where(e => e.FullName.StartsWith(home) && e.Name.Length > 0 && e != entry))
                {
                    string target = Path.Combine(folder, file.FullName.Substring(home.Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    System.IO.File.WriteAllBytes(target, Read(file));
                }
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            return null;
        }

        private static byte[] Read(ZipArchiveEntry entry)
        {
            using (Stream stream = entry.Open())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public void Dispose() => zip.Dispose();
    }
}

namespace Sage.MMSAdmin.DBSchema.AddOns
{
    /// <summary>A table of typed rows, as the service's typed datasets have.</summary>
    public class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> create;

        public TypedTable(string name, Func<DataRowBuilder, TRow> create, params (string Name, Type Type)[] columns) : base(name)
        {
            this.create = create;
            foreach (var column in columns) Columns.Add(column.Name, column.Type);
        }

        protected override Type GetRowType() => typeof(TRow);
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => create(builder);
        public IEnumerator<TRow> GetEnumerator() => Rows.Cast<TRow>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The installed add-ons (and, as the service keeps them, each one's manifest).</summary>
    public class AddOn : DataSet
    {
        public AddOn()
        {
            DataSetName = "AddOn";
            Tables.Add(tblAddOn = new TypedTable<tblAddOnRow>("tblAddOn", b => new tblAddOnRow(b),
                ("AddOnID", typeof(int)), ("AddOnTitle", typeof(string)), ("AddOnGuid", typeof(string)), ("AddOnVersion", typeof(string)),
                ("AddOnDateOfPackaging", typeof(DateTime)), ("AddOnIsSage200CoreComponent", typeof(int)), ("AddOnManifest", typeof(string))));
        }

        public TypedTable<tblAddOnRow> tblAddOn { get; }

        public class tblAddOnRow : DataRow
        {
            internal tblAddOnRow(DataRowBuilder builder) : base(builder) { }
            public int AddOnID => (int)this["AddOnID"];
            public string AddOnTitle => this["AddOnTitle"] as string;
            public string AddOnGuid => this["AddOnGuid"] as string;
            public string AddOnVersion => this["AddOnVersion"] as string;
            public DateTime AddOnDateOfPackaging => (DateTime)this["AddOnDateOfPackaging"];
            public int AddOnIsSage200CoreComponent => (int)this["AddOnIsSage200CoreComponent"];
            public string AddOnManifest => this["AddOnManifest"] as string;
        }
    }
}

namespace Sage.MMSAdmin.DBSchema.Others
{
    public class Company : DataSet
    {
        public Company()
        {
            DataSetName = "Company";
            Tables.Add(tblCompany = new TypedTable<tblCompanyRow>("tblCompany", b => new tblCompanyRow(b),
                ("CompanyID", typeof(int)), ("CompanyName", typeof(string)), ("CompanyDBServerName", typeof(string)), ("CompanyDBName", typeof(string))));
        }

        public TypedTable<tblCompanyRow> tblCompany { get; }

        public class tblCompanyRow : DataRow
        {
            internal tblCompanyRow(DataRowBuilder builder) : base(builder) { }
            public int CompanyID => (int)this["CompanyID"];
            public string CompanyName => this["CompanyName"] as string;
            public string CompanyDBServerName => this["CompanyDBServerName"] as string;
            public string CompanyDBName => this["CompanyDBName"] as string;
        }
    }

    /// <summary>Installed add-ons that still require the one being removed.</summary>
    public class RequirementConflicts : DataSet { }

    /// <summary>Files of the add-on being removed that another add-on still needs (none here: each add-on's files sit in its own folder).</summary>
    public class FileNameConflicts : DataSet { }

    /// <summary>Features of the add-on being removed that another installed add-on also defines.</summary>
    public class FeatureConflicts : DataSet { }
}

namespace Sage.MMSAdmin.AdminAPI
{
    public enum GeneralResultCode
    {
        /// <summary>The task is still working; Result holds its progress.</summary>
        Ok,
        /// <summary>The task is no longer running: it has ended, and Result holds its summary.</summary>
        Failed,
        /// <summary>The task ended in error; Result holds a serialised ResultInfo.</summary>
        Error
    }

    public class AsyncTaskStatus
    {
        public GeneralResultCode Status { get; set; }
        public string Result { get; set; }
    }

    public enum ResultCode
    {
        Success,
        PackageNotAppropriate,
        CannotInstallPackageVersion,
        PackageApplied,
        IncorrectVersionForUpdate,
        PackageRequirementUnmet,
        ErrorsModifyingDatabase,
        DatabaseVersionMismatch,
        PackageUserNotLoggedOn,
        SuppliedFileNameIncorrect,
        PackageIsCoreComponent
    }

    public class ResultInfo
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ResultInfo));

        public ResultCode ResultID { get; set; }
        public string Message { get; set; }
        public List<string> ErrorMessages { get; set; } = new List<string>();

        public static ResultInfo Deserialize(string text)
        {
            using (var reader = new StringReader(text))
                return (ResultInfo)Serializer.Deserialize(reader);
        }

        internal string Serialize()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// The administration service. A list or read call returns true when it did what was asked; the install, uninstall
    /// (and its conflicts) and company update calls return true when they refuse, false when the task was queued or the
    /// conflicts read. Queued tasks run as they are queued; polling then reports how they ended.
    /// </summary>
    public static class SrvcAcc
    {
        private static readonly Dictionary<Guid, AsyncTaskStatus> Tasks = new Dictionary<Guid, AsyncTaskStatus>();

        private static string Store => Path.Combine(Sage.Accounting.Application.DataFolder, "AddOns");
        private static string StoreFile => Path.Combine(Store, "AddOns.xml");

        public static void Logon(IWin32Window owner) => Directory.CreateDirectory(Store);

        private static AddOn Load()
        {
            var addOns = new AddOn();
            if (System.IO.File.Exists(StoreFile)) addOns.ReadXml(StoreFile, XmlReadMode.IgnoreSchema);
            return addOns;
        }

        private static void Save(AddOn addOns)
        {
            Directory.CreateDirectory(Store);
            addOns.WriteXml(StoreFile);
        }

        private static Manifest ManifestOf(AddOn.tblAddOnRow row)
        {
            var document = new XmlDocument();
            document.LoadXml(row.AddOnManifest);
            return SchemaTools.DeserializeManifest(document);
        }

        public static bool AddOnGetList(IWin32Window owner, out AddOn addOns)
        {
            addOns = Load();
            return true;
        }

        public static bool AddOnGetManifest(IWin32Window owner, int addOnId, out XmlDocument manifest)
        {
            manifest = null;
            AddOn.tblAddOnRow row = Load().tblAddOn.FirstOrDefault(r => r.AddOnID == addOnId);
            if (row == null) return false;
            manifest = new XmlDocument();
            manifest.LoadXml(row.AddOnManifest);
            return true;
        }

        public static bool AddOnInstall(IWin32Window owner, Guid task, byte[] package, RequirementConflicts requirements,
            FileNameConflicts files, FeatureConflicts features, DataSet schemaConflicts, string componentName, string addOnHash)
        {
            Run(task, () =>
            {
                Manifest manifest;
                using (PackageFile file = PackageFile.Open(package))
                    file.GetAddOnFileList(componentName, UnpackBehaviour.Skip).TryGetValue(addOnHash ?? "", out manifest);
                if (manifest == null)
                    throw new ResultException(ResultCode.PackageNotAppropriate, "The package holds no add-on " + componentName + " " + addOnHash + ".");
                if (manifest.IsSage200CoreComponent)
                    throw new ResultException(ResultCode.PackageIsCoreComponent, manifest.Name + " is a core component.");

                AddOn addOns = Load();
                AddOn.tblAddOnRow row = addOns.tblAddOn.FirstOrDefault(r => string.Equals(r.AddOnGuid, manifest.Guid, StringComparison.OrdinalIgnoreCase));
                if (row != null)
                {
                    int compared = System.Version.TryParse(manifest.Version, out Version found) && System.Version.TryParse(row.AddOnVersion, out Version installed)
                        ? found.CompareTo(installed) : string.CompareOrdinal(manifest.Version, row.AddOnVersion);
                    if (compared < 0)
                        throw new ResultException(ResultCode.CannotInstallPackageVersion, row.AddOnTitle + " " + row.AddOnVersion + " is installed.");
                    if (compared == 0)
                        throw new ResultException(ResultCode.PackageApplied, row.AddOnTitle + " " + row.AddOnVersion + " is installed.");
                }
                else
                {
                    row = (AddOn.tblAddOnRow)addOns.tblAddOn.NewRow();
                    row["AddOnID"] = addOns.tblAddOn.Select(r => r.AddOnID).DefaultIfEmpty(0).Max() + 1;
                    addOns.tblAddOn.Rows.Add(row);
                }

                string folder = Path.Combine(Store, manifest.Guid);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
                using (PackageFile file = PackageFile.Open(package))
                    row["AddOnManifest"] = file.Unpack(componentName, addOnHash, folder);
                row["AddOnTitle"] = manifest.Name;
                row["AddOnGuid"] = manifest.Guid;
                row["AddOnVersion"] = manifest.Version;
                row["AddOnDateOfPackaging"] = DateTime.TryParse(manifest.CreationDate, out DateTime packaged) ? (object)packaged : DBNull.Value;
                row["AddOnIsSage200CoreComponent"] = 0;
                Save(addOns);
                return "Installed " + manifest.Name + " " + manifest.Version + ".";
            });
            return false;
        }

        public static bool AddOnUninstallationConflicts(IWin32Window owner, int addOnId, out RequirementConflicts requirements,
            out FileNameConflicts files, out FeatureConflicts features)
        {
            requirements = new RequirementConflicts();
            files = new FileNameConflicts();
            features = new FeatureConflicts();
            AddOn addOns = Load();
            AddOn.tblAddOnRow row = addOns.tblAddOn.FirstOrDefault(r => r.AddOnID == addOnId);
            if (row == null) return true;

            // The stand-in's manifests name no requirements, and each add-on's files sit in its own folder: those tables stay empty.
            requirements.Tables.Add("Requirement").Columns.Add("AddOnTitle");
            files.Tables.Add("FileName").Columns.Add("Path");
            DataTable defined = features.Tables.Add("FeatureLock");
            defined.Columns.Add("Feature");
            defined.Columns.Add("AddOnTitle");
            Manifest mine = ManifestOf(row);
            foreach (AddOn.tblAddOnRow other in addOns.tblAddOn.Where(r => r.AddOnID != addOnId))
            {
                foreach (string feature in mine.DefinesFeatures.Intersect(ManifestOf(other).DefinesFeatures, StringComparer.OrdinalIgnoreCase))
                    defined.Rows.Add(feature, other.AddOnTitle);
            }
            return false;
        }

        public static bool AddOnUninstall(IWin32Window owner, Guid task, int addOnId, RequirementConflicts requirements,
            FileNameConflicts files, FeatureConflicts features)
        {
            Run(task, () =>
            {
                AddOn addOns = Load();
                AddOn.tblAddOnRow row = addOns.tblAddOn.FirstOrDefault(r => r.AddOnID == addOnId);
                if (row == null)
                    throw new ResultException(ResultCode.IncorrectVersionForUpdate, "No add-on " + addOnId + " is installed.");
                if (row.AddOnIsSage200CoreComponent != 0)
                    throw new ResultException(ResultCode.PackageApplied, row.AddOnTitle + " is a core component.");

                string folder = Path.Combine(Store, row.AddOnGuid);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                string title = row.AddOnTitle;
                row.Delete();
                Save(addOns);
                return "Uninstalled " + title + ".";
            });
            return false;
        }

        public static bool AddOnGetProgressStatus(IWin32Window owner, Guid task, out AsyncTaskStatus status)
        {
            lock (Tasks) Tasks.TryGetValue(task, out status);
            return status != null;
        }

        public static bool AddOnDeleteAsyncTask(IWin32Window owner, Guid task)
        {
            lock (Tasks) return Tasks.Remove(task);
        }

        public static bool GetAsyncTaskStatus(IWin32Window owner, string server, Guid task, out AsyncTaskStatus status) =>
            AddOnGetProgressStatus(owner, task, out status);

        public static bool DeleteAsyncTask(IWin32Window owner, string server, Guid task) => AddOnDeleteAsyncTask(owner, task);

        /// <summary>The companies: the .db files of the data folder (the server is that folder).</summary>
        public static bool CompanyGetList(IWin32Window owner, out Company companies)
        {
            companies = new Company();
            string server = Sage.Accounting.Application.DataFolder;
            int id = 0;
            if (Directory.Exists(server))
                foreach (string file in Directory.GetFiles(server, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    companies.tblCompany.Rows.Add(++id, Path.GetFileNameWithoutExtension(file), server, Path.GetFileName(file));
            return true;
        }

        /// <summary>Runs the installed add-ons' database scripts that the company database has not had yet.</summary>
        public static bool CompanyDBStartUpdate(IWin32Window owner, Guid task, string server, string database)
        {
            Run(task, () => UpdateCompanyDatabase(Path.Combine(server, database), (connection, row, manifest, applied) =>
            {
                foreach (DBScript script in manifest.Files.OfType<DBScript>().Where(s => s.Version > applied).OrderBy(s => s.Version))
                {
                    using (var command = new SqliteCommand(System.IO.File.ReadAllText(Path.Combine(Store, row.AddOnGuid, script.Path)), connection))
                        command.ExecuteNonQuery();
                    applied = script.Version;
                }
                return applied;
            }));
            return false;
        }

        /// <summary>Records against the company the add-on versions its database now serves.</summary>
        public static bool CompanyStartUpdate(IWin32Window owner, Guid task, string server, string database, int companyId)
        {
            Run(task, () => UpdateCompanyDatabase(Path.Combine(server, database), (connection, row, manifest, applied) => applied, true));
            return false;
        }

        private static string UpdateCompanyDatabase(string path, Func<SqliteConnection, AddOn.tblAddOnRow, Manifest, int, int> update, bool recordVersion = false)
        {
            if (!System.IO.File.Exists(path))
                throw new ResultException(ResultCode.DatabaseVersionMismatch, "There is no database " + path + ".");
            var done = new List<string>();
            using (var connection = new SqliteConnection("Data Source=" + path + ";Version=3"))
            {
                connection.Open();
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    new SqliteCommand("CREATE TABLE IF NOT EXISTS AddOnDatabaseVersion (AddOnGuid TEXT PRIMARY KEY, AddOnTitle TEXT, " +
                        "ScriptVersion INTEGER NOT NULL DEFAULT 0, AddOnVersion TEXT)", connection).ExecuteNonQuery();
                    foreach (AddOn.tblAddOnRow row in Load().tblAddOn)
                    {
                        var read = new SqliteCommand("SELECT ScriptVersion, AddOnVersion FROM AddOnDatabaseVersion WHERE AddOnGuid = @g", connection);
                        read.Parameters.AddWithValue("@g", row.AddOnGuid);
                        int applied = 0;
                        object version = DBNull.Value;
                        using (SqliteDataReader reader = read.ExecuteReader())
                            if (reader.Read()) { applied = Convert.ToInt32(reader[0]); version = reader[1]; }
                        try
                        {
                            applied = update(connection, row, ManifestOf(row), applied);
                        }
                        catch (Exception ex) when (!(ex is ResultException))
                        {
                            throw new ResultException(ResultCode.ErrorsModifyingDatabase, row.AddOnTitle + ": " + ex.Message);
                        }
                        var write = new SqliteCommand("INSERT OR REPLACE INTO AddOnDatabaseVersion VALUES (@g, @t, @s, @v)", connection);
                        write.Parameters.AddWithValue("@g", row.AddOnGuid);
                        write.Parameters.AddWithValue("@t", row.AddOnTitle);
                        write.Parameters.AddWithValue("@s", applied);
                        write.Parameters.AddWithValue("@v", recordVersion ? row.AddOnVersion : version);
                        write.ExecuteNonQuery();
                        done.Add(row.AddOnTitle + " " + (recordVersion ? row.AddOnVersion : "v" + applied));
                    }
                    transaction.Commit();
                }
            }
            return string.Join(", ", done);
        }

        private static void Run(Guid task, Func<string> work)
        {
            AsyncTaskStatus status;
            try
            {
                status = new AsyncTaskStatus { Status = GeneralResultCode.Failed, Result = work() };
            }
            catch (ResultException ex)
            {
                status = new AsyncTaskStatus { Status = GeneralResultCode.Error, Result = new ResultInfo { ResultID = ex.Code, Message = ex.Message }.Serialize() };
            }
            catch (Exception ex)
            {
                status = new AsyncTaskStatus { Status = GeneralResultCode.Error, Result = ex.Message };
            }
            lock (Tasks) Tasks[task] = status;
        }

        private class ResultException : Exception
        {
            public ResultException(ResultCode code, string message) : base(message) { Code = code; }
            public ResultCode Code { get; }
        }
    }
}
