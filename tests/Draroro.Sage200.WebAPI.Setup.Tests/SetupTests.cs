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
using Xunit;

namespace Draroro.Sage200.WebAPI.Setup.Tests
{
    public class SetupTests
    {
        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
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
                Entry("package.json", "{\"version\":\"1.0.0.0\",\"build\":\"" + build + "\",\"commit\":\"0123456789abc\"}");
            }
            return path;
        }

        [Fact]
        public void InstallWritesSageKeysAndConnectionAndUpgradeKeepsTheSiteSettings()
        {
            string folder = TempFolder();
            string site = Path.Combine(folder, "Web.config");
            File.WriteAllText(site, "<configuration><appSettings><add key=\"NextOrdersFolder\" value=\"x\" /><add key=\"ApplicationRoot\" value=\"old\" /></appSettings></configuration>");

            WebConfigFile.ApplyInstall(site, new Dictionary<string, string> { ["ApplicationRoot"] = @"\\sage\Sage", ["ServiceBaseAddress"] = "" },
                SqlTarget.SiteConnectionString("SQL1", "DraroroWebAPI"));

            Assert.Equal(@"\\sage\Sage", WebConfigFile.AppSetting(site, "ApplicationRoot"));
            Assert.Null(WebConfigFile.AppSetting(site, "ServiceBaseAddress"));
            Assert.Null(WebConfigFile.AppSetting(site, "NextOrdersFolder"));
            Assert.Equal(("SQL1", "DraroroWebAPI"), SqlTarget.Parse(WebConfigFile.ConnectionString(site, WebConfigFile.AuthConnectionName)));

            string package = Path.Combine(folder, "Web.package.config");
            File.WriteAllText(package, "<configuration><appSettings><add key=\"ApplicationRoot\" value=\"\" /><add key=\"Plugins:Watch\" value=\"true\" /></appSettings><connectionStrings /></configuration>");
            var merged = WebConfigFile.MergeForUpgrade(site, package);

            Assert.Equal(@"\\sage\Sage", WebConfigFile.AppSetting(package, "ApplicationRoot"));
            Assert.Equal(new[] { "Plugins:Watch" }, merged.NewKeys);
            Assert.Equal(2, merged.Carried);
            Assert.NotNull(WebConfigFile.ConnectionString(package, WebConfigFile.AuthConnectionName));
        }

        [Fact]
        public void FindTakesTheNewestPackageBesideSetupAndExtractsIt()
        {
            string folder = TempFolder();
            File.SetLastWriteTimeUtc(Package(folder, "Draroro.Sage200.WebAPI-1.zip", "1.0-old"), DateTime.UtcNow.AddDays(-1));
            Package(folder, "Draroro.Sage200.WebAPI-2.zip", "2.0-new");
            File.WriteAllText(Path.Combine(folder, "Other.zip"), "not a package");

            SitePackage package = SitePackage.Find(null, folder);

            Assert.Equal("2.0-new (0123456)", package.Info.Display);
            string staged = package.ExtractToTemp();
            Assert.True(File.Exists(Path.Combine(staged, "site", "Web.config")));
            Assert.True(File.Exists(Path.Combine(staged, "DraroroWebAPI.sql")));
            Assert.Throws<InvalidDataException>(() => SitePackage.FromFile(Path.Combine(folder, "Other.zip")));
        }

        [Fact]
        public void PasswordHashVerifiesOnlyTheSamePassword()
        {
            string hash = IdentityPasswordHasher.Hash("Secret-1");

            Assert.Equal(49, Convert.FromBase64String(hash).Length);
            Assert.True(IdentityPasswordHasher.Verify(hash, "Secret-1"));
            Assert.False(IdentityPasswordHasher.Verify(hash, "secret-1"));
        }

        [Fact]
        public void ScriptSplitsOnGoFromTheUseLineRetargeted()
        {
            string script = "CREATE DATABASE [DraroroWebAPI]\r\nGO\r\nUSE [draroroWebAPI]\r\ngo\r\nCREATE TABLE [dbo].[AspNetUsers] (Id int)\r\n  GO  \r\nCREATE INDEX IX ON [dbo].[AspNetUsers] (Id) -- GOOD\r\nGO\r\n";

            var batches = WebApiDatabase.ObjectBatches(script, "ApiUsers");

            Assert.Equal(3, batches.Count);
            Assert.Equal("USE [ApiUsers]", batches[0].Trim());
            Assert.Contains("-- GOOD", batches[2]);
            Assert.Throws<ArgumentException>(() => WebApiDatabase.ObjectBatches(script, "x]; DROP"));
        }

        [Fact]
        public async Task ProbeReadsTheSiteStatusAndSignInWithTheKey()
        {
            int port;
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
            Assert.Equal("g3", check.Status.Generation);
            Assert.Equal("Demo", check.Probe.Company);
            Assert.All(check.Lines(), line => Assert.Equal(CheckOutcome.Pass, line.Outcome));
        }

        [Fact]
        public async Task IisKeepsPoolAppAndBindingAcrossManagers()
        {
            Environment.SetEnvironmentVariable("IIS_CONFIG", Path.Combine(TempFolder(), "applicationHost.json"));
            try
            {
                Iis.ConfigurePool("DraroroWebAPI", @"CORP\sageapi", "pw");
                Iis.EnsureApp("Default Web Site", "Draroro.Sage200.WebAPI", "/srv/api", "DraroroWebAPI");
                Iis.StartPool("DraroroWebAPI");

                Assert.Equal(new[] { "Default Web Site" }, Iis.Sites());
                Assert.Equal(new IisApp("Default Web Site", "/Draroro.Sage200.WebAPI", "/srv/api", "DraroroWebAPI"), Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI/"));
                Assert.Equal(new IisPool("DraroroWebAPI", "SpecificUser", @"CORP\sageapi", true, "v4.0", "Integrated", "Started"), Iis.FindPool("DraroroWebAPI"));
                Assert.Equal(new[] { "Default Web Site/Draroro.Sage200.WebAPI" }, Iis.AppsUsingPool("DraroroWebAPI"));
                Assert.Equal("http://localhost/", Iis.BaseUrl("Default Web Site"));

                await Iis.StopPoolAsync("DraroroWebAPI", CancellationToken.None);
                Assert.Equal("Stopped", Iis.FindPool("DraroroWebAPI").State);
                Assert.True(Iis.RemoveApp("Default Web Site", "Draroro.Sage200.WebAPI"));
                Assert.True(Iis.RemovePool("DraroroWebAPI"));
                Assert.Null(Iis.FindApp("Default Web Site", "Draroro.Sage200.WebAPI"));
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
            var results = PrerequisiteChecker.Run(null, null, new[] { "Default Web Site" });

            Assert.Equal(new[] { CheckOutcome.Fail, CheckOutcome.Fail, CheckOutcome.Pass }, results.Select(r => r.Outcome).ToArray());

            var backend = new Installer(null);
            var error = await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() =>
                backend.CheckSqlAsync(new SqlTarget("localhost,1", false, "sa", "pw"), "DraroroWebAPI", CancellationToken.None));
            Assert.NotEmpty(error.Message);
        }
    }
}
