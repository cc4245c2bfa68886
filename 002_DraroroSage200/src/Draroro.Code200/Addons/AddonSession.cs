using System;
using System.Collections.Generic;
using System.Linq;

namespace Draroro.Sage200.Coordinators.Addons
{
    /// <summary>
    /// Remembers which add-ons were installed during this run, so the user can be
    /// told to regenerate the dictionary to pick up new triggers.
    /// </summary>
    public static class AddonSession
    {
        private static readonly object locker = new object();
        private static readonly List<string> installedNames = new List<string>();

        /// <summary>
        /// Marks the named add-on as installed this session
        /// </summary>
        public static void Installed(string Name)
        {
            lock (locker)
            {
                // Names that differ only in case count as one add-on, and the first spelling is
                // kept.
                if (!installedNames.Contains(Name, StringComparer.OrdinalIgnoreCase))
                {
                    installedNames.Add(Name);
                }
            }
        }

        /// <summary>
        /// Gets everything installed this run
        /// </summary>
        public static List<string> InstalledThisSession
        {
            get
            {
                lock (locker)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock, and
                    // later installs don't change it.
                    return installedNames.ToList();
                }
            }
        }

        /// <summary>
        /// Gets the message shown after an install, or null if nothing was installed
        /// </summary>
        public static string RegenerateWarning()
        {
            // Reads one snapshot, so the empty check and the joined names see the same list.
            var installed = InstalledThisSession;
            if (installed.Count == 0)
            {
                return null;
            }

            return $"This installed {string.Join(", ", installed)}. Other add-ons depend on that code - regenerate the Draroro Code codeter dictionary so any new triggers apply.";
        }
    }
}
