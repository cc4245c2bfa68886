using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Draroro.Sage200.WebAPI.Setup.Core;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

namespace Draroro.Sage200.WebAPI.Setup.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so Dispose runs after each one. Tests in one class run
    /// one at a time, so the per-test environment variables don't clash.
    /// </summary>
    public class SetupTests : IDisposable, IClassFixture<SetupTests.DataFolders>
    {
        /// <summary>Setup's install record and logs, and the registry's HKLM: read at their first use only, so one folder
        /// serves all the tests and is removed after them.</summary>
        public class DataFolders : IDisposable
        {
            /// <summary>
            /// A new GUID per run keeps the folder apart from other runs.
            /// </summary>
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));

            public DataFolders()
            {
                // Set in the fixture's constructor, before any test reaches Setup or the registry.
                Environment.SetEnvironmentVariable("SETUP_DATA", Path.Combine(_folder, "setup"));
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_folder, "registry"));
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("SETUP_DATA", null);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
                if (Directory.Exists(_folder))
                    Directory.Delete(_folder, true);
            }
        }

        private readonly List<string> _folders = new List<string>();     // the test's folders, removed whatever its result

        public void Dispose()
        {
            // Cleared after each test so the next one can't use this test's IIS or SQL folders.
            Environment.SetEnvironmentVariable("IIS_CONFIG", null);
            Environment.SetEnvironmentVariable("SQLSERVER_DATA", null);
            foreach (string folder in _folders.Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        private string TempFolder()
        {
            // Every temp folder is registered, so Dispose removes it even when the test fails.
            return Removed(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"))).FullName);
        }

        private string Removed(string folder)
        {
            _folders.Add(folder);
            return folder;
        }

        private static string Package(string folder, string name, string build)
        {
            string path = Path.Combine(folder, name);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Entry(string entry, string text)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                    writer.Write(text);
                }
                Entry("site/bin/Draroro.Sage200.WebAPI.dll", "MZ");
                Entry("site/Web.config", "<configuration><appSettings /></configuration>");
                Entry("DraroroWebAPI.sql", "USE [DraroroWebAPI]\nGO\n");
                // The build and commit make up Info.Display. For example "2.0-new" and commit
                // "0123456789abc" show as "2.0-new (0123456)".
                Entry("package.json", "{\"version\":\"1.0.0.0\",\"build\":\"" + build + "\",\"commit\":\"0123456789abc\"}");
            }
            return path;
        }

        /// <summary>
        /// Installs the package built into Setup as the wizard does, on a server made in a temporary folder: the IIS and
        /// SQL Server stand-ins (Sage200Configuration with the two add-ons), Sage 200's common settings, and its registry key
        /// in the HKLM of DataFolders.
        /// </summary>
        private async Task<(Installer Installer, InstallRequest Request, InstallResult Result)> InstallAsync()
        {
            string folder = TempFolder(), sql = Directory.CreateDirectory(Path.Combine(folder, "sql")).FullName;
            // Set before the Installer is built so every IIS and SQL step uses this test's folder.
            Environment.SetEnvironmentVariable("IIS_CONFIG", Path.Combine(folder, "applicationHost.json"));
            Environment.SetEnvironmentVariable("SQLSERVER_DATA", sql);
            string sage = Directory.CreateDirectory(Path.Combine(folder, "AppServices")).FullName;
            File.WriteAllText(Path.Combine(sage, SageServer.CommonSettingsFile),
                "<configuration><appSettings><add key=\"ServiceBaseAddress\" value=\"http://127.0.0.1:10443/\" /><add key=\"ApplicationRoot\" value=\"/srv/sage\" /></appSettings></configuration>");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sage\Sage200\2024"))
                key.SetValue("INSTALLERWEBPAGEFOLDER", Path.Combine(sage, "Web", "Installer"));
            // CREATE TABLE IF NOT EXISTS lets the same statement run once per add-on. GUIDs are
            // stored in upper case.
            foreach (var addOn in WebApiDatabase.RequiredAddOns)
                Sql(Path.Combine(sql, "Sage200Configuration.db"), "CREATE TABLE IF NOT EXISTS tblAddOn (AddOnGuid TEXT, AddOnTitle TEXT, AddOnVersion TEXT); " +
                    "INSERT INTO tblAddOn VALUES (@guid, @title, '1.0')", ("@guid", addOn.Guid.ToUpperInvariant()), ("@title", addOn.Name));

            // A null path takes the package built into Setup.
            var installer = new Installer(SitePackage.Find(null, folder));
            // "api" is the API user name looked up in AspNetUsers below.
            var request = new InstallRequest(new SqlTarget("SQL1", true), "DraroroWebAPI", new PoolIdentity(@"CORP\sageapi", "pw"),
                new SiteChoice("Default Web Site", "Draroro.Sage200.WebAPI", Path.Combine(folder, "site"), "DraroroWebAPI"), "api");
            return (installer, request, await installer.InstallAsync(request, new Progress<string>(), CancellationToken.None));
        }

        /// <summary>A statement on one of the SQL Server stand-in's database files: its first value.</summary>
        private static object Sql(string file, string sql, params (string Name, object Value)[] values)
        {
            using var db = new SqliteConnection("Data Source=" + file);
            using var command = new SqliteCommand(sql, db);
            db.Open();
            foreach (var (name, value) in values)
                command.Parameters.AddWithValue(name, value);
            // Returns the first column of the first row, or null when there is no row. A new
            // connection is opened per call.
            return command.ExecuteScalar();
        }

        private static string Database(string name) => Path.Combine(Environment.GetEnvironmentVariable("SQLSERVER_DATA"), name + ".db");

        [Fact]
        public async Task InstallMakesTheDatabaseSiteAndApiUserThatASecondInstallFinds()
        {
            var (installer, request, result) = await InstallAsync();
            string webConfig = Path.Combine(request.Site.PhysicalPath, "Web.config");

            Assert.Equal(result.RefreshKey, WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"));
            Assert.Equal(("SQL1", "DraroroWebAPI"), SqlTarget.Parse(WebConfigFile.ConnectionString(webConfig, WebConfigFile.AuthConnectionName)));
            Assert.True(File.Exists(Path.Combine(request.Site.PhysicalPath, "bin", "Plugins", "Draroro.Sage200.API.dll")));
            Assert.Equal(new IisApp("Default Web Site", "/Draroro.Sage200.WebAPI", request.Site.PhysicalPath, "DraroroWebAPI"), Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI"));
            Assert.Equal(@"CORP\sageapi", Iis.FindPool("DraroroWebAPI").UserName);
            Assert.True(IdentityPasswordHasher.Verify((string)Sql(Database("DraroroWebAPI"), "SELECT PasswordHash FROM AspNetUsers WHERE UserName = 'api'"), result.ApiPassword));
            Assert.Equal("db_owner", Sql(Database("DraroroWebAPI"), @"SELECT role FROM database_role_members WHERE member = 'CORP\sageapi'"));

            // Checked after the first install and before the second.
            SqlCheck check = await installer.CheckSqlAsync(request.Sql, "DraroroWebAPI", CancellationToken.None);
            var again = await installer.InstallAsync(request, new Progress<string>(), CancellationToken.None);
            Assert.True(check.AddOnsInstalled && check.CanCreateDatabase && check.DatabaseExists && check.IdentityTablesPresent);
            // A second install keeps the existing user, so no new password is returned.
            Assert.Null(again.ApiPassword);
            Assert.Equal("The API user 'api' already exists: its password was not changed.", again.ApiUserNote);
        }

        [Fact]
        public async Task UpgradeReplacesTheFilesKeepingTheSiteSettings()
        {
            var (installer, request, result) = await InstallAsync();
            string webConfig = Path.Combine(request.Site.PhysicalPath, "Web.config");
            // Deleted so the upgrade has to put it back.
            File.Delete(Path.Combine(request.Site.PhysicalPath, "bin", "Draroro.Sage200.API.dll"));

            await installer.UpgradeAsync(new Progress<string>(), CancellationToken.None);

            Assert.True(File.Exists(Path.Combine(request.Site.PhysicalPath, "bin", "Draroro.Sage200.API.dll")));
            Assert.Equal(result.RefreshKey, WebConfigFile.AppSetting(webConfig, "Plugins:RefreshKey"));
            Assert.Equal(("SQL1", "DraroroWebAPI"), SqlTarget.Parse(WebConfigFile.ConnectionString(webConfig, WebConfigFile.AuthConnectionName)));
            Assert.Equal("Started", Iis.FindPool("DraroroWebAPI").State);
        }

        [Fact]
        public async Task RepairRemovesSageFromBinAndStartsThePool()
        {
            var (installer, request, _) = await InstallAsync();
            string sageInBin = Path.Combine(request.Site.PhysicalPath, "bin", "Sage.Common.dll");
            // A Sage assembly is placed in bin and the pool stopped, so repair must remove one and
            // start the other.
            File.WriteAllText(sageInBin, "MZ");
            await Iis.StopPoolAsync("DraroroWebAPI", CancellationToken.None);

            await installer.RepairAsync(new Progress<string>(), CancellationToken.None);

            Assert.False(File.Exists(sageInBin));
            Assert.Equal("Started", Iis.FindPool("DraroroWebAPI").State);
        }

        [Fact]
        public async Task ChangeAccountRunsThePoolAsTheNewAccountWithItsDatabaseAccess()
        {
            var (installer, request, _) = await InstallAsync();

            await installer.ChangeAccountAsync(new PoolIdentity(@"CORP\other", "pw2"), request.Sql, new Progress<string>(), CancellationToken.None);

            Assert.Equal(@"CORP\other", Iis.FindPool("DraroroWebAPI").UserName);
            Assert.Equal("db_owner", Sql(Database("DraroroWebAPI"), @"SELECT role FROM database_role_members WHERE member = 'CORP\other'"));
        }

        [Fact]
        public async Task UninstallRemovesTheAppPoolAndFilesAndKeepsTheDatabase()
        {
            var (installer, request, _) = await InstallAsync();

            await installer.UninstallAsync(true, new Progress<string>(), CancellationToken.None);

            Assert.Null(Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI"));
            Assert.Null(Iis.FindPool("DraroroWebAPI"));
            Assert.False(Directory.Exists(request.Site.PhysicalPath));
            // The site's Web.config is kept next to the removed folder as "<site
            // path>.Web.config.bak".
            Assert.True(File.Exists(request.Site.PhysicalPath + ".Web.config.bak"));
            Assert.False(installer.Snapshot().Installed);
            Assert.True(File.Exists(Database("DraroroWebAPI")));
        }

        [Fact]
        public void SavePackageWritesThePackageBuiltIntoSetup()
        {
            string folder = TempFolder();
            var installer = new Installer(SitePackage.Find(null, folder));
            string path = Path.Combine(folder, "Draroro.Sage200.WebAPI-" + installer.PackageInfo.Build + ".zip");

            installer.Package.SaveAs(path);

            Assert.Equal("built into Setup", installer.Package.Source);
            // Reading the saved file must give the same build display as the built-in package.
            Assert.Equal(installer.PackageInfo.Display, SitePackage.Find(path, folder).Info.Display);
            string staged = Removed(SitePackage.FromFile(path).ExtractToTemp());
            Assert.True(File.Exists(Path.Combine(staged, "DraroroWebAPI.sql")));
        }

        [Fact]
        public void InstallWritesSageKeysAndConnectionAndUpgradeKeepsTheSiteSettings()
        {
            string folder = TempFolder();
            string site = Path.Combine(folder, "Web.config");
            File.WriteAllText(site, "<configuration><appSettings><add key=\"NextOrdersFolder\" value=\"x\" /><add key=\"ApplicationRoot\" value=\"old\" /></appSettings></configuration>");

            // ApplicationRoot is overwritten. The empty ServiceBaseAddress and the unlisted
            // NextOrdersFolder both end up absent.
            WebConfigFile.ApplyInstall(site, new Dictionary<string, string> { ["ApplicationRoot"] = @"\\sage\Sage", ["ServiceBaseAddress"] = "" },
                SqlTarget.SiteConnectionString("SQL1", "DraroroWebAPI"));

            Assert.Equal(@"\\sage\Sage", WebConfigFile.AppSetting(site, "ApplicationRoot"));
            Assert.Null(WebConfigFile.AppSetting(site, "ServiceBaseAddress"));
            Assert.Null(WebConfigFile.AppSetting(site, "NextOrdersFolder"));
            Assert.Equal(("SQL1", "DraroroWebAPI"), SqlTarget.Parse(WebConfigFile.ConnectionString(site, WebConfigFile.AuthConnectionName)));

            string package = Path.Combine(folder, "Web.package.config");
            File.WriteAllText(package, "<configuration><appSettings><add key=\"ApplicationRoot\" value=\"\" /><add key=\"Plugins:Watch\" value=\"true\" /></appSettings><connectionStrings /></configuration>");
            // Writes into the package's file. The site's ApplicationRoot replaces the package's
            // empty one, and Plugins:Watch exists only in the package.
            var merged = WebConfigFile.MergeForUpgrade(site, package);

            Assert.Equal(@"\\sage\Sage", WebConfigFile.AppSetting(package, "ApplicationRoot"));
            Assert.Equal(new[] { "Plugins:Watch" }, merged.NewKeys);
            // The two carried are the settings the site still holds after ApplyInstall:
            // ApplicationRoot and the connection string asserted below.
            Assert.Equal(2, merged.Carried);
            Assert.NotNull(WebConfigFile.ConnectionString(package, WebConfigFile.AuthConnectionName));
        }

        [Fact]
        public void FindTakesTheNamedPackageAndExtractsIt()
        {
            string folder = TempFolder();
            Package(folder, "Draroro.Sage200.WebAPI-2.zip", "2.0-new");
            // A non-package zip in the same folder: Find must take the named file, and FromFile
            // must reject this one.
            File.WriteAllText(Path.Combine(folder, "Other.zip"), "not a package");

            SitePackage package = SitePackage.Find(Path.Combine(folder, "Draroro.Sage200.WebAPI-2.zip"), folder);

            Assert.Equal("2.0-new (0123456)", package.Info.Display);
            string staged = Removed(package.ExtractToTemp());
            Assert.True(File.Exists(Path.Combine(staged, "site", "Web.config")));
            Assert.True(File.Exists(Path.Combine(staged, "DraroroWebAPI.sql")));
            Assert.Throws<InvalidDataException>(() => SitePackage.FromFile(Path.Combine(folder, "Other.zip")));
        }

        [Fact]
        public void PasswordHashVerifiesOnlyTheSamePassword()
        {
            string hash = IdentityPasswordHasher.Hash("Secret-1");

            // 49 bytes fits the ASP.NET Identity v2 layout: one format byte, a 16-byte salt and a
            // 32-byte key.
            Assert.Equal(49, Convert.FromBase64String(hash).Length);
            Assert.True(IdentityPasswordHasher.Verify(hash, "Secret-1"));
            // Differs only in letter case, so verification is case-sensitive.
            Assert.False(IdentityPasswordHasher.Verify(hash, "secret-1"));
        }

        [Fact]
        public void ScriptSplitsOnGoFromTheUseLineRetargeted()
        {
            // GO is matched in any case and with surrounding spaces. "-- GOOD" is not a separator,
            // and the CREATE DATABASE batch before USE is dropped. That leaves 3 batches: USE,
            // CREATE TABLE, CREATE INDEX.
            string script = "CREATE DATABASE [DraroroWebAPI]\r\nGO\r\nUSE [draroroWebAPI]\r\ngo\r\nCREATE TABLE [dbo].[AspNetUsers] (Id int)\r\n  GO  \r\nCREATE INDEX IX ON [dbo].[AspNetUsers] (Id) -- GOOD\r\nGO\r\n";

            var batches = WebApiDatabase.ObjectBatches(script, "ApiUsers");

            Assert.Equal(3, batches.Count);
            Assert.Equal("USE [ApiUsers]", batches[0].Trim());
            Assert.Contains("-- GOOD", batches[2]);
            // A name that could close the bracket and add a statement is refused.
            Assert.Throws<ArgumentException>(() => WebApiDatabase.ObjectBatches(script, "x]; DROP"));
        }

        [Fact]
        public async Task ProbeReadsTheSiteStatusAndSignInWithTheKey()
        {
            int port;
            // Port 0 lets the OS pick a free port, which is freed again for HttpListener.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var keys = new List<string>();
            _ = Task.Run(async () =>
            {
                // Exactly two requests are served, probe and status, and both must carry the key
                // header.
                for (int i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    keys.Add(context.Request.Headers["X-Plugins-Key"]);
                    string body = context.Request.Url.AbsolutePath.EndsWith("/probe")
                        ? "{\"ok\":true,\"company\":\"Demo\",\"milliseconds\":42,\"companies\":[\"Demo\"]}"
                        : "{\"source\":\"SageAddOns\",\"generation\":\"/srv/shadow/g3/\",\"loaded\":[\"a.dll\",\"b.dll\"],\"sage\":{\"folder\":\"C:\\\\Sage\",\"consistency\":\"OK (2 candidates)\",\"staleInBin\":[]},\"warnings\":[]}";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });

            SiteCheck check = await SiteProbe.RunAsync($"http://127.0.0.1:{port}/", "/Draroro.Sage200.WebAPI/", "key-1", CancellationToken.None);

            Assert.True(check.Healthy, check.Error);
            Assert.Equal(new[] { "key-1", "key-1" }, keys);
            Assert.Equal(2, check.Status.Loaded);
            // The generation is the last segment of "/srv/shadow/g3/", which is "g3".
            Assert.Equal("g3", check.Status.Generation);
            Assert.Equal("Demo", check.Probe.Company);
            Assert.All(check.Lines(), line => Assert.Equal(CheckOutcome.Pass, line.Outcome));
        }

        [Fact]
        public async Task IisKeepsPoolAppAndBindingAcrossManagers()
        {
            // This test's own IIS file, reset in finally whatever the result.
            Environment.SetEnvironmentVariable("IIS_CONFIG", Path.Combine(TempFolder(), "applicationHost.json"));
            try
            {
                Iis.ConfigurePool("DraroroWebAPI", @"CORP\sageapi", "pw");
                Iis.EnsureApp("Default Web Site", "Draroro.Sage200.WebAPI", "/srv/api", "DraroroWebAPI");
                Iis.StartPool("DraroroWebAPI");

                Assert.Equal(new[] { "Default Web Site" }, Iis.Sites());
                // The app name with a trailing slash still finds the app, whose path is
                // "/Draroro.Sage200.WebAPI".
                Assert.Equal(new IisApp("Default Web Site", "/Draroro.Sage200.WebAPI", "/srv/api", "DraroroWebAPI"), Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI/"));
                Assert.Equal(new IisPool("DraroroWebAPI", "SpecificUser", @"CORP\sageapi", true, "v4.0", "Integrated", "Started"), Iis.FindPool("DraroroWebAPI"));
                Assert.Equal(new[] { "Default Web Site/Draroro.Sage200.WebAPI" }, Iis.AppsUsingPool("DraroroWebAPI"));
                Assert.Equal("http://localhost/", Iis.BaseUrl("Default Web Site"));

                await Iis.StopPoolAsync("DraroroWebAPI", CancellationToken.None);
                Assert.Equal("Stopped", Iis.FindPool("DraroroWebAPI").State);
                Assert.True(Iis.RemoveApp("Default Web Site", "Draroro.Sage200.WebAPI"));
                Assert.True(Iis.RemovePool("DraroroWebAPI"));
                Assert.Null(Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI"));
                // Removing a pool that no longer exists returns false rather than throwing.
                Assert.False(Iis.RemovePool("DraroroWebAPI"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("IIS_CONFIG", null);
            }
        }

        [Fact]
        public async Task ChecksReportMissingSageAndUnreachableSql()
        {
            // With no Sage and no SQL given, the first two checks fail. A listed site passes.
            var results = PrerequisiteChecker.Run(null, null, new[] { "Default Web Site" });

            Assert.Equal(new[] { CheckOutcome.Fail, CheckOutcome.Fail, CheckOutcome.Pass }, results.Select(r => r.Outcome).ToArray());

            // No package is needed just to check SQL.
            var backend = new Installer(null);
            var error = await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() =>
                backend.CheckSqlAsync(new SqlTarget("localhost,1", false, "sa", "pw"), "DraroroWebAPI", CancellationToken.None));
            Assert.NotEmpty(error.Message);
        }
    }
}
