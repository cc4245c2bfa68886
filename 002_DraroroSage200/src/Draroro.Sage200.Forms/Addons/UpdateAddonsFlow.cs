using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using Draroro.Sage200.Coordinators.Addons;

namespace Draroro.Sage200.Forms.Addons
{
    /// <summary>
    /// The add-on update flow: pick the add-on folder (remembering the last one and optionally
    /// including its sub-folders), scan and compare against what's installed, then show the
    /// preview window (which imports + installs the selected add-ons on confirmation) and
    /// finally offer the database-update step on a fresh company read.
    /// </summary>
    public static class UpdateAddonsFlow
    {
        private const string RegistryKeyPath = @"Software\Draroro\Sage200";
        private const string RegistryValue = "AddonsRoot";

        /// <summary>
        /// Run the whole add-on update flow: pick the add-on folder (remembering the last one),
        /// scan + compare, show the preview (which imports + installs the selected add-ons on
        /// confirmation), and finally offer the database-update step. Does nothing if the
        /// selection or the scan is cancelled.
        /// </summary>
        public static async Task RunAsync(Form owner, Action<bool> setBusy)
        {
            bool searchSubfolders;
            string root = PickRoot(owner, out searchSubfolders);
            if (string.IsNullOrEmpty(root)) return;
            RememberRoot(root);

            var coordinator = new AddonUpdateCoordinator(owner);
            List<Models.AddonUpdateCandidate> candidates = null;

            await OperationRunner.For(owner, setBusy).RunAsync("Checking for add-on updates", (progress, ct) =>
            {
                using (var pg = new ProgressScope(progress))
                {
                    pg.Show(0, "Reading installed add-ons...");
                    coordinator.Status = message => { pg.Update(message); pg.Pump(); };
                    coordinator.Pump = pg.Pump;

                    var installed = coordinator.GetInstalledAddons();
                    var found = coordinator.Scan(root, searchSubfolders, ct);
                    candidates = coordinator.Compare(installed, found);
                }
                return Task.CompletedTask;
            });

            if (candidates == null) return;

            if (coordinator.Warnings.Count > 0)
            {
                var warnings = coordinator.Warnings.Select(w => new Models.GenericError("Add-on Folder", w)).ToList();
                using (var wf = new GenericErrorListForm("Add-on Folder Warnings", warnings))
                    wf.ShowDialog(owner);
            }

            if (candidates.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(
                    searchSubfolders
                        ? "No add-ons were found under:\r\n" + root + "\r\n(including its sub-folders)"
                        : "No add-ons were found in:\r\n" + root + ".",
                    "Update Add-ons",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            List<Models.AddonUpdateCandidate> installedNow;
            using (var form = new UpdateAddonsForm(coordinator, candidates, root))
            {
                if (form.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK) return;
                installedNow = form.Installed;
            }

            if (installedNow.Count == 0) return;

            List<string> dbNames = installedNow.Where(c => c.NeedsDatabaseUpdate).Select(c => c.Name).ToList();
            string msg = dbNames.Count > 0
                ? "Installed add-on(s), including " + string.Join(", ", dbNames) +
                  " - these add to the company database tables. Update the Sage 200 database(s) for the selected company(ies) now?"
                : "Installed add-on(s). Update the Sage 200 database(s) for the selected company(ies) now?";
            if (System.Windows.Forms.MessageBox.Show(msg, "Update Add-ons",
                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
            {
                var companies = coordinator.GetCompanies();
                if (companies.Count == 0)
                    throw new System.Data.DataException("Could not get a list of Sage 200 company databases.");
                using (var dbForm = new UpdateDatabasesForm(coordinator, companies))
                    dbForm.ShowDialog(owner);
            }

            System.Windows.Forms.MessageBox.Show(
                "Finished.\r\n\r\nNote: if these improvements don't stack onto changes you've made to the Sage 200 database yourself, stack the upload in the usual way (Sage 200 Explorer -> Developer -> Test System: Data Upload then Allow Stacking Of Changes).",
                "Update Add-ons", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        // The last-used add-ons folder, from the registry, used to preselect the picker.
        private static string SavedRoot()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    var value = key?.GetValue(RegistryValue) as string;
                    return value;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void RememberRoot(string root)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                    key?.SetValue(RegistryValue, root);
            }
            catch
            {
                // Non-essential.
            }
        }

        // Step one of the add-on flow: pick the folder - the Windows Vista/7-style "Select Folder"
        // explorer dialog with a "Search subfolders" checkbox - and say whether to include
        // sub-folders.
        private static string PickRoot(System.Windows.Forms.IWin32Window owner, out bool searchSubfolders)
        {
            searchSubfolders = false;
            string saved = SavedRoot();

            if (CommonFileDialog.IsPlatformSupported)
            {
                var cfd = new CommonOpenFileDialog
                {
                    EnsureReadOnly = true,
                    IsFolderPicker = true,
                    AllowNonFileSystemItems = false,
                    Multiselect = false,
                    Title = "Select the add-ons folder"
                };
                if (!string.IsNullOrEmpty(saved) && Directory.Exists(saved)) cfd.InitialDirectory = saved;

                var subfolders = new CommonFileDialogCheckBox("Search subfolders", false);
                cfd.Controls.Add(subfolders);

                if (cfd.ShowDialog() != CommonFileDialogResult.Ok) return null;
                searchSubfolders = subfolders.IsChecked;
                return cfd.FileName;
            }

            // Not on Vista or later - classic folder-browser dialogs have no spare control for
            // the checkbox, so sub-folders are not searched there.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = "Select the add-ons folder";
                dlg.ShowNewFolderButton = false;
                if (!string.IsNullOrEmpty(saved) && Directory.Exists(saved)) dlg.SelectedPath = saved;
                return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
            }
        }
    }
}
