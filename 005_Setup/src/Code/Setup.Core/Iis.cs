using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Web.Administration;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>
/// A read-only snapshot of an IIS application pool.
/// </summary>
public sealed record IisPool(string Name, string IdentityType, string? UserName, bool Enable32Bit, string Runtime, string Pipeline, string State);

/// <summary>
/// Inspection and management of local IIS through Microsoft.Web.Administration.
/// Everything here changes the local server, so callers run elevated.
/// </summary>
public static class Iis
{
    /// <summary>The names of all sites defined on this server.</summary>
    public static IReadOnlyList<string> Sites()
    {
        using var manager = new ServerManager();
        return manager.Sites.Select(s => s.Name).ToList();
    }

    /// <summary>The application under <paramref name="siteName"/> named with its <c>/Name</c> path, or null when it doesn't exist.</summary>
    public static IisApp? FindApp(string siteName, string appName)
    {
        using var manager = new ServerManager();
        // Applications are keyed by "/Name" path, so "Api/" and "/Api" both find "/Api". A missing
        // site yields null rather than throwing.
        var app = manager.Sites[siteName]?.Applications[AppPath(appName)];
        if (app is null)
            return null;
        // The root directory's path may hold environment variables such as %SystemDrive%, which
        // are expanded below.
        var root = app.VirtualDirectories["/"]?.PhysicalPath ?? "";
        return new IisApp(siteName, app.Path, Environment.ExpandEnvironmentVariables(root), app.ApplicationPoolName);
    }

    /// <summary>The named application pool, or null when it doesn't exist.</summary>
    [SuppressMessage("Interoperability", "CA1416", Justification = "Package targets Windows only.")]
    public static IisPool? FindPool(string name)
    {
        using var manager = new ServerManager();
        var pool = manager.ApplicationPools[name];
        if (pool is null)
            return null;

        string state;
        try
        {
            state = pool.State.ToString();
        }
        catch (COMException)
        {
            // The state can be unavailable; report it as "Unknown" rather than failing.
            state = "Unknown";
        }

        var model = pool.ProcessModel;
        // The user name is reported only for the Custom identity and is null for built-in
        // identities.
        var custom = model.IdentityType == ProcessModelIdentityType.SpecificUser;
        return new IisPool(
            pool.Name,
            model.IdentityType.ToString(),
            custom ? model.UserName : null,
            pool.Enable32BitAppOnWin64,
            pool.ManagedRuntimeVersion,
            pool.ManagedPipelineMode.ToString(),
            state);
    }

    /// <summary>"site" + "application" paths of every application bound to <paramref name="pool"/>.</summary>
    public static IReadOnlyList<string> AppsUsingPool(string pool)
    {
        using var manager = new ServerManager();
        // Pool names match case-insensitively. Entries look like "Default Web Site/Api".
        return manager.Sites
            .SelectMany(s => s.Applications
                .Where(a => string.Equals(a.ApplicationPoolName, pool, StringComparison.OrdinalIgnoreCase))
                .Select(a => s.Name + a.Path))
            .ToList();
    }

    /// <summary>The base URL of the site's web binding, http preferred; falls back to <c>http://localhost/</c>.</summary>
    public static string BaseUrl(string siteName)
    {
        using var manager = new ServerManager();
        var bindings = manager.Sites[siteName]?.Bindings;
        // http wins over https even when https is listed first. A site with neither protocol gets
        // the localhost fallback.
        var binding = bindings?.FirstOrDefault(b => b.Protocol == "http")
                      ?? bindings?.FirstOrDefault(b => b.Protocol == "https");
        return binding is null ? "http://localhost/" : BaseUrl(binding.Protocol, binding.BindingInformation);
    }

    /// <summary>Builds a url from a binding's protocol and "ip:port:host" binding information.</summary>
    internal static string BaseUrl(string protocol, string bindingInformation)
    {
        var parts = bindingInformation.Split(':');
        var port = parts.Length > 1 && int.TryParse(parts[^2], out var p) ? p : protocol == "https" ? 443 : 80;
        // An empty host part is an all-hosts binding, so localhost is used instead.
        var host = parts.Length > 2 && parts[^1].Length > 0 ? parts[^1] : "localhost";
        var defaultPort = protocol == "http" && port == 80 || protocol == "https" && port == 443;
        return $"{protocol}://{host}{(defaultPort ? "" : $":{port}")}/";
    }

