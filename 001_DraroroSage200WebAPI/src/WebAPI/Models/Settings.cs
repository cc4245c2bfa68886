/*
 * Plugin host settings are built from appSettings keys prefixed "Plugins:", with defaults used
 * when a key is missing, blank or unparsable. Load first derives the site, bin and AddOns folders,
 * then the source kind. Several later defaults depend on earlier results: whether any Plugins: key
 * exists at all, the source kind, and Watch. ExpandPath turns configured paths into absolute ones
 * against the site root, and Summary renders the loaded values as one log line.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace Draroro.Sage200.WebAPI.Models
{
    /// <summary>
    /// Reads the <c>Plugins:*</c> keys in Web.config.  Missing key => default.
    /// </summary>
    public sealed class PluginSettings
    {
        public const string Prefix = "Plugins:";

        public bool IsLegacy { get; private set; }
        public PluginSourceKind SourceKind { get; private set; }
        public string SourceSetting { get; private set; }     // Bin | SageAddOns | <path>
        public string SourcePath { get; private set; }        // expanded Bin/path, or null for SageAddOns
        public bool ShadowCopy { get; private set; }
        public string ShadowRoot { get; private set; }
        public int KeepGenerations { get; private set; }
        public string[] LoadPatterns { get; private set; }
        public string[] SkipPatterns { get; private set; }
        public bool Watch { get; private set; }
        public int CheckIntervalMinutes { get; private set; }
        public int QuietSeconds { get; private set; }
        public int MinRecycleIntervalSeconds { get; private set; }
        public string RefreshKey { get; private set; }
        public string[] HostBinSync { get; private set; }
        public string WarmUpUrl { get; private set; }
        public string[] DisableControllers { get; private set; }
        public string[] TestCompanies { get; private set; }
        public string TestBaseUrl { get; private set; }
        public string SiteRoot { get; private set; }
        public string BinFolder { get; private set; }
        public string AddOnsRoot { get; private set; }

        public static PluginSettings Load()
        {
            var app = ConfigurationManager.AppSettings;
            var s = new PluginSettings();

            // ApplicationPhysicalPath is null when the code is not hosted by ASP.NET, so the
            // AppDomain base directory is used instead.
            s.SiteRoot = HostingEnvironment.ApplicationPhysicalPath
                         ?? AppDomain.CurrentDomain.BaseDirectory;
            s.BinFolder = AppDomain.CurrentDomain.RelativeSearchPath
                          ?? Path.Combine(s.SiteRoot, "bin");
            // ApplicationRoot is read without the Plugins: prefix; e.g. C:\Sage gives
            // C:\Sage\AppData\AddOns, while an unset or empty value gives <SiteRoot>\AddOns.
            string appData = app["ApplicationRoot"];
            s.AddOnsRoot = Path.Combine(string.IsNullOrEmpty(appData) ? s.SiteRoot : Path.Combine(appData, "AppData"), "AddOns");

            // Legacy means no key at all starts with Plugins:, ignoring case; in that mode the
            // Skip and DisableControllers defaults below are empty lists.
            s.IsLegacy = !app.AllKeys.Any(k => k != null && k.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase));

            // The value arrives trimmed and is compared ignoring case; anything other than Bin or
            // SageAddOns is taken as a folder path, e.g. ~/Plugins resolves under the site root.
            s.SourceSetting = Get(app, "Source", "Bin");
            if (string.Equals(s.SourceSetting, "Bin", StringComparison.OrdinalIgnoreCase))
            {
                s.SourceKind = PluginSourceKind.Bin;
                s.SourcePath = Path.Combine(s.BinFolder, "Plugins");
            }
            else if (string.Equals(s.SourceSetting, "SageAddOns", StringComparison.OrdinalIgnoreCase))
            {
                s.SourceKind = PluginSourceKind.SageAddOns;
                // SourcePath stays null for this kind, and Summary omits it.
                s.SourcePath = null;
            }
            else
            {
                s.SourceKind = PluginSourceKind.Folder;
                s.SourcePath = ExpandPath(s.SourceSetting, s.SiteRoot);
            }

            // Watch is read before ShadowCopy because it feeds the shadow-copy default.
            s.Watch = GetBool(app, "Watch", false);

            // Shadow copying defaults to on except for a Bin source without Watch: Bin with Watch
            // off gives off, while Bin with Watch on, or any other source, gives on. An explicit
            // true/false overrides this.
            bool shadowDefault = s.SourceKind != PluginSourceKind.Bin || s.Watch;
            s.ShadowCopy = GetBool(app, "ShadowCopy", shadowDefault);
            // The default root is computed even when shadow copying is off, and it passes through
            // ExpandPath like a configured value.
            s.ShadowRoot = ExpandPath(Get(app, "ShadowRoot", DefaultShadowRoot()),
                                      s.SiteRoot);
            // Clamped to at least 1, so 0 or -3 becomes 1.
            s.KeepGenerations = Math.Max(1, GetInt(app, "KeepGenerations", 2));

            s.LoadPatterns = GetList(app, "Load", "*.dll");
            // Only the default depends on legacy mode; an explicit Plugins:Skip, even an empty
            // one, replaces it.
            s.SkipPatterns = GetList(app, "Skip", s.IsLegacy ? "" : "Sage.*.dll;System.*.dll;Microsoft.*.dll;Obbezo.*.dll");

            // Negative intervals become 0 and QuietSeconds never drops below 1; non-numeric values
            // fall back to 5, 10 and 60 before clamping.
            s.CheckIntervalMinutes = Math.Max(0, GetInt(app, "CheckIntervalMinutes", 5));
            s.QuietSeconds = Math.Max(1, GetInt(app, "QuietSeconds", 10));
            s.MinRecycleIntervalSeconds = Math.Max(0, GetInt(app, "MinRecycleIntervalSeconds", 60));

            // Null unless set; Summary reports the refresh endpoint as off while it is null or
            // empty.
            s.RefreshKey = Get(app, "RefreshKey", null);
            s.HostBinSync = GetList(app, "HostBinSync", "Draroro.dll;Draroro.Sage200.dll;Draroro.Sage200.API.dll");
            s.WarmUpUrl = Get(app, "WarmUpUrl", null);
            s.DisableControllers = GetList(app, "DisableControllers", s.IsLegacy ? "" : "Obbezo.*");
            s.TestCompanies = GetList(app, "TestCompanies", "");
            s.TestBaseUrl = Get(app, "TestBaseUrl", null);

            return s;
        }

        /// <summary>
        /// Meant for instances from Load: on a bare new PluginSettings() the array properties are
        /// null, and their .Length calls would throw.
        /// </summary>
        public string Summary()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("source=").Append(SourceKind);
            // SourcePath is null for SageAddOns, so only Bin and folder sources print it.
            if (SourceKind != PluginSourceKind.SageAddOns) sb.Append(" (").Append(SourcePath).Append(')');
            sb.Append(" shadow=").Append(ShadowCopy ? "on" : "off");
            if (ShadowCopy) sb.Append(" shadowRoot=").Append(ShadowRoot).Append(" keep=").Append(KeepGenerations);
            sb.Append(" watch=").Append(Watch ? "on" : "off");
            // Timing values print only with Watch on, e.g. " poll=5m quiet=10s guard=60s".
            if (Watch) sb.Append(" poll=").Append(CheckIntervalMinutes).Append("m quiet=").Append(QuietSeconds)
                         .Append("s guard=").Append(MinRecycleIntervalSeconds).Append('s');
            sb.Append(" endpoint=").Append(string.IsNullOrEmpty(RefreshKey) ? "off" : "on");
            sb.Append(" hostBinSync=").Append(HostBinSync.Length == 0 ? "off" : string.Join(";", HostBinSync));
            sb.Append(" load=").Append(string.Join(";", LoadPatterns));
            sb.Append(" skip=").Append(SkipPatterns.Length == 0 ? "(none)" : string.Join(";", SkipPatterns));
            if (DisableControllers.Length != 0) sb.Append(" disableControllers=").Append(string.Join(";", DisableControllers));
            if (IsLegacy) sb.Append(" [legacy: no Plugins:* keys]");
            return sb.ToString();
        }

        /// <summary>
        /// Expands a configured path: known Windows folder tokens (%LOCALAPPDATA% and friends),
        /// then ordinary %VAR% expansion, then ~/ and relative paths against the site root.
        /// </summary>
        public static string ExpandPath(string value, string siteRoot)
        {
            // Null, empty or whitespace input is returned unchanged rather than resolving to the
            // site root.
            if (string.IsNullOrWhiteSpace(value)) return value;
            var p = value.Trim();
            // These tokens are matched ignoring case and filled from GetFolderPath, so they follow
            // the process's known folders; a folder GetFolderPath cannot supply becomes an empty
            // string.
            p = ReplaceToken(p, "%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            p = ReplaceToken(p, "%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            p = ReplaceToken(p, "%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            p = Environment.ExpandEnvironmentVariables(p);
            // The two-character ~ prefix is cut off and the rest joined to siteRoot. Other
            // unrooted text is joined as is, e.g. Plugins\..\x under C:\site ends as C:\site\x
            // after GetFullPath. A path starting with a backslash counts as rooted and is not
            // joined.
            if (p.StartsWith("~/") || p.StartsWith("~\\")) p = Path.Combine(siteRoot, p.Substring(2));
            else if (!Path.IsPathRooted(p)) p = Path.Combine(siteRoot, p);
            return Path.GetFullPath(p);
        }

        /// <summary>
        /// Per-site folder under CommonApplicationData (or the temp folder when that is unavailable).
        /// </summary>
        private static string DefaultShadowRoot()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();

            // Stable per site: the IIS application id.
            string siteKey = HostingEnvironment.ApplicationID ?? "site";
            // An IIS id such as /LM/W3SVC/1/ROOT becomes LM-W3SVC-1-ROOT: each invalid file-name
            // character turns into '-', then dashes at either end are trimmed.
            foreach (var c in Path.GetInvalidFileNameChars()) siteKey = siteKey.Replace(c, '-');
            siteKey = siteKey.Replace('/', '-').Trim('-');
            // An id made only of invalid characters or dashes trims to nothing, so the fixed name
            // is used again.
            if (siteKey.Length == 0) siteKey = "site";

            return Path.Combine(root, "Draroro", "Sage200.WebAPI", "PluginShadow", siteKey);
        }

        private static string ReplaceToken(string path, string token, string replacement)
        {
            int i;
            // The search restarts from the beginning after each replacement until no occurrence is
            // left; a null replacement simply removes the token.
            while ((i = path.IndexOf(token, StringComparison.OrdinalIgnoreCase)) >= 0)
                path = path.Substring(0, i) + (replacement ?? string.Empty) + path.Substring(i + token.Length);
            return path;
        }

        // "Plugins:X"; a missing or blank value yields the fallback.
        private static string Get(NameValueCollection app, string key, string fallback)
        {
            var v = app[Prefix + key];
            // Trimming here means a value like " Bin " still matches the exact comparisons made by
            // callers.
            if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            return fallback;
        }

        private static bool GetBool(NameValueCollection app, string key, bool fallback)
        {
            var v = Get(app, key, null);
            bool b;
            // bool.TryParse accepts only true or false, in any case and with surrounding spaces;
            // values like 1 or yes fall back.
            return v != null && bool.TryParse(v, out b) ? b : fallback;
        }

        private static int GetInt(NameValueCollection app, string key, int fallback)
        {
            var v = Get(app, key, null);
            int i;
            // Non-numbers and values outside int range, e.g. 99999999999, fail TryParse and yield
            // the fallback.
            return v != null && int.TryParse(v, out i) ? i : fallback;
        }

        private static string[] GetList(NameValueCollection app, string key, string fallback)
        {
            // Missing key means "use the default"; an empty value yields an empty list.
            var v = app[Prefix + key];
            if (v == null) v = fallback;
            // Splits on both ; and , then trims and drops blank parts: "a.dll, b.dll;;" gives
            // a.dll and b.dll, and a value of only spaces gives an empty list, not the fallback.
            return v.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }
    }
}
