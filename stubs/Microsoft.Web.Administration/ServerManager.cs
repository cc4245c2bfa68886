// Stands in for IIS's Microsoft.Web.Administration: the sites, applications and application pools that
// applicationHost.config would hold are kept in one JSON file, named by the IIS_CONFIG environment variable
// (default: IIS/applicationHost.json in the machine's common application data folder). A missing file is a
// fresh IIS: "Default Web Site" on *:80 with the DefaultAppPool. Nothing is served: a pool's state is recorded only.
// A file that cannot be read as one throws COMException, as IIS does for a bad configuration file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting = 0, Started = 1, Stopping = 2, Stopped = 3, Unknown = 4 }

    public enum ManagedPipelineMode { Integrated = 0, Classic = 1 }

    public enum ProcessModelIdentityType { LocalSystem = 0, LocalService = 1, NetworkService = 2, SpecificUser = 3, ApplicationPoolIdentity = 4 }

    public sealed class ServerManager : IDisposable
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public ServerManager()
        {
            var config = File.Exists(ConfigPath) ? Read() : Config.FreshIis();
            Sites = config.Sites;
            ApplicationPools = config.ApplicationPools;
            foreach (var pool in ApplicationPools)
                pool.Manager = this;
            ApplicationPools.Manager = this;
        }

        public static string ConfigPath => Environment.GetEnvironmentVariable("IIS_CONFIG") is { Length: > 0 } path
            ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IIS", "applicationHost.json");

        public SiteCollection Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        public void CommitChanges() => Write(new Config { Sites = Sites, ApplicationPools = ApplicationPools });

        /// <summary>A pool's Start and Stop take effect at once, as in IIS, without the other uncommitted changes.</summary>
        internal void WriteState(string pool, ObjectState state)
        {
            var config = File.Exists(ConfigPath) ? Read() : new Config { Sites = Sites, ApplicationPools = ApplicationPools };
            var stored = config.ApplicationPools[pool] ?? throw new InvalidOperationException($"The application pool '{pool}' is not committed.");
            stored.State = state;
            Write(config);
        }

        private static Config Read()
        {
            try
            {
                return JsonSerializer.Deserialize<Config>(File.ReadAllText(ConfigPath), Options);
            }
            catch (JsonException ex)
            {
                throw new COMException($"Cannot read configuration file {ConfigPath}: {ex.Message}", unchecked((int)0x8007000D));
            }
        }

        private static void Write(Config config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config, Options));
        }

        /// <summary>
        /// Empty: the JSON file is read in the constructor and written by CommitChanges and by a
        /// pool's Start and Stop, so nothing stays open, whereas the library's Dispose frees the
        /// configuration it loaded.
        /// </summary>
        public void Dispose()
        {
        }

        private sealed class Config
        {
            public SiteCollection Sites { get; set; } = new SiteCollection();
            public ApplicationPoolCollection ApplicationPools { get; set; } = new ApplicationPoolCollection();

            public static Config FreshIis()
            {
                var config = new Config();
                var site = new Site { Name = "Default Web Site", Id = 1 };
                site.Bindings.Add(new Binding { Protocol = "http", BindingInformation = "*:80:" });
                site.Applications.Add("/", @"%SystemDrive%\inetpub\wwwroot");
                config.Sites.Add(site);
                config.ApplicationPools.Add("DefaultAppPool").State = ObjectState.Started;
                return config;
            }
        }
    }

    public sealed class SiteCollection : List<Site>
    {
        public Site this[string name] => this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class Site
    {
        public string Name { get; set; }
        public long Id { get; set; }
        public List<Binding> Bindings { get; set; } = new List<Binding>();
        public ApplicationCollection Applications { get; set; } = new ApplicationCollection();
    }

    public sealed class Binding
    {
        public string Protocol { get; set; }
        public string BindingInformation { get; set; }
    }

    public sealed class ApplicationCollection : List<Application>
    {
        public Application this[string path] => this.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));

        public Application Add(string path, string physicalPath)
        {
            var app = new Application { Path = path };
            app.VirtualDirectories.Add(new VirtualDirectory { Path = "/", PhysicalPath = physicalPath });
            Add(app);
            return app;
        }
    }

    public sealed class Application
    {
        public string Path { get; set; }
        public string ApplicationPoolName { get; set; } = "DefaultAppPool";
        public VirtualDirectoryCollection VirtualDirectories { get; set; } = new VirtualDirectoryCollection();
    }

    public sealed class VirtualDirectoryCollection : List<VirtualDirectory>
    {
        public VirtualDirectory this[string path] => this.FirstOrDefault(v => v.Path == path);
    }

    public sealed class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public sealed class ApplicationPoolCollection : List<ApplicationPool>
    {
        internal ServerManager Manager { get; set; }

        public ApplicationPool this[string name] => this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool { Name = name, Manager = Manager };
            Add(pool);
            return pool;
        }
    }

    public sealed class ApplicationPool
    {
        internal ServerManager Manager { get; set; }

        public string Name { get; set; }
        public string ManagedRuntimeVersion { get; set; } = "v4.0";
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
        public ApplicationPoolProcessModel ProcessModel { get; set; } = new ApplicationPoolProcessModel();
        public ObjectState State { get; set; } = ObjectState.Stopped;

        public ObjectState Start() => Set(ObjectState.Started);

        public ObjectState Stop() => Set(ObjectState.Stopped);

        private ObjectState Set(ObjectState state)
        {
            Manager.WriteState(Name, state);
            return State = state;
        }
    }

    public sealed class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType { get; set; } = ProcessModelIdentityType.ApplicationPoolIdentity;
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool LoadUserProfile { get; set; }
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromMinutes(20);
    }
}
