/*
 * Loads the host's plugin assemblies and keeps the record that the status report shows. Initialise
 * reads the settings, picks the source folder and fingerprints its plugin files with SHA-256. When
 * shadow copying, it copies the folder into a timestamped generation folder and points
 * PluginDirectory there. Check and the Watch timer compare a fresh fingerprint with the startup
 * one; on a change, or when forced, they copy host bin files and shut the app domain down. A
 * marker file carries the recycle time and sync error to the next domain's Initialise. Initialise
 * must run first, since the other members read Settings and _sourceFolder, and _lock guards the
 * shared lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Hosting;

namespace Draroro.Sage200.WebAPI.Models
{
    /// <summary>Where the plugin files come from (Plugins:Source).</summary>
    public enum PluginSourceKind
    {
        Bin,
        /// <summary>
        /// Plugins come from the AssemblyCache folder under Settings.AddOnsRoot; the other kinds
        /// read Settings.SourcePath as it stands.
        /// </summary>
        SageAddOns,
        Folder
    }

    /// <summary>
    /// The plugin side of the host: reads the Plugins:* settings, copies the plugin files into a fresh
    /// generation folder when shadow copying, loads them, and keeps what happened for GET v1/host/plugins.
    /// </summary>
    public static class PluginHost
    {
        /// <summary>
        /// Guards the three lists, serialises Check, and keeps log appends whole; Monitor locks are
        /// re-entrant, so Check can call Log while holding it.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Set when the class is first touched, so it stands for this app domain's start; GetStatus
        /// compares it with _lastRecycleUtc.
        /// </summary>
        private static readonly DateTime _startedUtc = DateTime.UtcNow;
        private static readonly List<LoadedPlugin> _loaded = new List<LoadedPlugin>();
        private static readonly List<string> _warnings = new List<string>();
        private static readonly List<DisabledController> _disabled = new List<DisabledController>();
        /// <summary>
        /// In the shown code it is set only in Initialise, so Check always compares the folder
        /// against what this domain started with.
        /// </summary>
        private static PluginFingerprint _loadedFingerprint = PluginFingerprint.Empty;
        private static string _sourceFolder;
        /// <summary>
        /// Only the latest plugin load failure; each new one overwrites it.
        /// </summary>
        private static string _lastError;
        /// <summary>
        /// Null means no error; it survives a recycle through the text of the recycle file.
        /// </summary>
        private static string _lastSyncError;
        private static DateTime? _lastSyncUtc;
        private static DateTime? _lastCheckUtc;
        /// <summary>
        /// Stays null on an ordinary start, and a null compares false with any time, so the recycle
        /// throttle in Check does not apply.
        /// </summary>
        private static DateTime? _lastRecycleUtc;
        private static Timer _watch;            // Plugins:Watch's timer, held for the domain's life

        public static PluginSettings Settings { get; private set; }

        /// <summary>The folder the plugins are loaded from: the generation folder when shadow copying, else the source.</summary>
        public static string PluginDirectory { get; private set; }

        /// <summary>The generation folder the plugins were copied to (null when not shadow copying).</summary>
        public static string ActiveGeneration { get; private set; }

        /// <summary>True when the plugins come from Sage's add-on packages, which this host copies itself.</summary>
        public static bool OwnsSageSync
        {
            get { return Settings != null && Settings.SourceKind == PluginSourceKind.SageAddOns; }
        }

        public static void Initialise()
        {
            Settings = PluginSettings.Load();
            Log("INFO", "start: " + Settings.Summary());

            SageAssemblyResolver.Install();

            _sourceFolder = Settings.SourceKind == PluginSourceKind.SageAddOns
                ? Path.Combine(Settings.AddOnsRoot, "Sage", "Sage200", "AssemblyCache")
                : Settings.SourcePath;
            // Taken from the source folder before any copy, so a later Check sees edits to the
            // source and not to the generation.
            _loadedFingerprint = Fingerprint(_sourceFolder);
            PluginDirectory = _sourceFolder;

            // The first start after a refresh's recycle: its time and bin sync error, then Plugins:WarmUpUrl once.
            if (File.Exists(RecycleFile))
            {
                // The file's write time is when the previous domain asked for the recycle, so the
                // throttle in Check spans the restart.
                _lastRecycleUtc = _lastSyncUtc = File.GetLastWriteTimeUtc(RecycleFile);
                _lastSyncError = File.ReadAllText(RecycleFile);
                // Check writes an empty text when the copy to bin succeeded, which becomes null
                // here.
                _lastSyncError = _lastSyncError.Length == 0 ? null : _lastSyncError;
                // Deleting it makes the restored times and the warm-up apply only to the first
                // start after a recycle.
                File.Delete(RecycleFile);

                if (Settings.WarmUpUrl != null)
                {
                    // Runs on a pool thread so start-up does not wait on the request; only
                    // WebException is turned into the logged answer.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        string answer = "answered";
                        try { using (var web = new WebClient()) web.DownloadString(Settings.WarmUpUrl); }
                        catch (WebException ex) { answer = ex.Message; }
                        Log("INFO", "warm-up " + Settings.WarmUpUrl + ": " + answer);
                    });
                }
            }

            if (Settings.ShadowCopy && Directory.Exists(_sourceFolder))
            {
                try
                {
                    // The UTC stamp down to milliseconds makes names that sort ordinally in time
                    // order, which PruneGenerations relies on.
                    string generation = Path.Combine(Settings.ShadowRoot, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff"));
                    Directory.CreateDirectory(generation);
                    // Copies every top-level file, not only those matching the load patterns;
                    // subfolders are not copied.
                    foreach (var file in Directory.GetFiles(_sourceFolder))
                        File.Copy(file, Path.Combine(generation, Path.GetFileName(file)), true);
                    _loadedFingerprint.Save(Path.Combine(generation, PluginFingerprint.FileName));

                    // Loading switches to the generation only after the whole copy succeeded; on
                    // failure PluginDirectory stays on the source folder.
                    PluginDirectory = ActiveGeneration = generation;
                    _lastSyncUtc = DateTime.UtcNow;
                    Log("INFO", "copied " + _sourceFolder + " to generation " + generation);
                    // Runs after the new generation exists, so it counts among the generations
                    // kept.
                    PruneGenerations();
                }
                catch (Exception ex)
                {
                    _lastSyncError = ex.Message;
                    Log("ERROR", "copying the plugins from " + _sourceFolder + " failed, loading them in place: " + ex.Message);
                }
            }
            else if (!Directory.Exists(_sourceFolder))
            {
                // The fingerprint is then empty, and GetStatus later reports a change once the
                // folder appears with files.
                Warn("the plugin folder " + _sourceFolder + " does not exist");
            }

            SageAssemblyResolver.EnsureSageExecutablePaths();

            // With the due time equal to the interval, the first check comes one interval after
            // start; the field keeps the timer from being collected.
            if (Settings.Watch && Settings.CheckIntervalMinutes > 0)
            {
                var interval = TimeSpan.FromMinutes(Settings.CheckIntervalMinutes);
                _watch = new Timer(_ => Watch(), null, interval, interval);
            }
        }

        /// <summary>
        /// The refresh (POST v1/host/plugins/refresh, and the Plugins:Watch timer): compares the plugin folder with the plugins
        /// loaded; when they differ, or when forced, copies the Plugins:HostBinSync files whose version differs from the plugin's
        /// into bin and recycles the site so that the next generation loads them, at most once per Plugins:MinRecycleIntervalSeconds.
        /// </summary>
        public static CheckResult Check(bool force)
        {
            // The timer and the refresh route may call this at once; the lock lets only one decide
            // and recycle.
            lock (_lock)
            {
                var current = Fingerprint(_sourceFolder);
                var result = new CheckResult
                {
                    Action = "none",
                    Forced = force,
                    FingerprintBefore = _loadedFingerprint.Hash,
                    FingerprintAfter = current.Hash,
                    ChangedFiles = current.Diff(_loadedFingerprint)
                };
                _lastCheckUtc = DateTime.UtcNow;

                // Nothing changed and not forced: no copy, no recycle.
                if (result.ChangedFiles.Count == 0 && !force)
                {
                    result.Reason = "the plugin folder matches the plugins loaded";
                }
                else if (_lastRecycleUtc > DateTime.UtcNow.AddSeconds(-Settings.MinRecycleIntervalSeconds))
                {
                    result.Reason = "the site recycled at " + _lastRecycleUtc.Value.ToString("u") + ", less than Plugins:MinRecycleIntervalSeconds ("
                                    + Settings.MinRecycleIntervalSeconds + ") ago";
                }
                else
                {
                    try
                    {
                        // Takes only the listed names present in the source folder whose file
                        // version differs from bin's; a file missing from bin has a null version
                        // and so is copied.
                        var copied = Settings.HostBinSync.Where(name => File.Exists(Path.Combine(_sourceFolder, name))
                            && FileVersion(Path.Combine(_sourceFolder, name)) != FileVersion(Path.Combine(Settings.BinFolder, name))).ToList();
                        foreach (var name in copied)
                            File.Copy(Path.Combine(_sourceFolder, name), Path.Combine(Settings.BinFolder, name), true);
                        _lastSyncError = null;
                        result.Detail = "copied to bin: " + (copied.Count == 0 ? "none" : string.Join(", ", copied));
                    }
                    catch (Exception ex)
                    {
                        // A failed copy does not stop the recycle; the error goes to the next
                        // domain through the recycle file.
                        _lastSyncError = ex.Message;
                        result.Detail = "copying to bin failed: " + ex.Message;
                    }

                    // Recorded before the shutdown and written to the file so that the next
                    // Initialise restores both times.
                    _lastRecycleUtc = _lastSyncUtc = DateTime.UtcNow;
                    File.WriteAllText(RecycleFile, _lastSyncError ?? "");
                    result.Action = "recycle";
                    result.Reason = result.ChangedFiles.Count == 0 ? "forced" : "the plugin folder changed";
                    // Only asks ASP.NET to unload the domain; the call returns, and the result is
                    // still logged and sent back.
                    HostingEnvironment.InitiateShutdown();
                }

                Log("INFO", "check: " + result.Action + ", " + result.Reason + (result.Detail == null ? "" : "; " + result.Detail));
                return result;
            }
        }

        // Plugins:Watch: the check, once the plugin folder has not changed for Plugins:QuietSeconds.
        private static void Watch()
        {
            string hash;
            try
            {
                // Hashes, waits QuietSeconds and hashes again, repeating until the two hashes
                // match. With QuietSeconds at 10, a folder still being written every few seconds
                // keeps the loop going.
                do
                {
                    hash = Fingerprint(_sourceFolder).Hash;
                    Thread.Sleep(TimeSpan.FromSeconds(Settings.QuietSeconds));
                }
                while (hash != Fingerprint(_sourceFolder).Hash);

                Check(false);
            }
            catch (IOException)
            {
                // A plugin file is being replaced: not quiet yet, the next tick checks again.
            }
        }

        // Written when a refresh recycles the site, read by the start that follows.
        private static string RecycleFile
        {
            get { return Path.Combine(Settings.SiteRoot, "Logs", "plugins.recycle"); }
        }

        public static void Shutdown()
        {
            Log("INFO", "shutdown: " + HostingEnvironment.ShutdownReason);
        }

        /// <summary>Appends one line to the host's own plugins log (Logs/plugins.log): it works before NLog is configured.</summary>
        public static void Log(string level, string message)
        {
            try
            {
                // Falls back to the base directory when not hosted under ASP.NET; the empty catch
                // keeps logging from ever throwing.
                string folder = Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, "Logs");
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "plugins.log"),
                        DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch { }
        }

        /// <summary>The file an assembly was loaded from (not its shadow copy), or null for dynamic and in-memory ones.</summary>
        public static string OriginPath(Assembly assembly)
        {
            try
            {
                if (assembly == null || assembly.IsDynamic) return null;
                // CodeBase names where the assembly was loaded from even when the runtime ran a
                // shadow copy, whereas Location names the copy; a non-file code base falls back to
                // Location.
                var codeBase = new Uri(assembly.CodeBase);
                string path = codeBase.IsFile ? codeBase.LocalPath : assembly.Location;
                return string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>True when the value matches one of the wildcard (* and ?) patterns, ignoring case.</summary>
        public static bool MatchesAny(string value, string[] patterns)
        {
            if (string.IsNullOrEmpty(value) || patterns == null) return false;
            // Escapes the pattern, then turns the escaped * and ? back into .* and ., anchored at
            // both ends: "Draroro.*.dll" matches "Draroro.Sales.dll" but not "Draroro.dll.bak".
            return patterns.Any(p => Regex.IsMatch(value, "^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        /// <summary>The plugin files: Plugins:Load patterns less Plugins:Skip patterns, in name order.</summary>
        public static IEnumerable<string> EnumeratePluginFiles()
        {
            // Reads from PluginDirectory, which is the generation folder when shadow copying and
            // the source folder otherwise.
            return PluginFiles(PluginDirectory);
        }

        public static void RecordLoaded(Assembly assembly, string file)
        {
            var name = assembly.GetName();
            lock (_lock)
            {
                // Adds an entry on every call, with no check for an assembly recorded before.
                _loaded.Add(new LoadedPlugin
                {
                    Name = name.Name,
                    Version = name.Version?.ToString(),
                    FileVersion = FileVersion(file),
                    Path = file,
                    LastWriteUtc = File.GetLastWriteTimeUtc(file)
                });
            }
        }

        /// <summary>Loads one plugin file; a file that does not load is logged and left out (null).</summary>
        public static Assembly LoadPlugin(string file)
        {
            try
            {
                var assembly = Assembly.LoadFrom(file);
                RecordLoaded(assembly, file);
                return assembly;
            }
            catch (BadImageFormatException)
            {
                // Native DLLs in the folder land here and are logged only, with no warning and no
                // _lastError.
                Log("INFO", "skipped " + Path.GetFileName(file) + ": not a .NET assembly");
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure keeps only the newest message in _lastError; Warn records each
                // distinct text once.
                _lastError = Path.GetFileName(file) + ": " + ex.Message;
                Warn("plugin " + Path.GetFileName(file) + " did not load: " + ex.Message);
                return null;
            }
        }

        /// <summary>True for controllers named by Plugins:DisableControllers: they are left out of routing.</summary>
        public static bool IsControllerDisabled(Type controllerType)
        {
            // Before Initialise, Settings is null and no controller is disabled; the match is on
            // the full type name.
            if (Settings == null || !MatchesAny(controllerType.FullName, Settings.DisableControllers)) return false;

            lock (_lock)
            {
                // The check may run many times for one type, but it is recorded and logged only
                // once; true is returned each time.
                if (!_disabled.Any(d => d.Type == controllerType.FullName))
                {
                    // An assembly with no origin path is recorded with an empty file name.
                    _disabled.Add(new DisabledController { Type = controllerType.FullName, Assembly = Path.GetFileName(OriginPath(controllerType.Assembly) ?? "") });
                    Log("INFO", "controller " + controllerType.FullName + " disabled by Plugins:DisableControllers");
                }
            }
            return true;
        }

        /// <summary>A controller whose actions could not be described: it stays out of routing.</summary>
        public static void ControllerLeftOut(Type controllerType, Exception ex)
        {
            // Reports the inner exception's message when there is one, one level deep, else the
            // exception's own.
            Warn("controller " + controllerType.FullName + " left out: " + (ex.InnerException ?? ex).Message);
        }

        /// <summary>Everything GET v1/host/plugins reports.</summary>
        public static PluginStatus GetStatus()
        {
            // Each status call hashes every plugin file in the source folder again.
            var current = Fingerprint(_sourceFolder);
            var changed = current.Diff(_loadedFingerprint);
            var status = new PluginStatus
            {
                Source = Settings.SourceKind.ToString(),
                SourcePath = _sourceFolder,
                ShadowCopy = Settings.ShadowCopy,
                PluginDirectory = PluginDirectory,
                Generation = ActiveGeneration,
                AppDomainId = AppDomain.CurrentDomain.Id,
                AppDomainStartedUtc = _startedUtc,
                Watch = Settings.Watch,
                CheckIntervalMinutes = Settings.CheckIntervalMinutes,
                LastCheckUtc = _lastCheckUtc,
                LastSyncUtc = _lastSyncUtc,
                LastSyncError = _lastSyncError,
                LastError = _lastError,
                LoadedFingerprint = _loadedFingerprint.Hash,
                CurrentFingerprint = current.Hash,
                Changed = changed.Count > 0,
                ChangedFiles = changed,
                RecycleRequested = _lastRecycleUtc > _startedUtc,      // asked by this domain, not by the one before
                HostBin = Settings.HostBinSync.Select(HostBin).ToList(),
                DisableControllers = Settings.DisableControllers,
                Auth = AuthPolicy.GetStatus(AssembliesResolver.Plugins),
                Sage = SageAssemblyResolver.GetStatus()
            };

            // Copies the lists under the lock so the report is a consistent snapshot that later
            // changes do not touch.
            lock (_lock)
            {
                status.Loaded = _loaded.ToList();
                status.Warnings = _warnings.ToList();
                status.DisabledControllers = _disabled.ToList();
            }

            // These bin warnings go into the report's copy only, not into _warnings; a name with
            // no file in the plugin folder is not warned about.
            status.Warnings.AddRange(status.HostBin.Where(b => !b.InSync && b.PluginVersion != null)
                .Select(b => "bin\\" + b.Name + " is " + (b.BinVersion ?? "missing") + ", the plugin's is " + b.PluginVersion));
            return status;
        }

        private static HostBinEntry HostBin(string name)
        {
            string bin = FileVersion(Path.Combine(Settings.BinFolder, name));
            // Compares bin with PluginDirectory, the generation when shadow copying, whereas Check
            // compares with the source folder.
            string plugin = PluginDirectory == null ? null : FileVersion(Path.Combine(PluginDirectory, name));
            // A name the plugin folder lacks counts as in sync, so only a real version mismatch
            // shows.
            return new HostBinEntry { Name = name, BinVersion = bin, PluginVersion = plugin, InSync = plugin == null || bin == plugin };
        }

        private static IEnumerable<string> PluginFiles(string folder)
        {
            // A missing or unset folder yields no files, so its fingerprint is the empty one.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return Enumerable.Empty<string>();

            // Top-level files only: matching a load pattern and no skip pattern, ordered by full
            // path ignoring case.
            return Directory.GetFiles(folder)
                .Where(f => MatchesAny(Path.GetFileName(f), Settings.LoadPatterns) && !MatchesAny(Path.GetFileName(f), Settings.SkipPatterns))
                .Select(Path.GetFullPath)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static PluginFingerprint Fingerprint(string folder)
        {
            // Keyed by file name ignoring case, so the fingerprint does not depend on the order
            // the directory lists files in.
            var lines = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in PluginFiles(folder))
            {
                // The share flags let hashing read a file that another process has open for
                // writing or deleting.
                using (var sha = SHA256.Create())
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    lines[Path.GetFileName(file)] = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
            return PluginFingerprint.From(lines);
        }

        // Keeps the newest Plugins:KeepGenerations generation folders.
        private static void PruneGenerations()
        {
            // Sorts every subfolder of ShadowRoot by name, newest first, and deletes all after the
            // first KeepGenerations; with 3 kept and five folders, the two oldest go.
            foreach (var old in Directory.GetDirectories(Settings.ShadowRoot).OrderByDescending(d => d, StringComparer.Ordinal).Skip(Settings.KeepGenerations))
            {
                // A folder that cannot be deleted is logged and left for a later prune.
                try { Directory.Delete(old, true); }
                catch (Exception ex) { Log("WARN", "generation " + old + " not removed: " + ex.Message); }
            }
        }

        private static string FileVersion(string path)
        {
            // Null for a missing or unreadable file; a file with no version resource also gives
            // null, so two such files compare equal in Check.
            try { return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : null; }
            catch { return null; }
        }

        private static void Warn(string warning)
        {
            lock (_lock)
            {
                // Identical texts are kept and logged only once, so repeated failures do not flood
                // the log or the report.
                if (_warnings.Contains(warning)) return;
                _warnings.Add(warning);
            }
            Log("WARN", warning);
        }
    }
}
