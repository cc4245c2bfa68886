/*
 * Lists the add-ons installed through the Sage 200 admin service, scans a folder tree for .sdbx
 * packages, and pairs the two into update or new-install candidates that can then be installed or
 * uninstalled, with per-company database updates run separately. A typical flow is Logon, then
 * GetInstalledAddons and Scan, then Compare, whose candidates feed Install; Uninstall takes the
 * conflict sets that GetUninstallConflicts fetched. Installed and found add-ons are matched on a
 * GUID normalised to lowercase hyphenated form on both sides, and duplicate packages are resolved
 * by version text and then by build date. Long-running service work is queued under a fresh task
 * GUID and polled by WaitForTask, which calls the Status and Pump hooks between polls. Non-fatal
 * problems build up in Warnings, while failures that stop an operation are thrown as
 * DataException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Sage.MMSAdmin.AdminAPI;
using Sage.MMSAdmin.DBSchema.AddOns;
using Sage.MMSAdmin.DBSchema.Others;
using Sage.MMSAdmin.Kernel;
using Sage.MMSAdmin.ManifestSchema;
using Sage.MMSAdmin.Packager;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.Addons
{
    /// <summary>
    /// Reconciles add-ons between what's installed in a company database and a
    /// folder of .sdbx packages on disk. The admin service calls are made on
    /// behalf of a WinForms owner window.
    /// </summary>
    public sealed class AddonUpdateCoordinator
    {

        /// <summary>
        /// Passed as the window argument of every SrvcAcc call made here.
        /// </summary>
        private readonly IWin32Window ownerWindow;

        /// <summary>
        /// Receives progress text; the default is a no-op, so callers that never set it need no
        /// null checks.
        /// </summary>
        public Action<string> Status { get; set; } = m => { };

        /// <summary>
        /// Called before service calls and repeatedly during waits so the caller can pump its
        /// messages; the default does nothing.
        /// </summary>
        public Action Pump { get; set; } = () => { };

        /// <summary>
        /// The gap between task polls. Pause splits it into 100 ms slices, so the default of 2
        /// seconds becomes 20 slices, each preceded by a Pump.
        /// </summary>
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Collects non-fatal problems from Scan and Compare. Nothing in this class clears it, so
        /// entries build up across repeated calls.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();

        public AddonUpdateCoordinator(IWin32Window owner)
        {

            ownerWindow = owner;

        }

        public void Logon()
        {

            SrvcAcc.Logon(ownerWindow);
            // Set only after SrvcAcc.Logon has returned without throwing.
            App.Authenticated = true;

        }

        /// <summary>
        /// Add-ons installed in the current database.
        /// </summary>
        public List<InstalledAddon> GetInstalledAddons()
        {

            Status("Getting installed add-ons");
            Pump();

            AddOn ds;

            // A false return or a null dataset is thrown as an error rather than returned as an
            // empty list, which would make every scanned package look new in Compare.
            if (!SrvcAcc.AddOnGetList(ownerWindow, out ds) || ds == null)
                throw new DataException("Could not get the installed add-on list.");

            var output = new List<InstalledAddon>();

            foreach (
                var item in
                ds.tblAddOn
            )
            {

                // The title is HTML-decoded, and the GUID goes through NormaliseGuid so it matches
                // the keys that Compare builds from scanned packages.
                var candidate = new InstalledAddon()
                {
                    Id = item.AddOnID,
                    Name = WebUtility.HtmlDecode(item.AddOnTitle ?? ""),
                    Guid = NormaliseGuid(item.AddOnGuid),
                    Version = item.AddOnVersion ?? ""
                };

                // Any exception while reading the packaging date falls back to DateTime.MinValue,
                // so one incomplete row does not abort the whole list.
                try
                {
                    candidate.BuildDate = item.AddOnDateOfPackaging;
                }
                catch
                {
                    candidate.BuildDate = DateTime.MinValue;
                }

                // A core-component flag that cannot be read is likewise taken as false; any
                // non-zero value counts as true.
                try
                {
                    candidate.IsCoreComponent = item.AddOnIsSage200CoreComponent != 0;
                }
                catch
                {
                    candidate.IsCoreComponent = false;
                }

                output.Add(candidate);

            }

            // Sorted by name, ignoring case, for display; Compare does not depend on this order.
            return output.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();

        }

        public Manifest GetInstalledManifest(int addOnId)
        {

            XmlDocument doc;

            // Returns null without throwing when the service reports failure or sends no document;
            // Compare then takes the extension number as zero.
            if (!SrvcAcc.AddOnGetManifest(ownerWindow, addOnId, out doc) || doc == null)
                return null;

            return SchemaTools.DeserializeManifest(doc);

        }

        /// <summary>
        /// Every add-on package under the folder, keyed by GUID, or by name where there
        /// is none. Where the same add-on turns up more than once, the freshest copy wins.
        /// </summary>
        public List<FoundAddon> Scan(string root, bool searchSubfolders,
            CancellationToken cancel)
        {

            // A blank or missing folder throws at once instead of yielding an empty result.
            if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
                throw new DataException("The folder '" + root + "' could not be found.");

            // The root is made absolute so the file paths gathered below start with exactly this
            // text, which RelativeTo then strips.
            root = Path.GetFullPath(root);

            // Keyed by Identity and compared case-insensitively, so two packages carrying the same
            // add-on collapse to one entry.
            var output = new Dictionary<string, FoundAddon>(StringComparer.OrdinalIgnoreCase);
            var files = new List<string>();

            Status("Finding .sdbx files");
            Pump();

            // All paths are gathered before any package is opened, so cancelling during collection
            // stops before any reading starts.
            CollectFiles(root, searchSubfolders, files, cancel);

            foreach (var file in files)
            {

                // Cancellation is checked once per file; a package that is already being read
                // finishes first.
                cancel.ThrowIfCancellationRequested();

                var relative = RelativeTo(root, file);

                Status("Reading " + relative + "...");
                Pump();

                try
                {

                    // ReadPackage builds its whole list before returning, so if a file fails
                    // partway through, none of its add-ons reach the dictionary.
                    foreach (var found in ReadPackage(file))
                    {

                        found.RelativePath = relative;

                        var key = Identity(found);

                        FoundAddon existing;

                        // A new entry replaces the stored one only when Fresher finds it strictly
                        // newer, so on a full tie the first file found keeps its place. For
                        // example, 2.1 beats 2.0 whatever the dates, and between two copies of 2.0
                        // the later build date wins.
                        if (!output.TryGetValue(key, out existing) || Fresher(found, existing))
                            output[key] = found;

                    }

                }
                catch (Exception ex)
                {

                    // An unreadable package becomes a warning, with its path shown relative to the
                    // root, and is skipped; the scan carries on with the next file.
                    var broken = relative + " could not be read: " + ex.Message;

                    Warnings.Add(broken);

                    Log.Warn("Skipped unreadable package '" + file + "': " + ex.Message);

                }

            }

            // Every stored entry has a manifest, because ReadPackage drops entries without one, so
            // ordering by Manifest.Name never dereferences null.
            return output.Values
                .OrderBy(a => a.Manifest.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

        }

        /// <summary>
        /// Pairs what is installed with what is on offer, and adds the packages that are
        /// not installed at all. Core components are never candidates.
        /// </summary>
        public List<AddonUpdateCandidate> Compare(List<InstalledAddon> installed,
            List<FoundAddon> found)
        {

            // The found list is deduplicated again by Identity with the same Fresher rule, so a
            // list not produced by Scan, or joined from several scans, still gives one entry per
            // key.
            var foundByGuid = new Dictionary<string, FoundAddon>(StringComparer.OrdinalIgnoreCase);

            foreach (var addon in found)
            {

                FoundAddon existing;

                var key = Identity(addon);

                if (foundByGuid.TryGetValue(key, out existing) && !Fresher(addon, existing))
                    continue;

                foundByGuid[key] = addon;

            }

            var handled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var output = new List<AddonUpdateCandidate>();

            foreach (var addon in installed)
            {
                // Installed add-ons without a GUID are never matched and never recorded as
                // handled.
                if (string.IsNullOrEmpty(addon.Guid))
                    continue;

                FoundAddon match;

                // Only GUID keys are looked up here, so scanned packages keyed by name never pair
                // with an install and always reach the new-package loop below.
                if (!foundByGuid.TryGetValue(
                    "GUID:" + addon.Guid, out match
                ))
                    continue;

                // Recorded before the core-component check, so a matched core component is skipped
                // here and is also kept out of the new-package loop.
                handled.Add(addon.Guid);

                if (addon.IsCoreComponent || match.Manifest.IsSage200CoreComponent)
                    continue;

                Status("Checking " + addon.Name + " for updates");
                Pump();

                // Stays null when the read throws or GetInstalledManifest returns null. The
                // extension number is then zero and scripts count as absent, but only a throw adds
                // a warning.
                Manifest currentManifest = null;

                try
                {
                    currentManifest = GetInstalledManifest(addon.Id);
                }
                catch (Exception ex)
                {
                    Warnings.Add(addon.Name + ": the installed manifest could not be read (" +
                        ex.Message + "), so its extension number is taken as zero.");
                }

                var candidate = new AddonUpdateCandidate
                {
                    AddOnId = addon.Id,
                    Name = addon.Name,
                    Guid = addon.Guid,
                    CurrentVersion = addon.Version,
                    CurrentBuildDate = addon.BuildDate,
                    CurrentExtensionVersion = currentManifest != null
                        ? ExtensionVersionOf(currentManifest) : 0,
                    CurrentHasScripts = currentManifest != null && HasScripts(currentManifest),
                    FoundVersion = match.Manifest.Version ?? "",
                    FoundBuildDate = match.BuildDate,
                    FoundExtensionVersion = match.ExtensionVersion,
                    FoundHasScripts = match.HasScripts,
                    SdbxPath = match.SdbxPath,
                    RelativePath = match.RelativePath,
                    ComponentName = match.ComponentName,
                    AddOnHash = match.AddOnHash
                };

                // Positive means the package on disk is newer than the installed version, zero
                // means equal and negative means older. Candidates are returned in all three
                // cases, leaving the choice to the caller.
                candidate.Comparison = CompareVersions(candidate.FoundVersion, candidate.CurrentVersion);

                output.Add(candidate);

            }

            // Every found add-on whose GUID was not handled above becomes a new-install candidate.
            // This includes name-keyed packages, whose Guid is empty and so is never in handled.
            foreach (var addon in foundByGuid.Values)
            {

                if (handled.Contains(addon.Guid) || addon.Manifest.IsSage200CoreComponent)
                    continue;

                // AddOnId zero, IsNew and Comparison 1 mark this as an install rather than an
                // upgrade, so it reads as newer than any current version.
                var candidate = new AddonUpdateCandidate
                {
                    AddOnId = 0,
                    IsNew = true,
                    Name = addon.Manifest.Name ?? "",
                    Guid = addon.Guid,
                    CurrentVersion = "",
                    CurrentBuildDate = DateTime.MinValue,
                    CurrentExtensionVersion = 0,
                    CurrentHasScripts = false,
                    FoundVersion = addon.Manifest.Version ?? "",
                    FoundBuildDate = addon.BuildDate,
                    FoundExtensionVersion = addon.ExtensionVersion,
                    FoundHasScripts = addon.HasScripts,
                    SdbxPath = addon.SdbxPath,
                    RelativePath = addon.RelativePath,
                    ComponentName = addon.ComponentName,
                    AddOnHash = addon.AddOnHash,
                    Comparison = 1
                };

                // Not matched by GUID, so if an install of the same name is sitting there,
                // running this would seed a duplicate. Flag it rather than guess.
                var look = installed.FirstOrDefault(
                    a => string.Equals(a.Name, candidate.Name, StringComparison.OrdinalIgnoreCase)
                );

                // The match is on name only, ignoring case; the candidate is still added, and the
                // warning leaves the decision to the user.
                if (look != null)
                    Warnings.Add(
                        "'" + candidate.Name + "' (" + candidate.FoundVersion + ") in " + candidate.RelativePath +
                        " is not installed, but '" + look.Name + "' (" + look.Version + ") is, with GUID " +
                        candidate.Guid + " against " + look.Guid +
                        ". Review it before installing, as this seeds a new copy."
                    );

                output.Add(candidate);

            }

            // Updates and new packages come back as one list ordered by name, ignoring case.
            return output.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();

        }

        public void Install(AddonUpdateCandidate candidate)
        {

            Status("Reading " + candidate.RelativePath + "...");
            Pump();

            // The whole package is read into memory and handed to the service as bytes; the path
            // itself is not passed.
            var data = System.IO.File.ReadAllBytes(candidate.SdbxPath);
            // This one task GUID is used for the install call, every progress poll and the cleanup
            // delete.
            var task = Guid.NewGuid();

            Status("Installing " + candidate.Name + " " + candidate.FoundVersion + "...");
            Pump();

            // The code treats a true return from AddOnInstall as the service declining the job and
            // throws before any polling starts. The conflict sets are passed as null.
            if (SrvcAcc.AddOnInstall(ownerWindow, task, data, (RequirementConflicts)null,
                (FileNameConflicts)null, (FeatureConflicts)null, null, candidate.ComponentName,
                candidate.AddOnHash))
                throw new DataException(
                    "Another install or maintenance task is already running, so the service is not accepting '" +
                    candidate.Name + "'"
                );

            // WaitForTask returns only through its Failed branch, and its result text is discarded
            // here; an Error status throws with the message that InstallFailure builds.
            WaitForTask("Installing '" + candidate.Name + "'",
                () =>
                {

                    AsyncTaskStatus result;
                    SrvcAcc.AddOnGetProgressStatus(ownerWindow, task, out result);
                    return result;

                },
                () => SrvcAcc.AddOnDeleteAsyncTask(ownerWindow, task),
                text => InstallFailure(candidate, text)
            );

            AddonSession.Installed(candidate.Name);

        }

        public UninstallConflicts GetUninstallConflicts(InstalledAddon addon)
        {

            RequirementConflicts requirements;
            FileNameConflicts files;
            FeatureConflicts features;

            // The three conflict sets come back as out values. A true return is treated as failure
            // and thrown.
            if (SrvcAcc.AddOnUninstallationConflicts(ownerWindow, addon.Id, out requirements,
                out files, out features))
                throw new DataException(
                    "The uninstallation conflicts could not be retrieved for " + addon.Name + "."
                );

            return new UninstallConflicts
            {
                Requirements = requirements,
                Files = files,
                Features = features
            };

        }

        public void Uninstall(InstalledAddon addon, UninstallConflicts conflicts)
        {

            // Core components are refused before any task is created or any service call is made.
            if (addon.IsCoreComponent)
                throw new DataException(
                    "'" + addon.Name + "' is a core component, which is uninstalled " +
                    "through its own policy rather than add-on maintenance."
                );

            Status("Uninstalling " + addon.Name + " " + addon.Version + "...");
            Pump();

            var task = Guid.NewGuid();

            // The conflict sets from GetUninstallConflicts are passed back unchanged, and a true
            // return is treated as refusal.
            if (SrvcAcc.AddOnUninstall(ownerWindow, task, addon.Id, conflicts.Requirements,
                conflicts.Files, conflicts.Features))
                throw new DataException("Could not queue the uninstall of '" + addon.Name + "'");

            // Polling uses the same add-on progress call as Install, and UninstallFailure turns an
            // Error result into text.
            WaitForTask("Uninstalling '" + addon.Name + "'",
                () =>
                {

                    AsyncTaskStatus result;
                    SrvcAcc.AddOnGetProgressStatus(ownerWindow, task, out result);
                    return result;

                },
                () => SrvcAcc.AddOnDeleteAsyncTask(ownerWindow, task),
                text => UninstallFailure(addon, text)
            );

            AddonSession.Installed(addon.Name);

        }

        public List<AdminCompany> GetCompanies()
        {

            Company ds;

            if (!SrvcAcc.CompanyGetList(ownerWindow, out ds) || ds == null)
                throw new DataException("Could not get the company list.");

            var output = new List<AdminCompany>();

            foreach (
                var item in
                ds.tblCompany
            )
            {

                var company = new AdminCompany
                {
                    Id = item.CompanyID,
                    Name = item.CompanyName
                };

                // Server and database reads that throw become empty strings, and UpdateDatabase
                // later rejects a company where either one is blank.
                try
                {
                    company.Server = item.CompanyDBServerName;
                }
                catch
                {
                    company.Server = "";
                }

                try
                {
                    company.Database = item.CompanyDBName;
                }
                catch
                {
                    company.Database = "";
                }

                output.Add(company);

            }

            return output.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();

        }

        /// <summary>
        /// Brings one company's database up to the installed components. The database
        /// update (DBStartUpdate) runs first, then the company update (CompanyStartUpdate),
        /// both queued and polled to completion. Returns the first task's result.
        /// </summary>
        public string UpdateDatabase(AdminCompany company)
        {

            // This guard runs before any service call, so a company whose server or database could
            // not be read never queues any work.
            if (string.IsNullOrWhiteSpace(company.Server) || string.IsNullOrWhiteSpace(company.Database))
                throw new DataException("Company '" + company.Name + "' has no database server or name.");

            Status("Starting the database update for " + company.Database +
                " on " + company.Server + " (" + company.Name + ")");
            Pump();

            var task = Guid.NewGuid();

            // Unlike add-on tasks, this one is polled and deleted through the company's server
            // with GetAsyncTaskStatus and DeleteAsyncTask.
            if (SrvcAcc.CompanyDBStartUpdate(ownerWindow, task, company.Server, company.Database))
                throw new DataException(
                    "Another task may be running, so the database seed could not be queued for " + company.Name
                );

            // The result text of this first task is kept as the method's return value.
            var summary = WaitForTask("Seeding " + company.Name,
                () =>
                {

                    AsyncTaskStatus result;
                    SrvcAcc.GetAsyncTaskStatus(ownerWindow, company.Server, task, out result);
                    return result;

                },
                () => SrvcAcc.DeleteAsyncTask(ownerWindow, company.Server, task),
                text => "Seeding " + company.Name + " failed: " + text
            );

            Status("Updating " + company.Name + "...");
            Pump();

            // A separate task GUID keeps the second job's polls and cleanup apart from the first
            // task.
            var companyTask = Guid.NewGuid();

            // This is queued only after the first task has finished, because WaitForTask blocks;
            // if the first task throws, the company update never starts.
            if (SrvcAcc.CompanyStartUpdate(ownerWindow, companyTask, company.Server, company.Database, company.Id))
                throw new DataException(
                    "Another task may be running, so the update could not be queued for " + company.Name
                );

            // The result text of this task is discarded.
            WaitForTask("Updating " + company.Name,
                () =>
                {

                    AsyncTaskStatus result;
                    SrvcAcc.GetAsyncTaskStatus(ownerWindow, company.Server, companyTask, out result);
                    return result;

                },
                () => SrvcAcc.DeleteAsyncTask(ownerWindow, company.Server, companyTask),
                text => "Updating " + company.Name + " failed: " + text
            );

            return summary;

        }

        /// <summary>
        /// Polls a queued task until it finishes, pumping the caller's messages between
        /// polls, and gives up after six polls in a row without an answer.
        /// </summary>
        private string WaitForTask(string label,
            Func<AsyncTaskStatus> poll, Action delete, Func<string, string> failMessage)
        {

            // missed counts polls in a row that gave no status; errorText keeps the message of the
            // latest poll exception for the final error.
            var missed = 0;
            var errorText = "";

            while (true)
            {

                AsyncTaskStatus status = null;

                try
                {
                    // A poll that throws is handled the same way as a null answer.
                    status = poll();
                }
                catch (Exception ex)
                {
                    errorText = ex.Message;
                }

                if (status == null)
                {

                    missed++;

                    // Misses one to six pause and retry while reporting "attempt n of 6". The
                    // seventh miss in a row throws, with the last exception text appended; Trim
                    // removes the trailing space when there was none.
                    if (missed > 6)
                        throw new DataException((
                            "Lost contact with the add-on service while waiting for " +
                            label + ". " + errorText
                        ).Trim());

                    Status(string.Format("Reconnecting to the add-on service (attempt {0} of {1})", missed, 6));
                    Pause();

                    continue;

                }

                // Any real answer resets the count, so the wait gives up only after an unbroken
                // run of misses.
                missed = 0;

                switch (status.Status)
                {

                    // Ok means the task is still running: any result text is shown, and the loop
                    // polls again after a pause.
                    case GeneralResultCode.Ok:
                        if (!string.IsNullOrEmpty(status.Result))
                            Status(status.Result);
                        Pause();
                        break;

                    // Failed ends the wait: the task is deleted and its result text is returned,
                    // or an empty string when it is null.
                    case GeneralResultCode.Failed:
                        TryDelete(delete);
                        return status.Result ?? "";

                    // Error deletes the task and throws with the caller's message, built from the
                    // result text.
                    case GeneralResultCode.Error:
                        TryDelete(delete);
                        throw new DataException(failMessage(status.Result ?? ""));

                    // Any other code also deletes the task and then throws, naming the code and
                    // the label.
                    default:
                        TryDelete(delete);
                        throw new DataException(string.Format("Unexpected status {0} from {1}.", status.Status, label));

                }

            }

        }

        /// <summary>
        /// Cleanup never throws, so the caller sees the status or exception that WaitForTask raised
        /// and not a delete failure.
        /// </summary>
        private static void TryDelete(Action delete)
        {
            try { delete(); } catch { /* a leftover task is harmless */ }
        }

        private void Pause()
        {

            // For example, 2 s gives 20 ticks and 250 ms gives 2. Anything under 200 ms rounds
            // down to 1 or 0 and is raised to 1, so every pause is at least one 100 ms sleep with
            // one pump.
            var ticks = Math.Max(1, (int)(PollInterval.TotalMilliseconds / 100.0));

            for (var i = 0; i < ticks; i++)
            {
                Pump();
                Thread.Sleep(100);
            }

        }

        private static string InstallFailure(AddonUpdateCandidate candidate, string text)
        {

            ResultInfo info = null;
            // Text that fails to deserialize as a ResultInfo, or deserializes to null, falls back
            // to the raw service text.
            try { info = ResultInfo.Deserialize(text); } catch { /* not a result block */ }

            if (info == null)
                return candidate.Name + " did not install. " + text;

            var detail = InstallDetail(info);

            // Known result codes get a fixed explanation. Where the detail helps, the ResultInfo
            // message and error list are appended, and Trim removes the trailing space when the
            // detail is empty.
            switch (info.ResultID)
            {
                case ResultCode.PackageNotAppropriate:
                    return candidate.Name + " is not for this database. No " +
                        candidate.CurrentVersion + " is installed there.";

                case ResultCode.CannotInstallPackageVersion:
                    return candidate.Name + " already has a newer version installed. Install anyway is the way to force this.";

                case ResultCode.PackageApplied:
                    return candidate.Name + " is already installed at this version.";

                case ResultCode.IncorrectVersionForUpdate:
                    return candidate.Name + " is not installed, so there is nothing for it to update.";

                case ResultCode.PackageRequirementUnmet:
                    return candidate.Name + " needs another add-on that is not installed.";

                case ResultCode.ErrorsModifyingDatabase:
                    return (candidate.Name + " did not apply to the database. " + detail).Trim();

                case ResultCode.DatabaseVersionMismatch:
                    return (candidate.Name + " was packaged against a different database build. " + detail).Trim();

                case ResultCode.PackageUserNotLoggedOn:
                    return (candidate.Name + " could not reach the add-on service. " + detail).Trim();

                case ResultCode.SuppliedFileNameIncorrect:
                    return (candidate.Name + " has a script file with the wrong format version, which proves this package was built wrongly and will not apply to any database. " + detail).Trim();

                case ResultCode.PackageIsCoreComponent:
                    return candidate.Name + " is a core component and cannot be installed through add-on maintenance.";
            }

            // Any other code is reported by its value, followed by whatever detail the result
            // carries.
            return string.Format("{0} did not install, result {1}. {2}",
            candidate.Name, info.ResultID, detail).Trim();

        }

        private static string UninstallFailure(InstalledAddon addon, string text)
        {

            ResultInfo info = null;
            try { info = ResultInfo.Deserialize(text); } catch { /* not a result block */ }

            if (info == null)
                return addon.Name + " did not uninstall. " + text;

            // The parsing is the same as in InstallFailure, but only PackageApplied gets its own
            // message; every other code gets the generic text with detail.
            if (info.ResultID == ResultCode.PackageApplied)
                return addon.Name + " is a core component and cannot be uninstalled this way.";

            return string.Format("{0} did not uninstall, result {1}. {2}",
            addon.Name, info.ResultID, InstallDetail(info)).Trim();

        }

        /// <summary>
        /// The message comes first, then each error entry whose ToString is not blank, joined with
        /// single spaces. For example, the message "Failed" with entries null, "" and "Step 3"
        /// gives "Failed Step 3", and no message with no entries gives "".
        /// </summary>
        private static string InstallDetail(ResultInfo info)
        {

            var output = info.Message ?? "";

            if (info.ErrorMessages != null)
            {

                var entries = new List<string>();

                foreach (
                    var item in
                    info.ErrorMessages
                )
                {
                    if (item == null || string.IsNullOrWhiteSpace(item.ToString()))
                        continue;

                    entries.Add(item.ToString());

                }

                if (entries.Count > 0)
                    output = (output + " " + string.Join(" ", entries)).Trim();

            }

            return output;

        }

        private static List<FoundAddon> ReadPackage(string file)
        {

            var output = new List<FoundAddon>();

            // The package is disposed when the using block ends, including when reading throws.
            using (var package = PackageFile.Open(file))
            {

                // One .sdbx can hold several components, each listing several add-ons, so one file
                // may yield many entries.
                foreach (var component in package.GetComponents())
                {

                    var addons = package.GetAddOnFileList(component, UnpackBehaviour.Skip);

                    // A component with no list is skipped.
                    if (addons == null)
                        continue;

                    foreach (var item in addons)
                    {

                        // Entries without a manifest are dropped, which is what keeps Manifest
                        // non-null in Scan and Compare.
                        if (item.Value == null)
                            continue;

                        // The component name and the list key, stored as AddOnHash, are passed
                        // back to AddOnInstall with the file bytes; the derived fields are
                        // computed once here so later comparisons do not reparse the manifest.
                        output.Add(
                            new FoundAddon()
                            {
                                SdbxPath = file,
                                ComponentName = component,
                                AddOnHash = item.Key,
                                Manifest = item.Value,
                                Guid = NormaliseGuid(item.Value.Guid),
                                Version = ParseVersion(item.Value.Version),
                                BuildDate = ParseDate(item.Value.CreationDate),
                                ExtensionVersion = ExtensionVersionOf(item.Value),
                                HasScripts = HasScripts(item.Value)
                            }
                        );

                    }

                }

            }

            return output;

        }

        private static void CollectFiles(string folder, bool recurse,
            List<string> output, CancellationToken cancel)
        {

            // Checked once per folder visited, so cancellation takes effect between directories.
            cancel.ThrowIfCancellationRequested();

            try
            {
                // A folder that cannot be listed is skipped silently together with all its
                // subfolders, and no warning is recorded.
                output.AddRange(Directory.GetFiles(folder, "*.sdbx"));
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }

            // Without recursion, only the root's own files are taken.
            if (!recurse)
                return;

            string[] subfolders;

            try
            {
                subfolders = Directory.GetDirectories(folder);
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }

            foreach (
                var item in
                subfolders
            )
            {
                // Folders named AddOnCache, in any letter case and at any depth, are never
                // descended into.
                if (string.Equals(Path.GetFileName(item), "AddOnCache", StringComparison.OrdinalIgnoreCase))
                    continue;

                CollectFiles(item, recurse, output, cancel);

            }

        }

        /// <summary>
        /// The kind of key depends on whether the manifest's GUID is blank. A non-blank GUID gives
        /// "GUID:" plus the normalised Guid field, so braced upper-case and plain lower-case forms
        /// of one GUID share a key. Otherwise the key is "NAME:" plus the trimmed name, so packages
        /// with neither a GUID nor a name all share the key "NAME:".
        /// </summary>
        private static string Identity(FoundAddon candidate)
        {

            var guid = candidate.Manifest?.Guid;

            if (guid == null)
                guid = "";

            var trimmed = guid.Trim();

            if (trimmed.Length > 0)
                return "GUID:" + candidate.Guid;

            return "NAME:" + (candidate.Manifest?.Name ?? "").Trim();

        }

        private static bool Fresher(FoundAddon a, FoundAddon b)
        {

            // This compares the manifests' version text, not the parsed Version field, and only a
            // tie falls through to the build date.
            int compare = CompareVersions(a.Manifest.Version, b.Manifest.Version);

            if (compare != 0)
                return compare > 0;

            // A missing build date counts as the earliest possible, so a dated copy beats an
            // undated one; the strict greater-than means a full tie returns false.
            var at = a.BuildDate ?? DateTime.MinValue;
            var bt = b.BuildDate ?? DateTime.MinValue;

            return at > bt;

        }

        /// <summary>
        /// The highest script version in the manifest, or zero when it has none.
        /// </summary>
        public static int ExtensionVersionOf(Manifest manifest)
        {

            // Starting at zero means a manifest whose scripts all have zero or negative versions
            // also yields zero.
            var best = 0;

            if (manifest == null)
                return best;

            if (manifest.Files == null)
                return best;

            foreach (
                var item in
                manifest.Files
            )
            {

                // Only DBScript entries count; other file entries are ignored.
                var script = item as DBScript;

                if (script != null && script.Version > best)
                    best = script.Version;

            }

            return best;

        }

        public static bool HasScripts(Manifest manifest)
        {

            if (manifest == null)
                return false;

            if (manifest.Files == null)
                return false;

            foreach (
                var item in
                manifest.Files
            )
            {
                // Stops at the first script found.
                if (item is DBScript)
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Compares two version texts, numerically where both parse as versions and
        /// ordinally otherwise.
        /// </summary>
        public static int CompareVersions(string found, string current)
        {

            // Null and surrounding whitespace are ignored, and text that matches ignoring case
            // returns zero straight away.
            if (found == null)
                found = "";

            found = found.Trim();

            if (current == null)
                current = "";

            current = current.Trim();

            if (string.Equals(found, current, StringComparison.OrdinalIgnoreCase))
                return 0;

            var a = ParseVersion(found);
            var b = ParseVersion(current);

            // When both parse, numeric order decides, so "1.10" ranks above "1.9". When either
            // fails, ordinal text order decides; "2.0-beta" against "2.0" gives a positive result
            // because the shorter text sorts first. Versions that are numerically equal but
            // written differently also fall through, so "01.2" against "1.2" is negative, since
            // '0' sorts before '1'.
            if (a != null && b != null)
            {

                int compared = a.CompareTo(b);

                if (compared != 0)
                    return compared;

            }

            int byText = string.CompareOrdinal(found, current);

            if (byText != 0)
                return byText;

            return 1;

        }

        public static Version ParseVersion(string text)
        {

            if (text == null)
                text = "";

            Version output;

            // Version.TryParse needs two to four numeric parts, so "3" or an empty string gives
            // null.
            if (Version.TryParse(text.Trim(), out output))
                return output;

            return null;

        }

        public static DateTime? ParseDate(string text)
        {

            DateTime output;

            // Round trip, so a UTC stamp in the package is turned into local time.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out output))
                return output.Kind == DateTimeKind.Utc ? output.ToLocalTime() : output;

            return null;

        }

        public static string NormaliseGuid(string text)
        {

            if (text == null)
                text = "";

            Guid output;

            // A parsable GUID, in any accepted form with or without braces, becomes the lowercase
            // hyphenated "D" form; anything else is only trimmed and lowercased, and null becomes
            // "".
            if (Guid.TryParse(text.Trim(), out output))
                return output.ToString("D").ToLowerInvariant();

            return text.Trim().ToLowerInvariant();

        }

        private static string RelativeTo(string root, string path)
        {

            // The prefix test ignores case, and paths outside the root come back unchanged. For
            // example, root D:\Packs and file D:\Packs\Sub\a.sdbx give Sub\a.sdbx.
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return path;

            return path.Substring(root.Length).TrimStart('\\', '/');

        }

        /// <summary>
        /// One add-on read from a package: the file and component it came from, plus values derived
        /// from its manifest at scan time.
        /// </summary>
        public sealed class FoundAddon
        {
            public string SdbxPath;
            public string RelativePath;
            public string ComponentName;
            /// <summary>
            /// The key from GetAddOnFileList, passed back to the service on install.
            /// </summary>
            public string AddOnHash;
            public Manifest Manifest;
            public string Guid;
            /// <summary>
            /// Null when the manifest's version text does not parse; Fresher and Compare work from
            /// the text instead.
            /// </summary>
            public Version Version;
            /// <summary>
            /// Null when the manifest's creation date does not parse.
            /// </summary>
            public DateTime? BuildDate;
            public int ExtensionVersion;
            public bool HasScripts;

            public override string ToString()
            {
                // A null manifest leaves only the version separator and the path, because null
                // parts concatenate as empty.
                return Manifest?.Name + " " + Manifest?.Version + " (" + RelativePath + ")";
            }
        }

        /// <summary>
        /// One row from the service's add-on list, with the GUID normalised and BuildDate set to
        /// MinValue when the date could not be read.
        /// </summary>
        public sealed class InstalledAddon
        {
            public int Id;
            public string Name;
            public string Guid;
            public string Version;
            public DateTime BuildDate;
            public bool IsCoreComponent;

            public override string ToString()
            {
                return string.Format("{0} {1} (Id {2})", Name, Version, Id);
            }
        }

        /// <summary>
        /// Carries the three conflict sets from GetUninstallConflicts to Uninstall unchanged.
        /// </summary>
        public sealed class UninstallConflicts
        {
            public RequirementConflicts Requirements;
            public FileNameConflicts Files;
            public FeatureConflicts Features;
        }
    }
}
