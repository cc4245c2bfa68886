using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace Draroro.Sage200.WebAPI.Tests
{
    /// <summary>A copy of the site in a temp folder, this assembly as its plugin, one API user, served by WebHost.exe.</summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// These values are written into Web.config and the user table below.
        /// </summary>
        public const string Key = "test-refresh-key";
        public const string User = "api";
        public const string Password = "Secret-123";

        private readonly Process _host;

        public string Site { get; }
        public string SageData { get; }
        public HttpClient Http { get; }

        public SiteFixture() : this(new string[0])
        {
        }

        /// <param name="appSettings">More appSettings: key, value, key, value...</param>
        protected SiteFixture(params string[] appSettings)
        {
            string here = Path.GetDirectoryName(typeof(SiteFixture).Assembly.Location);
            // Walks up from this assembly's folder to the first one holding
            // 001_DraroroSage200WebAPI/Web.config.
            string repo = here;
            while (!File.Exists(Path.Combine(repo, "001_DraroroSage200WebAPI", "Web.config"))) repo = Path.GetDirectoryName(repo);
            string source = Path.Combine(repo, "001_DraroroSage200WebAPI");

            // A fresh folder for each fixture, so fixtures never share files.
            Site = Path.Combine(Path.GetTempPath(), "webapi-site-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Site, "bin", "Plugins"));
            Directory.CreateDirectory(Path.Combine(Site, "App_Data"));
            File.Copy(Path.Combine(source, "Global.asax"), Path.Combine(Site, "Global.asax"));
            foreach (var file in Directory.GetFiles(Path.Combine(source, "bin")))
                File.Copy(file, Path.Combine(Site, "bin", Path.GetFileName(file)));
            foreach (var file in Directory.GetFiles(Path.Combine(source, "bin", "Plugins")))
                File.Copy(file, Path.Combine(Site, "bin", "Plugins", Path.GetFileName(file)));
            // Overwrites, as the site's bin may already hold the same xunit files.
            foreach (var file in Directory.GetFiles(here, "xunit.*.dll"))
                File.Copy(file, Path.Combine(Site, "bin", Path.GetFileName(file)), true);
            // Copied without overwrite: this throws if the source bin/Plugins already holds a file
            // of this name.
            File.Copy(typeof(SiteFixture).Assembly.Location, Path.Combine(Site, "bin", "Plugins", "Draroro.Sage200.WebAPI.Tests.dll"));

            var config = XDocument.Load(Path.Combine(source, "Web.config"));
            var settings = config.Root.Element("appSettings");
            void Set(string key, string value)
            {
                // Existing entries for the key are removed first, so each key appears once and the
                // last Set wins.
                settings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
                settings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
            }
            Set("Plugins:RefreshKey", Key);
            Set("Plugins:DisableControllers", "*.hiddenController");
            Set("Auth:DisableFor", "Draroro.Sage200.WebAPI.Tests.openController");
            Set("Plugins:TestCompanies", "Acme");
            // Taken in pairs, so an odd count throws; {site} becomes the site's path.
            for (int i = 0; i < appSettings.Length; i += 2) Set(appSettings[i], appSettings[i + 1].Replace("{site}", Site));
            // |DataDirectory| resolves to App_Data, where the database is created below; only the
            // first connection string is changed.
            config.Root.Element("connectionStrings").Element("add").SetAttributeValue("connectionString", "Data Source=|DataDirectory|/DraroroWebAPI.db");
            config.Root.Element("connectionStrings").Element("add").SetAttributeValue("providerName", "Mono.Data.Sqlite");
            config.Save(Path.Combine(Site, "Web.config"));

            using (var db = new SqliteConnection("Data Source=" + Path.Combine(Site, "App_Data", "DraroroWebAPI.db")))
            {
                db.Open();
                using (var command = db.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE AspNetUsers (Id TEXT PRIMARY KEY, UserName TEXT, PasswordHash TEXT); INSERT INTO AspNetUsers VALUES ('1', @name, @hash)";
                    command.Parameters.AddWithValue("@name", User);
                    // Hashed by the site's own hasher, so the site can verify Password.
                    command.Parameters.AddWithValue("@hash", Draroro.Sage200.WebAPI.Setup.Core.IdentityPasswordHasher.Hash(Password));
                    command.ExecuteNonQuery();
                }
            }

            // One empty stand-in Sage company.
            SageData = Path.Combine(Site, "Sage200Data");
            Directory.CreateDirectory(SageData);
            // An empty file named for the one company in Plugins:TestCompanies; SAGE200_DATA
            // points the host at this folder.
            File.WriteAllBytes(Path.Combine(SageData, "Acme.db"), new byte[0]);

            int port = FreePort();
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(here, "WebHost.exe") + "\" \"" + Site + "\" " + port) { UseShellExecute = false };
            start.EnvironmentVariables["SAGE200_DATA"] = SageData;
            _host = Process.Start(start);
            Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromMinutes(2) };

            // Waits until the host answers at all; any status will do.
            for (var started = DateTime.UtcNow; ; Thread.Sleep(500))
            {
                try
                {
                    Http.GetAsync("v1/host/plugins").Result.Dispose();
                    break;
                }
                catch (AggregateException) when (DateTime.UtcNow - started < TimeSpan.FromSeconds(90) && !_host.HasExited)
                {
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Http.Dispose();
            // Kill only a host still running; then wait up to 10 seconds for it to exit.
            if (!_host.HasExited) _host.Kill();
            _host.WaitForExit(10000);
            // A file still locked leaves the folder behind rather than failing the dispose.
            try { Directory.Delete(Site, true); } catch (IOException) { }
        }
    }
}
