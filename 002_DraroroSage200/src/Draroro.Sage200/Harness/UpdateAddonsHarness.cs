/*
 * Runs add-on maintenance from the command line through AddonUpdateCoordinator: it lists installed
 * add-ons and companies, scans a folder for add-on packages and compares them with what is
 * installed, and installs, updates the database for, or uninstalls one add-on. Start reads the
 * verb and an --apply flag, removes that flag from the arguments, and passes one shared
 * coordinator to a helper for each verb. Install, update-db and uninstall only report what they
 * find unless --apply is given. Install calls Scan to get its candidates, so the full comparison
 * is printed before it picks one. regenerate-gate instead saves OptionsForm off screen twice,
 * around a call to AddonSession.Installed, and prints pass or fail checks on the dialogs it
 * captured.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Sage.MMS.OrderProcessing;
using Sage.MMSAdmin.Kernel;
using Sage.MMSAdmin.ManifestSchema;
using Draroro;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Models;
using File = Sage.MMSAdmin.ManifestSchema.File;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// The host calls the Start override with the raw command-line words; every verb writes its
    /// results to the console rather than returning them.
    /// </summary>
    public class UpdateAddonsHarness : ConsoleFunction
    {
        /// <summary>
        /// This text is printed for an unknown verb and whenever a verb has too few operands. Any
        /// verb treats --apply as optional, and without it install, update-db and uninstall stop
        /// after reporting.
        /// </summary>
        private const string Usage = "Usage: installed | scan <root> [--no-subfolders] | companies | install <root> <add-on name or guid> --apply | update-db <company name> --apply | uninstall <add-on name or guid> [--apply] | regenerate-gate | logon";

        public override void Start(String[] Arguments)
        {
            // Only the verb is lowercased, so verbs match in any case while operands keep theirs.
            // Null or empty arguments give "", which falls to the default case and prints Usage.
            string verb = Arguments == null || Arguments.Length == 0
                ? ""
                : Arguments[0].ToLowerInvariant();

            // The flag is found anywhere in the list and in any case, so "install C:\drop Foo
            // --APPLY" and "install --apply C:\drop Foo" both apply.
            bool apply = Arguments != null && Arguments.Any(a => string.Equals(a, "--apply", StringComparison.OrdinalIgnoreCase));

            // Dropping --apply keeps the positions fixed: "install --apply C:\drop Foo" becomes
            // ["install", "C:\drop", "Foo"], so args[1] and args[2] are always the operands
            // wherever the flag was written.
            string[] args = (Arguments ?? new string[0]).Where(a => !string.Equals(a, "--apply", StringComparison.OrdinalIgnoreCase)).ToArray();

            var coordinator = new AddonUpdateCoordinator(null);
            // One coordinator serves the whole run. Its progress messages get a [status] prefix so
            // they stand apart from the harness's own lines.
            coordinator.Status = message => Console.WriteLine("[status] " + message);

            // Any exception from any verb is caught here and printed with its type name, message
            // and stack trace, so Start itself does not throw.
            try
            {
                switch (verb)
                {
                    case "installed":
                        ShowInstalled(coordinator);
                        break;

                    case "scan":
                        if (args.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }

                        // --no-subfolders is not removed from args, so it must follow the root:
                        // args[1] is taken as the root as it stands. The flag may appear anywhere
                        // after it to turn recursion off.
                        Scan(coordinator, args[1], !args.Any(a => string.Equals(a, "--no-subfolders", StringComparison.OrdinalIgnoreCase)));
                        break;

                    case "companies":
                        ListCompanies(coordinator);
                        break;

                    case "install":
                        if (args.Length < 3)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }

                        Install(coordinator, args[1], args[2], apply);
                        break;

                    case "update-db":
                        if (args.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }

                        UpdateDatabase(coordinator, args[1], apply);
                        break;

                    case "regenerate-gate":
                        RegenerateGate();
                        break;

                    case "uninstall":
                        // Fewer than two words means no add-on name or GUID was given.
                        if (args.Length < 2) { Console.WriteLine(Usage); break; }
                        Uninstall(coordinator, args[1], apply);
                        break;

                    case "logon":
                        Console.WriteLine("Logging on...");
                        // After logging on, the authentication flag and the installed list are
                        // printed, so one run shows whether the session can read Sage.
                        coordinator.Logon();
                        Console.WriteLine("Authenticated: " + App.Authenticated);
                        ShowInstalled(coordinator);
                        break;

                    default:
                        Console.WriteLine(Usage);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED [" + ex.GetType().Name + "]: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the options form through its real Save button twice. The checks expect the first
        /// save to show at least one dialog that names no add-on. After AddonSession.Installed
        /// records an add-on, the second save must show exactly one dialog naming it, and the
        /// number of last-known-good snapshot folders must not change.
        /// </summary>
        private static void RegenerateGate()
        {
            var s = QUAVONEXSettings.Fetch();
            // With no automation path set, lastKnownGood is null and countSnapshots returns 0 both
            // times, so the snapshot check passes trivially.
            string lastKnownGood = string.IsNullOrEmpty(s.AutomationPath) ? null : s.AutomationLastKnownGoodFolder;
            Func<int> countSnapshots = () =>
                lastKnownGood != null && Directory.Exists(lastKnownGood) ? Directory.GetDirectories(lastKnownGood).Length : 0;

            // The count is taken before either save, so a snapshot folder written by either save
            // shows up as a difference.
            int before = countSnapshots();

            List<string> first = ShowGateModal();
            Console.WriteLine("First save: " + string.Join(" | ", first).Replace("\r\n", " "));

            AddonSession.Installed("Gate test add-on");

            List<string> second = ShowGateModal();
            Console.WriteLine("After install: " + string.Join(" | ", second).Replace("\r\n", " "));

            int after = countSnapshots();

            // For example, the first check passes with one dialog reading "Restart required" but
            // fails if any captured dialog contains "installed:".
            Check(first.Count > 0 && !first.Any(d => d.Contains("installed:")), "gate shown on first save without naming an add-on");
            Check(second.Count == 1 && second[0].Contains("Gate test add-on") && second[0].Contains("installed"), "single gate dialog naming the newly installed add-on");
            Check(after == before, string.Format("last-known-good snapshots unchanged ({0} -> {1})", before, after));
        }

        private static List<string> ShowGateModal()
        {
            // The form is never shown on screen. The private m_btnSave field is read through
            // reflection so the click goes through the same handler a user would trigger.
            FormCapture.Run(() =>
            {
                using (var form = new OptionsForm())
                {
                    FormCapture.ShowOffScreen(form);

                    // this is what the real Save button does
                    ((Button)typeof(OptionsForm).GetField("m_btnSave", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form)).PerformClick();

                    FormCapture.Pump();
                    form.Close();
                }
            });

            // ToList copies the captured dialog texts, so the caller holds its own list after
            // FormCapture.Run has returned.
            return FormCapture.Dialogs.ToList();
        }

        private static void Check(bool ok, string label)
        {
            Console.WriteLine("  " + (ok ? "[PASS]" : "[FAIL]") + "  " + label);
        }

        /// <summary>
        /// Prints the packages found under root, then the comparison with installed add-ons, then
        /// the installed add-ons that no candidate covers. It returns the candidates so Install can
        /// choose from them.
        /// </summary>
        private static List<AddonUpdateCandidate> Scan(AddonUpdateCoordinator coordinator, string root, bool includeSubFolders = true)
        {
            // The installed list is read before scanning, and the same list is used both for
            // Compare and for the unmatched report.
            var installed = coordinator.GetInstalledAddons();
            var found = coordinator.Scan(root, includeSubFolders, CancellationToken.None);

            Console.WriteLine(string.Format("Found {0} add-on(s) under {1}:", found.Count, root));
            // The build date column is blank when the package has no date. The extension version
            // is shown only when the package has scripts, otherwise "unknown".
            foreach (var f in found)
                Console.WriteLine(string.Format("  {0,-41} {1,-25} {2,-18} {3,-45} {4,-34} {5,-40} {6,-40} {7}",
                ShortenName(f.Manifest.Name, 40), f.Manifest.Version,
                (f.BuildDate.HasValue ? f.BuildDate.Value.ToString("dd MMM yyyy HH:mm") : ""),
                (f.HasScripts ? f.ExtensionVersion.ToString() : "unknown"),
                f.Guid, f.RelativePath, f.ComponentName, f.AddOnHash));

            // anything the scan had trouble with
            foreach (string w in coordinator.Warnings)
                Console.WriteLine("  ! " + w);

            // This records how many warnings the scan left, so the later loop skips them and
            // prints only those Compare adds. With 3 warnings after the scan and 5 after Compare,
            // it prints the last 2.
            var warningCount = coordinator.Warnings.Count;

            var candidates = coordinator.Compare(installed, found);

            Console.WriteLine();
            Console.WriteLine(string.Format("Compared with the add-ons found in Sage (ignoring core components): {0}", candidates.Count));
            Console.WriteLine(string.Format("{0,-41} {1,-16} {2,-18}{3,-21}{4,-18}{5,-21}{6,-17}",
                "Add-on", "Status", "Current v", "Built", "Found v", "Built", "DB update"));
            foreach (var c in candidates)
                Console.WriteLine(string.Format("  {0,-41} {1,-16} {2,-18}{3,-21}{4,-18}{5,-21}{6,-17}{7}",
                    ShortenName(c.Name, 40), c.Status, c.CurrentVersion, c.CurrentBuild, c.FoundVersion, c.FoundBuild, c.DatabaseUpdate, c.RelativePath));

            // Warnings raised by the coordinator while comparing.
            foreach (string w in coordinator.Warnings.Skip(warningCount))
                Console.WriteLine("  ! " + w);

            // Which installed add-ons were not matched by any of the scan results?
            var matched = new HashSet<string>(candidates.Select(c => c.Guid), StringComparer.OrdinalIgnoreCase);
            // GUIDs are compared case-insensitively. Every installed add-on whose GUID matches no
            // candidate is listed, with core components marked.
            var unmatched = installed.Where(ct => !matched.Contains(ct.Guid)).ToList();
            if (unmatched.Count > 0)
            {
                Console.WriteLine();
                Console.WriteLine("Installed in Sage but not covered by the above: " + unmatched.Count);
                foreach (var n in unmatched)
                    Console.WriteLine(string.Format("  {0,-41} {1,-25} {2}{3}",
                        ShortenName(n.Name, 40), n.Version, n.Guid, n.IsCoreComponent ? "   <- core component" : ""));
            }

            return candidates;
        }

        private static void ShowInstalled(AddonUpdateCoordinator coordinator)
        {
            var installed = coordinator.GetInstalledAddons();
            Console.WriteLine("Installed add-ons found: " + installed.Count);
            Console.WriteLine(string.Format("{0,3} {1,-41} {2,-20} {3,-25} {4,-22} GUID",
                "Id", "Name", "Version", "Built", "Gate version"));
            foreach (var ct in installed)
            {
                string gateVersion = "-";
                try
                {
                    Sage.MMSAdmin.ManifestSchema.Manifest m = coordinator.GetInstalledManifest(ct.Id);
                    // The gate version is the extension version from the installed manifest when
                    // it has scripts, otherwise "-". If reading the manifest throws, a warning
                    // line is printed and the row still appears with "-".
                    gateVersion = AddonUpdateCoordinator.HasScripts(m) ? AddonUpdateCoordinator.ExtensionVersionOf(m).ToString() : "-";
                }
                catch (Exception ex) { Console.WriteLine("  ! " + ct.Name + ": " + ex.Message + "."); }
                Console.WriteLine(string.Format("{0,3} {1,-41} {2,-20} {3,-25} {4,-22} {5,-38} {6}",
                    ct.Id, ShortenName(ct.Name, 40), ct.Version, ct.BuildDate, gateVersion, ct.Guid, ct.IsCoreComponent ? "**Core" : ""));
            }
        }

        private static void ListCompanies(AddonUpdateCoordinator coordinator)
        {
            List<AdminCompany> companies = coordinator.GetCompanies();
            Console.WriteLine("Companies: " + companies.Count);
            foreach (AdminCompany company in companies)
            {
                Console.WriteLine(string.Format("  {0} | {1,-41} | {2} | {3}",
                    company.Id, ShortenName(company.Name, 40), company.Server, company.Database));
            }
        }

        // install <root> <name-or-guid> [--apply]        — dry run unless --apply; the database update is left pending
        private static void Install(AddonUpdateCoordinator coordinator, String root, String nameOrGuid, bool apply)
        {
            // Match on GUID first, then on name.
            string guid = AddonUpdateCoordinator.NormaliseGuid(nameOrGuid);

            // A dry run of install prints the whole scan and comparison before the chosen
            // candidate.
            List<AddonUpdateCandidate> candidates = Scan(coordinator, root);

            // An exact GUID match wins over a name match. Names must match in full, ignoring case,
            // and if several candidates share a name the first one in scan order is used.
            AddonUpdateCandidate target =
                candidates.FirstOrDefault(c => string.Equals(c.Guid, guid, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(c => string.Equals(c.Name, nameOrGuid, StringComparison.OrdinalIgnoreCase));

            if (target == null)
            {
                Console.WriteLine("No candidate found matching \"" + nameOrGuid + "\" under " + root + ".");
                return;
            }

            Console.WriteLine();
            Console.WriteLine(string.Format("Candidate: {0}", target));
            Console.WriteLine("  sdbx: " + target.SdbxPath);

            // This check comes before the apply check, so a candidate with the same version and
            // build date is never imported, even with --apply.
            if (target.IsSame)
            {
                Console.WriteLine("Same version and build date as installed — nothing to do.");
                return;
            }

            if (!apply)
            {
                Console.WriteLine("Dry run — nothing imported. Re-run with --apply to import and set the database update pending.");
                return;
            }

            coordinator.Install(target);
            // The hint to run update-db is added only when the candidate says it needs a database
            // update.
            Console.WriteLine("Imported " + target.Name + " -> " + target.FoundVersion + " (database update pending)" +
                (target.NeedsDatabaseUpdate ? "  — now run update-db \"<company>\" to apply" : ""));
        }

        // update-db <company name> [--apply]
        //   e.g. update-db "TP1 Company1"   (trimmed, case insensitive)
        private static void UpdateDatabase(AddonUpdateCoordinator coordinator, String companyName, bool apply)
        {
            List<AdminCompany> all = coordinator.GetCompanies();
            // Both names are trimmed and compared ignoring case, so " tp1 company1 " matches "TP1
            // Company1". The first match in the coordinator's order is used.
            AdminCompany company = all.FirstOrDefault(co => string.Equals(co.Name.Trim(), companyName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (company == null)
            {
                Console.WriteLine("No company found matching \"" + companyName + "\".");
                return;
            }
            Console.WriteLine(string.Format("Company: {0}", company));

            if (!apply)
            {
                Console.WriteLine("Dry run — no updaters executed. Re-run with --apply to update the database pending for this company.");
                return;
            }

            // Runs only with --apply, and the coordinator's result text is printed as it is.
            string result = coordinator.UpdateDatabase(company);

            Console.WriteLine("Result: " + result);
        }

        // uninstall <name-or-guid> [--apply]
        //   e.g. uninstall "Acumatica" --apply
        private static void Uninstall(AddonUpdateCoordinator coordinator, String nameOrGuid, bool apply)
        {
            string guid = AddonUpdateCoordinator.NormaliseGuid(nameOrGuid);
            List<AddonUpdateCoordinator.InstalledAddon> installed = coordinator.GetInstalledAddons();
            // A GUID match is tried first and the name is used only if no GUID matched. Unlike
            // Install, more than one match stops the command and lists the matches, so the GUID
            // can be given instead.
            List<AddonUpdateCoordinator.InstalledAddon> matches = installed.Where(d => string.Equals(d.Guid, guid, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0) matches = installed.Where(q => string.Equals(q.Name, nameOrGuid, StringComparison.OrdinalIgnoreCase)).ToList();

            if (matches.Count == 0) { Console.WriteLine("No installed add-on matching \"" + nameOrGuid + "\"."); return; }
            if (matches.Count > 1)
            {
                Console.WriteLine(string.Format("{0} installed add-ons match \"{1}\" — nothing done. Specify the GUID instead.", matches.Count, nameOrGuid));
                foreach (var m in matches) Console.WriteLine(string.Format("    {0} | {1} | {2} | {3} | {4}", m.Id, m.Name, m.Version, m.BuildDate, m.Guid));
                return;
            }

            var a = matches[0];
            Console.WriteLine(string.Format("{0}  {1}  (Id {2}, built {3})  guid {4}", a.Name, a.Version, a.Id, a.BuildDate, a.Guid));

            // Core components stop here, before the manifest is read, even with --apply.
            if (a.IsCoreComponent) { Console.WriteLine("  Core component — uninstall() would refuse (TheAddon.CoreComponent == 1)."); return; }

            Manifest manifest = coordinator.GetInstalledManifest(a.Id);
            // A null Files or DefinesFeatures list is counted as 0 instead of throwing.
            Console.WriteLine(string.Format("  manifest: {0} file(s) of its own, {1} DefinesFeature, scripts={2}",
                manifest.Files?.Count ?? 0, manifest.DefinesFeatures?.Count ?? 0, AddonUpdateCoordinator.HasScripts(manifest) ? "yes" : "no"));

            foreach (File f in manifest.Files ?? new List<File>())
                Console.WriteLine(string.Format("    {0,-16} {1}{2}", f.Type, f.Path, f.ServerNeedsRestart ? "  [server restart]" : ""));

            // The conflicts are looked up once. The same object is printed below and passed to
            // Uninstall, so what is applied is what the dry run showed.
            AddonUpdateCoordinator.UninstallConflicts c = coordinator.GetUninstallConflicts(a);

            Console.WriteLine("  pre-uninstall check (what Uninstall() would find):");
            ShowData("Requirements claiming this add-on", c.Requirements);
            ShowData("Files still not owned by any add-on", c.Files);
            ShowData("FeatureLock rows (about this add-on's OWN features)", c.Features);

            if (!apply) { Console.WriteLine("  Dry run. Re-run with --apply to remove it from the database (and run UnInstall.ksx)."); return; }
            coordinator.Uninstall(a, c);
            Console.WriteLine("Uninstalled " + a.Name + " " + a.Version + ". If that was the last non-core add-on, re-sync the Addon MD5 setting if writes are blocked.");
        }

        private static void ShowData(string label, DataSet ds)
        {
            // A null DataSet gets a note. Otherwise every table is printed with its row count, and
            // each row as column=value pairs.
            if (ds == null) { Console.WriteLine("    " + label + ": (query returned null)"); return; }
            foreach (DataTable t in ds.Tables)
            {
                Console.WriteLine(string.Format("    {0}: table '{1}' — {2} row(s)", label, t.TableName, t.Rows.Count));
                foreach (DataRow row in t.Rows)
                    Console.WriteLine("      " + string.Join("  ", t.Columns.Cast<DataColumn>().Select(c => string.Format("{0}={1}", c.ColumnName, row[c]))));
            }
        }

        private static string ShortenName(string txt, int maxLength)
        {
            if (txt == null) return "";
            if (txt.Length <= maxLength) return txt;
            // The result is at most maxLength characters including the ellipsis. A 45-character
            // name with a limit of 40 becomes its first 39 characters plus "…", and null becomes
            // "".
            return txt.Substring(0, maxLength - 1) + "…";
        }
    }
}
