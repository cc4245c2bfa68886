using Microsoft.Data.SqlClient;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// A place to run a Site Database script against, as Sage's integrated
/// security or as SQL Server's own sa.
/// </summary>
public sealed record SqlTarget(
    string Server, bool WindowsAuthentication, string? UserName = null, string? Password = null)
{
    /// <summary>The connection string for a database on the server - master, for CREATE DATABASE and for reading the catalog.</summary>
    public string AdminConnectionString(string database = "master")
    {
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = Server,
            InitialCatalog = database,
            // Setup does not refuse a server just for what its certificate is signed by.
            Encrypt = SqlConnectionEncryptOption.Optional,
            TrustServerCertificate = true,
            ConnectTimeout = 15,
            ApplicationName = "Draroro Sage 200 Web API Setup",
        };
        if (WindowsAuthentication)
            builder.IntegratedSecurity = true;
        else { builder.UserID = UserName; builder.Password = Password; }
        return builder.ConnectionString;
    }

    /// <summary>
    /// The Site Database's connection string - exactly what the Sage installer
    /// and the rest of the API write in DatabaseSetup, so the database
    /// Setup creates is one the add-ons (and Database Setup itself) recognise.
    /// </summary>
    public static string SiteConnectionString(string server, string database)
        => $"Data Source={server};Initial Catalog={database};Integrated Security=SSPI;MultipleActiveResultSets=True;App=EntityFramework";

    /// <summary>The server and database a connection string points at, or (null, null) if it isn't one.</summary>
    public static (string? Server, string? Database) Parse(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString)) return (null, null);
        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            return (builder.DataSource, builder.InitialCatalog);
        }
        catch (ArgumentException) { return (null, null); } // malformed - treat as none
    }

    /// <summary>SQL Server instances installed on this machine, as typed after -server.</summary>
    public static IReadOnlyList<string> LocalInstances()
    {
        var names = new List<string>();
        try
        {
            using var registry = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var instances = registry.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
            foreach (var name in instances?.GetValueNames() ?? [])
                names.Add(string.Equals(name, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                    ? Environment.MachineName
                    : $@"{Environment.MachineName}\{name}");
        }
        catch (Exception ex) when (ex is System.Security.SecurityException
                                       or UnauthorizedAccessException or IOException) { }
        return names.Order(StringComparer.OrdinalIgnoreCase).ToList();
    }
}

/// <summary>An add-on the Web API needs installed first, as read from the package.</summary>
public sealed record RequiredAddOn(string Guid, string Name);

/// <summary>One required add-on, as the server sees it right now.</summary>
public sealed record AddOnState(RequiredAddOn AddOn, bool Installed, string? Title, string? Version);

/// <summary>
/// What Setup found about the server and the Site Database, in the order it
/// hits each - and what the report shows.
/// </summary>
public sealed record SqlCheck(
    string Server, string SignedInAs, bool CanCreateDatabase, bool DatabaseExists,
    bool IdentityTablesPresent, IReadOnlyList<AddOnState> AddOns)
{
    /// <summary>Whether every add-on the Web API needs is on this server.</summary>
    public bool AddOnsInstalled => AddOns.All(a => a.Installed);
}
