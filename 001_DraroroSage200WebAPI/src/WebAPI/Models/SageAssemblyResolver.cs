/*
 * Finds the Sage 200 bin folder the web host should load Sage assemblies from, and hands those
 * assemblies to the CLR through an AppDomain AssemblyResolve handler. Install runs Discover once.
 * Discover either takes an explicit folder from appSettings, or finds an app-services root (from a
 * setting, then the registry, then a fixed default) and records each child Bin that holds
 * Sage.Common.dll with its version and SHA-1 before choosing one folder. The handler walks
 * Candidates in order (selected folder, plugin generation, AddOns cache, compiled model) and loads
 * the first matching dll. EnsureSageExecutablePaths and GetStatus read the static state Discover
 * fills, so before Install they see nulls and the initial notes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Hosting;
using Microsoft.Win32;

namespace Draroro.Sage200.WebAPI.Models
{
    /// <summary>
    /// The Sage assemblies a plugin is allowed to run against.
    ///
    /// An <c>AssemblyResolve</c> handler probes a folder chain (configured key -> registry root ->
    /// plugin generation -> AddOns cache -> compiled model), and every discovered Sage bin folder is
    /// recorded with path / version / SHA-1 so differing Sage.Common.dll copies show up.
    /// </summary>
    public static class SageAssemblyResolver
    {
        /// <summary>
        /// Guards the one-time install flag and the _logged set, since the resolve handler can fire
        /// on several threads at once.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Set before Discover runs, so every later Install call returns at once, even when the
        /// first attempt threw.
        /// </summary>
        private static bool _installed;
        private static string _selected;          // canonical Sage bin folder
        private static string _root;              // app-services root
        /// <summary>
        /// Names where _root came from (a setting key, a registry path or "default"), for the log
        /// line and the status report.
        /// </summary>
        private static string _rootSource;
        /// <summary>
        /// Human-readable verdict from Discover; it starts as "not run" and is replaced on every
        /// Discover path that returns.
        /// </summary>
        private static string _consistency = "not run";
        /// <summary>
        /// True when the folder came from Sage200Path or Sage:AssemblyFolder;
        /// EnsureSageExecutablePaths then leaves Sage's path list untouched.
        /// </summary>
        private static bool _explicit;
        /// <summary>
        /// Filled only by Discover; in explicit mode it holds exactly one entry, even for a folder
        /// without Sage.Common.dll.
        /// </summary>
        private static readonly List<SageCandidate> _candidates = new List<SageCandidate>();
        /// <summary>
        /// Simple names already logged as resolved, so each assembly produces one INFO line per
        /// AppDomain regardless of case.
        /// </summary>
        private static readonly HashSet<string> _logged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static string _executablePathsNote = "not checked";
        /// <summary>
        /// Per-thread reentrancy flag: a load triggered inside the handler on the same thread gets
        /// null, while other threads still resolve normally.
        /// </summary>
        [ThreadStatic] private static bool _resolving;

        /// <summary>Canonical Sage bin folder this host resolves against (null if none of the checks found one).</summary>
        public static string SelectedFolder { get { return _selected; } }

        /// <summary>
        /// Appends the selected Sage bin folder to <c>Sage.Common.Utilities.ConfigurationHelper.ExecutablePaths</c>,
        /// keeping the entries already there.  Nothing is done when the folder was configured explicitly
        /// or none was selected.
        /// </summary>
        public static void EnsureSageExecutablePaths()
        {
            // Both values come from Discover; when Install has not run, _selected is null and only
            // the note changes.
            if (string.IsNullOrEmpty(_selected) || _explicit)
            {
                _executablePathsNote = _explicit ? "configured via " + _rootSource : "no folder selected";
                return;
            }

            try
            {
                // A null list is treated as empty so the Concat below still works.
                var current = Sage.Common.Utilities.ConfigurationHelper.ExecutablePaths ?? new string[0];
                // Trailing backslashes and case are ignored, so "C:\S\Bin\" counts as the same
                // entry as "c:\s\bin".
                if (current.Any(p => string.Equals((p ?? string.Empty).TrimEnd('\\'), _selected.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                {
                    _executablePathsNote = "already present";
                    return;
                }

                // Written through the auto-property's backing field rather than the setter.
                var field = typeof(Sage.Common.Utilities.ConfigurationHelper)
                    .GetField("<ExecutablePaths>k__BackingField", BindingFlags.NonPublic | BindingFlags.Static);
                // When no static field of that name exists, the path list stays unchanged and the
                // log tells the operator to configure the folder explicitly instead.
                if (field == null)
                {
                    _executablePathsNote = "backing field not found - set Sage200Path in Web.config";
                    PluginHost.Log("WARN", "Sage ConfigurationHelper.ExecutablePaths could not be extended (field not found): "
                                       + "set <add key=\"Sage200Path\" value=\"" + _selected + "\" /> in Web.config or SAA logon will fail");
                    return;
                }

                // A new array is built with the selected folder last, so existing entries keep
                // their order and precedence.
                field.SetValue(null, current.Concat(new[] { _selected }).ToArray());
                _executablePathsNote = "added " + _selected;
                PluginHost.Log("INFO", "Sage ConfigurationHelper.ExecutablePaths += " + _selected + " (was: " + string.Join("; ", current) + ")");
            }
            catch (Exception ex)
            {
                // Any exception from reading the property or from reflection is caught so startup
                // carries on; the note keeps the message for GetStatus.
                _executablePathsNote = "failed: " + ex.Message;
                PluginHost.Log("WARN", "Sage ConfigurationHelper.ExecutablePaths could not be extended: " + ex.Message +
                                       " - set Sage200Path in Web.config");
            }
        }

        /// <summary>Idempotent: discovers the candidates, logs the outcome and arms the handler.</summary>
        public static void Install()
        {
            // The lock covers only the flag test-and-set; Discover and the handler registration
            // then run unlocked on the one thread that claimed installation.
            lock (_lock)
            {
                if (_installed) return;
                _installed = true;
            }

            try
            {
                Discover();
                // Hooked after Discover so the very first probe already sees _selected and _root.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                PluginHost.Log("INFO", string.Format("Sage assemblies: root={0} ({1}), selected={2}, consistency={3}",
                    _root, _rootSource, _selected ?? "(none)", _consistency));
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown so the host keeps starting; if Discover threw, the
                // handler is never attached.
                PluginHost.Log("ERROR", "SageAssemblyResolver.Install failed: " + ex);
            }
        }

        private static void Discover()
        {
            var app = ConfigurationManager.AppSettings;
            // ApplicationPhysicalPath is null outside ASP.NET hosting, so relative paths then
            // expand against the AppDomain base directory.
            string siteRoot = HostingEnvironment.ApplicationPhysicalPath
                              ?? AppDomain.CurrentDomain.BaseDirectory;

            // Explicit folder beats everything; Sage:AssemblyFolder is the second spelling.
            string explicitFolder = app["Sage200Path"];
            string explicitKey = "Sage200Path";
            // A blank or whitespace-only Sage200Path counts as unset, and the second key is tried.
            if (string.IsNullOrWhiteSpace(explicitFolder))
            {
                explicitFolder = app["Sage:AssemblyFolder"];
                explicitKey = "Sage:AssemblyFolder";
            }
            if (!string.IsNullOrWhiteSpace(explicitFolder))
            {
                _selected = PluginSettings.ExpandPath(explicitFolder, siteRoot);
                // The root is the explicit folder's parent, e.g. "D:\Sage\Api\Bin\" trims to
                // "D:\Sage\Api\Bin" and gives "D:\Sage\Api"; the compiled-model probe is built
                // from it.
                _root = Path.GetDirectoryName(_selected.TrimEnd('\\'));
                _rootSource = explicitKey;
                _explicit = true;
                // Describe runs even when the folder is absent; the candidate then has a null
                // FileVersion and Sha1 "missing".
                _candidates.Add(Describe(_selected));
                // Returning here skips the registry and the folder scan entirely, whatever the
                // verdict.
                _consistency = Directory.Exists(_selected) && File.Exists(Path.Combine(_selected, "Sage.Common.dll"))
                    ? "explicit (" + _candidates[0].FileVersion + ")"
                    : "explicit folder has no Sage.Common.dll";
                return;
            }

            string appServices = app["Sage:AppServicesRoot"];
            if (!string.IsNullOrWhiteSpace(appServices))
            {
                _root = PluginSettings.ExpandPath(appServices, siteRoot);
                _rootSource = "Sage:AppServicesRoot";
            }
            else
            {
                // The registry is consulted only when Sage:AppServicesRoot is unset; the fixed
                // path applies when the registry yields nothing.
                _root = RootFromRegistry(out _rootSource);
                if (_root == null)
                {
                    _root = @"C:\inetpub\Sage 200 App Services";
                    _rootSource = "default";
                }
            }

            // A missing root leaves _selected null and no candidates, so the handler can only use
            // the later chain entries.
            if (!Directory.Exists(_root))
            {
                _consistency = "app-services root not found";
                return;
            }

            // Every <anything>\Bin under the root that carries a Sage.Common.dll.
            foreach (var dir in Directory.GetDirectories(_root))
            {
                // Only direct children are scanned: root\Sage200NativeAPI\Bin qualifies,
                // root\A\B\Bin does not.
                string bin = Path.Combine(dir, "Bin");
                if (!File.Exists(Path.Combine(bin, "Sage.Common.dll"))) continue;
                _candidates.Add(Describe(bin));
            }

            if (_candidates.Count == 0)
            {
                _consistency = "no *\\Bin\\Sage.Common.dll under the root";
                return;
            }

            // Consistency is judged by the SHA-1 of Sage.Common.dll, not by version, so two copies
            // with equal FileVersion but different bytes count as a mismatch.
            int distinct = _candidates.Select(c => c.Sha1).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            // Each mismatch entry is labelled by the Bin's parent folder name:
            // root\Sage200NativeAPI\Bin becomes "Sage200NativeAPI=<version>/<first 8 hash chars>".
            _consistency = distinct == 1
                ? string.Format("OK ({0} candidates, {1})", _candidates.Count, _candidates[0].FileVersion)
                : string.Format("MISMATCH: {0}", string.Join("; ", _candidates.Select(c =>
                      string.Format("{0}={1}/{2}", Path.GetFileName(Path.GetDirectoryName(c.Path)),
                                    c.FileVersion, c.Sha1.Substring(0, 8)))));

            // Prefer the native API's own folder; falling back to the highest FileVersion keeps an
            // API-less root working.
            var nativeApi = _candidates.FirstOrDefault(c => c.Path.EndsWith("\\Sage200NativeAPI\\Bin", StringComparison.OrdinalIgnoreCase));
            // Without a native-API folder, the highest parsed FileVersion wins. Unparseable
            // versions rank as 0.0, and the stable sort keeps the first enumerated folder among
            // equal versions.
            _selected = (nativeApi ?? _candidates.OrderByDescending(c => ParseVersion(c.FileVersion)).First()).Path;
        }

        private static string RootFromRegistry(out string source)
        {
            // A null source together with a null return means no usable registry entry; the caller
            // then applies the default.
            source = null;
            try
            {
                // 32-bit registry view.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var s200 = hklm.OpenSubKey(@"SOFTWARE\Sage\Sage200"))
                {
                    // No Sage200 key under the 32-bit view means no registry-based root.
                    if (s200 == null) return null;

                    // Newest version first.
                    foreach (var version in s200.GetSubKeyNames().OrderByDescending(v => v, StringComparer.OrdinalIgnoreCase))
                    using (var v = s200.OpenSubKey(version))
                    {
                        // A version subkey that cannot be opened, or that lacks the value, is
                        // skipped and the next one is tried.
                        string webPage = v == null ? null : v.GetValue("INSTALLERWEBPAGEFOLDER") as string;
                        if (string.IsNullOrEmpty(webPage)) continue;

                        // For "X:\Root\Site\Page" this yields "X:\Root"; a trailing backslash on
                        // the value would stop one level lower.
                        string appServices = Path.GetDirectoryName(Path.GetDirectoryName(webPage)); // two levels up: the app-services root
                        if (appServices != null && Directory.Exists(appServices))
                        {
                            source = string.Format(@"registry HKLM\SOFTWARE\Sage\Sage200\{0}", version);
                            return appServices;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors are only logged; the null return lets Discover fall back to the
                // default path.
                PluginHost.Log("WARN", "Sage app-services root registry lookup: " + ex.Message);
            }
            return null;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (_resolving) return null;            // assembly loading inside our own resolve can recurse
            try
            {
                _resolving = true;
                // Only the simple name is used, so any dll with that file name is loaded
                // regardless of the requested version, culture or key.
                string name = new AssemblyName(args.Name).Name;

                // Resource satellites and serializers are not probed.
                if (name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase)) return null;

                // Candidates is enumerated afresh on every resolve, so changes to ActiveGeneration
                // or Settings take effect on the next request.
                foreach (var candidate in Candidates())
                {
                    string path = Path.Combine(candidate.Key, name + ".dll");
                    if (!File.Exists(path)) continue;

                    // An exception from this load goes to the catch below, which returns null
                    // without trying the remaining candidates.
                    var asm = Assembly.LoadFrom(path);
                    // The lock is needed because HashSet is not thread-safe and concurrent
                    // resolves can log at the same time.
                    lock (_lock)
                    {
                        if (_logged.Add(name))
                            PluginHost.Log("INFO", string.Format("resolved {0} from {1} ({2})", name, candidate.Value, path));
                    }
                    return asm;
                }
                return null;            // CLR decides
            }
            catch (Exception ex)
            {
                PluginHost.Log("WARN", string.Format("resolve {0}: {1}", args.Name, ex.Message));
                return null;
            }
            finally
            {
                // Reset in finally so every exit path, including early returns and exceptions,
                // re-arms the handler for this thread.
                _resolving = false;
            }
        }

        /// <summary>
        /// The probe chain, in order.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Candidates()
        {
            // The selected folder comes first, so its copy wins over any copy in the later
            // entries.
            if (!string.IsNullOrEmpty(_selected)) yield return new KeyValuePair<string, string>(_selected, "sage folder");

            string gen = PluginHost.ActiveGeneration;
            if (!string.IsNullOrEmpty(gen)) yield return new KeyValuePair<string, string>(gen, "plugin generation");

            var settings = PluginHost.Settings;
            if (settings != null)
                yield return new KeyValuePair<string, string>(Path.Combine(settings.AddOnsRoot, "Sage", "Sage200",
                                                                            "AssemblyCache"), "AddOns cache");

            // compiled model under the app-services root
            if (!string.IsNullOrEmpty(_root))
                yield return new KeyValuePair<string, string>(Path.Combine(_root, "Sage200SecuredServices", "Models",
                    "Sage 200 Accounts", "CompiledModel"), "compiled model");
        }

        /// <summary>
        /// What this host is resolving against right now - root, selected folder, the Sage assemblies
        /// loaded in the AppDomain (name, version, where they were found) and those loaded from bin.
        /// </summary>
        public static SageStatus GetStatus()
        {
            // Under ASP.NET RelativeSearchPath is the site's private bin; otherwise base\bin is
            // assumed.
            string bin = AppDomain.CurrentDomain.RelativeSearchPath
                         ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
            // ToList hands callers a separate list, so they cannot alter the resolver's
            // candidates.
            var status = new SageStatus
            {
                Root = _root,
                RootSource = _rootSource,
                Folder = _selected,
                Consistency = _consistency,
                ExecutablePaths = _executablePathsNote,
                DiscoveredCandidates = _candidates.ToList(),
                Loaded = new List<SageLoadedAssembly>()
            };

            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name;
                // An assembly whose name cannot be read is skipped rather than failing the whole
                // report.
                try { name = loaded.GetName().Name; } catch { continue; }
                // Only the "Sage." prefix counts: "Sage.Common" is listed, "Sage200Something" is
                // not.
                if (!name.StartsWith("Sage.", StringComparison.OrdinalIgnoreCase)) continue;

                string path = PluginHost.OriginPath(loaded);
                string folder = path == null ? null : Path.GetDirectoryName(path);
                string origin = "other";
                // The checks run in order and the first match wins: a folder equal to bin is "bin"
                // even if its path contains "AssemblyCache".
                if (folder != null)
                {
                    if (string.Equals(folder.TrimEnd('\\'), bin.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) origin = "bin";
                    else if (_selected != null && string.Equals(folder.TrimEnd('\\'), _selected.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) origin = "folder";
                    else if (PluginHost.ActiveGeneration != null && folder.StartsWith(PluginHost.ActiveGeneration, StringComparison.OrdinalIgnoreCase)) origin = "generation";
                    else if (folder.IndexOf("AssemblyCache", StringComparison.OrdinalIgnoreCase) >= 0) origin = "addons cache";
                    else if (folder.IndexOf("CompiledModel", StringComparison.OrdinalIgnoreCase) >= 0) origin = "compiled model";
                }
                status.Loaded.Add(new SageLoadedAssembly
                {
                    Name = name,
                    FileVersion = path == null ? null : SafeFileVersion(path),
                    Origin = origin,
                    Path = path
                });
            }
            // Sorted by name so repeated reports list assemblies in the same order.
            status.Loaded = status.Loaded.OrderBy(l => l.Name, StringComparer.OrdinalIgnoreCase).ToList();
            // Sage assemblies loaded from the host's own bin
            status.StaleInBin = status.Loaded.Where(l => l.Origin == "bin").Select(l => l.Name).ToList();
            return status;
        }

        private static SageCandidate Describe(string bin)
        {
            string file = Path.Combine(bin, "Sage.Common.dll");
            // Used for both explicit and scanned folders; a missing Sage.Common.dll gives a null
            // FileVersion and the marker "missing" in place of a hash.
            return new SageCandidate
            {
                Path = bin,
                FileVersion = File.Exists(file) ? SafeFileVersion(file) : null,
                Sha1 = File.Exists(file) ? Sha1(file) : "missing"
            };
        }

        private static Version ParseVersion(string fileVersion)
        {
            Version v;
            return Version.TryParse(fileVersion ?? string.Empty, out v) ? v : new Version(0, 0);
        }

        private static string SafeFileVersion(string path)
        {
            // FileVersion can be null when the file has no version resource; any exception also
            // becomes null.
            try { return FileVersionInfo.GetVersionInfo(path).FileVersion; }
            catch { return null; }
        }

        private static string Sha1(string path)
        {
            try
            {
                // The sharing flags let hashing proceed while another process holds the file open;
                // dashes are stripped to give 40 uppercase hex characters.
                using (var sha = SHA1.Create())
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
            }
            catch (Exception ex) { return "unreadable: " + ex.Message; }
        }
    }
}