    /// <summary>
    /// Creates the pool when missing (.NET CLR 4.0, integrated pipeline, 32-bit enabled),
    /// switching to the Custom identity with the given credentials when a user name is given.
    /// </summary>
    public static void ConfigurePool(string name, string? userName = null, string? password = null)
    {
        using var manager = new ServerManager();
        // An existing pool is updated in place. The runtime, pipeline, bitness and process
        // settings below are reapplied on every call.
        var pool = manager.ApplicationPools[name] ?? manager.ApplicationPools.Add(name);
        pool.ManagedRuntimeVersion = "v4.0";
        pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
        pool.Enable32BitAppOnWin64 = true;
        // The pool identity loads its user profile.
        pool.ProcessModel.LoadUserProfile = true;
        // Idle timeout is disabled.
        pool.ProcessModel.IdleTimeout = TimeSpan.Zero;
        // With no user name the identity is left as it is. An existing pool keeps its identity,
        // and a new pool keeps the IIS default.
        if (userName is not null)
        {
            pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
            pool.ProcessModel.UserName = userName;
            // A missing password is stored as an empty string.
            pool.ProcessModel.Password = password ?? "";
        }
        // Nothing above reaches the configuration until this commit.
        manager.CommitChanges();
    }

    /// <summary>Creates the application at <paramref name="siteName"/><c>/</c><paramref name="appName"/> when missing (virtual directory at <paramref name="physicalPath"/>), then points it at <paramref name="pool"/>.</summary>
    public static void EnsureApp(string siteName, string appName, string physicalPath, string pool)
    {
        using var manager = new ServerManager();
        var site = manager.Sites[siteName] ?? throw new InvalidOperationException($"The IIS site '{siteName}' does not exist.");
        var app = site.Applications[AppPath(appName)];
        if (app is null)
        {
            // Adding with a physical path also creates the root virtual directory.
            app = site.Applications.Add(AppPath(appName), physicalPath);
        }
        else
        {
            // An existing application is updated in place: its root directory is pointed at
            // the given path, and its pool is then reassigned.
            app.VirtualDirectories["/"].PhysicalPath = physicalPath;
        }
        // Set for both new and existing applications, so a rerun moves the app to the given pool.
        app.ApplicationPoolName = pool;
        manager.CommitChanges();
    }

    /// <summary>Removes the <paramref name="appName"/> application from <paramref name="siteName"/>; false when it didn't exist.</summary>
    public static bool RemoveApp(string siteName, string appName)
    {
        using var manager = new ServerManager();
        var site = manager.Sites[siteName];
        var app = site?.Applications[AppPath(appName)];
        if (app is null)
            return false;
        // A non-null app implies the site was found.
        site!.Applications.Remove(app);
        manager.CommitChanges();
        return true;
    }

    /// <summary>Removes the application pool; false when it didn't exist.</summary>
    public static bool RemovePool(string name)
    {
        using var manager = new ServerManager();
        var pool = manager.ApplicationPools[name];
        if (pool is null)
            return false;
        manager.ApplicationPools.Remove(pool);
        manager.CommitChanges();
        return true;
    }

    /// <summary>
    /// Stops the pool and waits (up to a bounded time) for it to report Stopped. Does nothing
    /// when the pool doesn't exist or is already stopping or stopped.
    /// </summary>
    public static async Task StopPoolAsync(string name, CancellationToken cancellationToken)
    {
        // This manager is disposed before polling. Each poll below opens a new ServerManager so
        // the state is read fresh.
        using (var manager = new ServerManager())
        {
            var pool = manager.ApplicationPools[name];
            if (pool is null || pool.State is ObjectState.Stopping or ObjectState.Stopped)
                return;
            pool.Stop();
        }

        // Poll until the pool is Stopped or 60 seconds elapse.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        // When the deadline passes, the method returns without error even if the pool is still
        // stopping.
        while (DateTime.UtcNow < deadline)
        {
            using var manager = new ServerManager();
            var state = manager.ApplicationPools[name]?.State;
            // A pool deleted while waiting (null state) also ends the wait.
            if (state is null or ObjectState.Stopped)
                break;
            // Cancellation surfaces as an exception from the delay, not as an early normal return.
            await Task.Delay(500, cancellationToken);
        }
    }

    /// <summary>Ensures the pool is running, first starting it when it isn't.</summary>
    public static void StartPool(string name)
    {
        using var manager = new ServerManager();
        var pool = manager.ApplicationPools[name] ?? throw new InvalidOperationException($"The application pool '{name}' does not exist.");
        if (pool.State is not ObjectState.Started and not ObjectState.Starting)
            pool.Start();
    }

    /// <summary>Normalises an application name to its IIS path form, "/Name".</summary>
    internal static string AppPath(string appName) => "/" + appName.Trim('/', ' ');
}
