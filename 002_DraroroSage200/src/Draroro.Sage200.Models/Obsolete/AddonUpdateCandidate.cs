/*
 * Compares an installed add-on build with a found one and turns the result into display text.
 * IsNewer, IsSame and IsOlder come from IsNew and the sign of Comparison. Status, DatabaseUpdate
 * and ToString build their strings from those flags and the extension versions. Comparison is set
 * by the caller; nothing here computes it.
 */
using System;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// Pairs a reference (sandbox) add-on with the equivalent build installed locally so that the version info on each can be
    /// compared alongside any database extension scripts they ship with. IsNew indicates a build being introduced for the first
    /// time (nothing installed yet), whereas a Comparison of zero means the builds are otherwise identical.
    /// </summary>
    public class AddonUpdateCandidate
    {
        public int AddOnId { get; set; }
        public string Name { get; set; }
        public string Guid { get; set; }

        public string CurrentVersion { get; set; }
        public DateTime CurrentBuildDate { get; set; }
        public int CurrentExtensionVersion { get; set; }
        public bool CurrentHasScripts { get; set; }

        public string FoundVersion { get; set; }
        public DateTime? FoundBuildDate { get; set; }
        public int FoundExtensionVersion { get; set; }
        public bool FoundHasScripts { get; set; }

        public string SdbxPath { get; set; }
        public string RelativePath { get; set; }
        public string ComponentName { get; set; }
        public string AddOnHash { get; set; }

        public int Comparison { get; set; }
        public bool IsNew { get; set; }

        /// <summary>
        /// A new add-on counts as newer whatever Comparison holds, so exactly one of IsNewer,
        /// IsSame and IsOlder is true in every case.
        /// </summary>
        public bool IsNewer
        {
            get { return IsNew || Comparison > 0; }
        }

        public bool IsSame
        {
            get { return !IsNew && Comparison == 0; }
        }

        public bool IsOlder
        {
            get { return !IsNew && Comparison < 0; }
        }

        /// <summary>
        /// For a new add-on, any found scripts must run. Otherwise an update is needed only when
        /// the found extension version is higher: current 3 with found 5 gives true, and found 3
        /// gives false.
        /// </summary>
        public bool NeedsDatabaseUpdate
        {
            get { return IsNew ? FoundHasScripts : (FoundHasScripts && FoundExtensionVersion > CurrentExtensionVersion); }
        }

        public string Status
        {
            get
            {
                // This is checked before IsNewer because IsNewer is also true for new add-ons.
                if (IsNew)
                {
                    return "Not installed";
                }
                if (IsNewer)
                {
                    return "Newer build available";
                }
                if (IsSame)
                {
                    return "Same build";
                }
                return "Older than installed build";
            }
        }

        public string CurrentBuild
        {
            // DateTime.MinValue means there is no build date, and it shows as empty text.
            get { return CurrentBuildDate == DateTime.MinValue ? "" : CurrentBuildDate.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string FoundBuild
        {
            get { return FoundBuildDate == null ? "" : ((DateTime)FoundBuildDate).ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string DatabaseUpdate
        {
            get
            {
                // The cases are tried in order: no found scripts, new add-on, pending update,
                // current has no scripts, equal versions, and finally an installed version higher
                // than the found one. For example, current 4 with scripts and found 2 with scripts
                // falls through to "v4 installed, found v2 (no change needed)".
                if (!FoundHasScripts)
                {
                    return CurrentHasScripts ? String.Format("v{0} (no change needed)", CurrentExtensionVersion) : "No database updates";
                }
                if (IsNew)
                {
                    return String.Format("v{0} script to run", FoundExtensionVersion);
                }
                if (NeedsDatabaseUpdate)
                {
                    return String.Format("v{0} -> v{1} script to run", CurrentExtensionVersion, FoundExtensionVersion);
                }
                if (!CurrentHasScripts)
                {
                    return String.Format("Scripts from v{0} are not yet installed", FoundExtensionVersion);
                }
                if (FoundExtensionVersion == CurrentExtensionVersion)
                {
                    return String.Format("v{0} (no change needed)", FoundExtensionVersion);
                }
                return String.Format("v{0} installed, found v{1} (no change needed)", CurrentExtensionVersion, FoundExtensionVersion);
            }
        }

        public override string ToString()
        {
            // New add-ons show only the found build and extension version; the others show both
            // sides together with Status.
            if (IsNew)
            {
                return Name + " - not installed (found build v" + FoundVersion + ", " + FoundExtensionVersion + ")";
            }
            return Name + " - build installed v" + CurrentVersion + ", found v" + FoundVersion + " [" + Status + "] (" + CurrentExtensionVersion + ", " + FoundExtensionVersion + ")";
        }
    }
}
