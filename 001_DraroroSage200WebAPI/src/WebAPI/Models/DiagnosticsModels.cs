/*
 * Plain data types report plugin and Sage state; only PluginFingerprint has behaviour.
 * PluginFingerprint hashes a sorted map of file keys to values into one SHA-256 string, lists how
 * two such maps differ as "+", "~" and "-" entries, and saves itself as text. PluginStatus gathers
 * configuration, state and per-item lists built from LoadedPlugin, HostBinEntry and
 * DisabledController. CheckResult and PluginStatus hold hash strings and changed-file lists in the
 * same +/~/- form that Diff returns.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Draroro.Sage200.WebAPI.Models
{
    /// <summary>Hash over the plugin files, one "key=value" line per file.</summary>
    public sealed class PluginFingerprint
    {
        public const string FileName = "plugins.fingerprint";

        /// <summary>
        /// Built from an empty map with case-insensitive keys, so comparing any fingerprint against
        /// it reports every key of that fingerprint with "+".
        /// </summary>
        public static readonly PluginFingerprint Empty = From(new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase));

        public string Hash { get; private set; }
        public SortedDictionary<string, string> Lines { get; private set; }

        /// <summary>
        /// Entry order comes from the SortedDictionary's own comparer, so the same entries hash
        /// alike whatever order they were added in. The caller's dictionary is kept as Lines
        /// without copying, so later edits to it change Lines but not Hash.
        /// </summary>
        public static PluginFingerprint From(SortedDictionary<string, string> lines)
        {
            var sb = new System.Text.StringBuilder();
            // Each entry becomes key=value followed by a bare '\n'; e.g. {a.dll: 1f, b.dll: 2e}
            // hashes the text "a.dll=1f\nb.dll=2e\n".
            foreach (var kv in lines) sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
            string h;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                h = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "").ToLowerInvariant();
            return new PluginFingerprint { Hash = h, Lines = lines };
        }

        /// <summary>Lines that differ between two sets (+added ~changed -removed).</summary>
        public List<string> Diff(PluginFingerprint other)
        {
            var diff = new List<string>();
            // A null other counts as empty, so every own key is reported as added.
            var otherLines = other == null ? new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase) : other.Lines;
            foreach (var kv in Lines)
            {
                string otherSha;
                // Keys are looked up with the other map's comparer, while values are compared
                // ordinally, so a value that differs only in case shows as changed.
                if (!otherLines.TryGetValue(kv.Key, out otherSha)) diff.Add("+" + kv.Key);
                else if (!string.Equals(otherSha, kv.Value, StringComparison.Ordinal)) diff.Add("~" + kv.Key);
            }
            // Removals come after all additions and changes, in the other map's order.
            foreach (var kv in otherLines)
                if (!Lines.ContainsKey(kv.Key)) diff.Add("-" + kv.Key);
            return diff;
        }

        /// <summary>"hash\nkey=value" save; first line is the hash, the rest the files.</summary>
        public void Save(string path)
        {
            var sb = new System.Text.StringBuilder();
            // Entry lines here end with AppendLine's platform newline, not the '\n' used for
            // hashing, so a matching hash must be rebuilt from the parsed entries rather than from
            // the file's bytes.
            sb.AppendLine(Hash);
            foreach (var kv in Lines) sb.Append(kv.Key).Append('=').Append(kv.Value).AppendLine();
            // Encoding.UTF8 makes WriteAllText put a byte-order mark before the hash line; an
            // existing file is overwritten.
            File.WriteAllText(path, sb.ToString(), System.Text.Encoding.UTF8);
        }
    }

    /// <summary>One plugin DLL.</summary>
    public sealed class LoadedPlugin
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string FileVersion { get; set; }
        public string Path { get; set; }
        public DateTime LastWriteUtc { get; set; }
    }

    /// <summary>Bin entry vs the plugin's version.</summary>
    public sealed class HostBinEntry
    {
        public string Name { get; set; }
        public string BinVersion { get; set; }
        public string PluginVersion { get; set; }
        public bool InSync { get; set; }
    }

    /// <summary>Result of a refresh.</summary>
    public sealed class CheckResult
    {
        public string Action { get; set; }
        public string Reason { get; set; }
        public bool Forced { get; set; }
        public string Detail { get; set; }       // free-text (errors, counts)
        public string FingerprintBefore { get; set; }
        public string FingerprintAfter { get; set; }
        public List<string> ChangedFiles { get; set; } // "+x" / "~y" / "-z"
    }

    /// <summary>Everything the plugin status reports.</summary>
    public sealed class PluginStatus
    {
        // configuration
        public string Source { get; set; }
        public string SourcePath { get; set; }
        public bool ShadowCopy { get; set; }
        public string PluginDirectory { get; set; }
        public string Generation { get; set; }
        public int AppDomainId { get; set; }
        public DateTime AppDomainStartedUtc { get; set; }
        public bool Watch { get; set; }
        public int CheckIntervalMinutes { get; set; }

        // state
        public DateTime? LastCheckUtc { get; set; }
        public DateTime? LastSyncUtc { get; set; }
        public string LastSyncError { get; set; }
        public string LastError { get; set; }
        public string LoadedFingerprint { get; set; }
        public string CurrentFingerprint { get; set; }
        public bool Changed { get; set; }
        public List<string> ChangedFiles { get; set; }
        public bool RecycleRequested { get; set; }

        // facts
        public List<LoadedPlugin> Loaded { get; set; }
        public List<HostBinEntry> HostBin { get; set; }
        public List<string> Warnings { get; set; }
        public string[] DisableControllers { get; set; }  // controller name patterns (wildcards kept)
        public List<DisabledController> DisabledControllers { get; set; }

        public AuthStatus Auth { get; set; }
        public SageStatus Sage { get; set; }     // which Sage assemblies we resolve
    }

    /// <summary>One controller type unregistered and the assembly owning it.</summary>
    public sealed class DisabledController
    {
        public string Type { get; set; }
        public string Assembly { get; set; }
    }
}
