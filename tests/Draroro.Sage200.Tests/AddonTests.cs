using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Forms.Addons;
using Draroro.Sage200.Models;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

namespace Draroro.Sage200.Tests
{
    /// <summary>Updating add-ons from a folder of .sdbx packages, through the Sage administration service stand-in.</summary>
    public class AddonTests
    {
        /// <summary>
        /// Fixed Guids make a later package match the installed add-on of the same name.
        /// </summary>
        private const string WidgetsGuid = "6f1d2a34-0000-4000-8000-000000000001";
        private const string GadgetsGuid = "6f1d2a34-0000-4000-8000-000000000002";

        /// <summary>Writes a .sdbx: one component holding the add-on's manifest and its numbered SQL scripts.</summary>
        private static void Package(string path, string name, string guid, string version, params string[] scripts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                string files = "";
                for (int i = 0; i < scripts.Length; i++)
                {
                    // Scripts are numbered from 1, and each script's version is its number, so the
                    // last one gives the add-on's script version.
                    files += "<DBScript Type=\"DBScript\" Path=\"Scripts/" + (i + 1) + ".sql\" Version=\"" + (i + 1) + "\" />";
                    using (var writer = new StreamWriter(zip.CreateEntry(name + "/Scripts/" + (i + 1) + ".sql").Open()))
                        writer.Write(scripts[i]);
                }
                using (var writer = new StreamWriter(zip.CreateEntry(name + "/Manifest.xml").Open()))
                    writer.Write("<Manifest><Name>" + name + "</Name><Version>" + version + "</Version><Guid>" + guid +
                        "</Guid><CreationDate>2026-01-02T03:04:05</CreationDate><Files>" + files + "</Files></Manifest>");
            }
        }

        /// <summary>
        /// Scan's second argument is true, which the packages under the "new" subfolder rely on.
        /// </summary>
        private static List<AddonUpdateCandidate> Candidates(AddonUpdateCoordinator coordinator, string folder) =>
            coordinator.Compare(coordinator.GetInstalledAddons(), coordinator.Scan(folder, true, CancellationToken.None));

        [Fact]
        public void A_folder_of_packages_is_listed_installed_and_updates_the_company_database_from_the_screens()
        {
            using (var company = new Company())
            {
                var coordinator = new AddonUpdateCoordinator(null);
                string before = Path.Combine(company.Folder, "before");
                Package(Path.Combine(before, "Widgets.sdbx"), "Widgets", WidgetsGuid, "1.0.0.0", "CREATE TABLE Widget (Name TEXT)");
                coordinator.Install(Candidates(coordinator, before).Single());

                string folder = Path.Combine(company.Folder, "packages");
                Package(Path.Combine(folder, "Widgets 2.sdbx"), "Widgets", WidgetsGuid, "2.0.0.0",
                    "CREATE TABLE Widget (Name TEXT)", "ALTER TABLE Widget ADD Colour TEXT");
                // In a subfolder, so it is found only because the scan goes into subfolders.
                Package(Path.Combine(folder, "new", "Gadgets.sdbx"), "Gadgets", GadgetsGuid, "1.0.0.0", "CREATE TABLE Gadget (Name TEXT)");

                // The licence check stands before the screens: their own handlers run here, answering each question with Yes
                // (an error list would show up as one more dialog).
                var answered = new List<string>();
                var answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += (o, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        answered.Add(box.Text);
                        // Setting DialogResult closes the modal box, so its handler carries on as
                        // if Yes had been clicked.
                        box.DialogResult = DialogResult.Yes;
                    }
                };
                answer.Start();
                try
                {
                    using (var form = new UpdateAddonsForm(coordinator, Candidates(coordinator, folder), folder))
                    {
                        var rows = Field<ListView>(form, "list").Items.Cast<ListViewItem>().ToList();
                        // Sorted by name; the installed version (column 4) is blank for Gadgets.
                        Assert.Equal(new[] { "Gadgets|Not installed|1.0.0.0|", "Widgets|Newer build available|2.0.0.0|1.0.0.0" },
                            rows.Select(r => string.Join("|", r.SubItems[0].Text, r.SubItems[1].Text, r.SubItems[2].Text, r.SubItems[4].Text)));
                        // Every candidate starts checked, so the update takes both.
                        Assert.All(rows, r => Assert.True(r.Checked));

                        Handle(form, "UpdateButton_Click");
                        Assert.Equal(2, form.Installed.Count);
                    }
                    Assert.Equal(new[] { "Gadgets 1.0.0.0", "Widgets 2.0.0.0" }, coordinator.GetInstalledAddons().Select(a => a.Name + " " + a.Version));

                    using (var form = new UpdateDatabasesForm(coordinator, coordinator.GetCompanies()))
                    {
                        Handle(form, "ButtonAll_Click");
                        Handle(form, "ButtonOk_Click");
                        // Test is the only company, and ButtonAll selected it.
                        Assert.Equal("Test", form.Updated.Single().Name);
                    }
                }
                finally
                {
                    answer.Stop();
                }

                // Colour exists only once Widgets' second script has run, and Gadget only once
                // Gadgets' script has.
                company.Sql("INSERT INTO Widget (Name, Colour) VALUES ('a', 'red'); INSERT INTO Gadget (Name) VALUES ('b')");
                using (DbConnection connection = Sage.ObjectStore.DbConnectionFactory.CreateNew())
                using (DbCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    // || joins strings in this SQL; ScriptVersion is the number of the last script
                    // run.
                    command.CommandText = "SELECT AddOnTitle || ' ' || AddOnVersion || ' v' || ScriptVersion FROM AddOnDatabaseVersion ORDER BY AddOnTitle";
                    var versions = new List<string>();
                    using (DbDataReader reader = command.ExecuteReader())
                        while (reader.Read()) versions.Add(reader.GetString(0));
                    // Widgets has run two scripts and Gadgets one.
                    Assert.Equal(new[] { "Gadgets 1.0.0.0 v1", "Widgets 2.0.0.0 v2" }, versions);
                }
                // Exactly one question per screen; an error list would have added a third title.
                Assert.Equal(new[] { "Update addons", "Update" }, answered);
            }
        }

        [Fact]
        public void Installing_the_installed_version_again_fails_with_the_reason()
        {
            using (var company = new Company())
            {
                var coordinator = new AddonUpdateCoordinator(null);
                // A package with no scripts still installs.
                Package(Path.Combine(company.Folder, "packages", "Widgets.sdbx"), "Widgets", WidgetsGuid, "1.0.0.0");
                AddonUpdateCandidate candidate = Candidates(coordinator, Path.Combine(company.Folder, "packages")).Single();
                coordinator.Install(candidate);

                var error = Assert.Throws<DataException>(() => coordinator.Install(candidate));
                // Installing the same version again fails, and the message gives the reason.
                Assert.Equal("Widgets is already installed at this version.", error.Message);
            }
        }

        [Fact]
        public void The_harness_installs_a_package_of_the_folder_only_with_apply()
        {
            using (var company = new Company())
            {
                string folder = Path.Combine(company.Folder, "packages");
                Package(Path.Combine(folder, "Gadgets.sdbx"), "Gadgets", GadgetsGuid, "1.0.0.0", "CREATE TABLE Gadget (Name TEXT)");
                var output = new StringWriter();
                TextWriter console = Console.Out;
                Console.SetOut(output);
                try
                {
                    // Without --apply the harness only reports, and nothing is installed.
                    new Draroro.Sage200.Harness.UpdateAddonsHarness().Start(new[] { "install", folder, "Gadgets" });
                    Assert.Empty(new AddonUpdateCoordinator(null).GetInstalledAddons());
                    new Draroro.Sage200.Harness.UpdateAddonsHarness().Start(new[] { "install", folder, "Gadgets", "--apply" });
                }
                finally
                {
                    // Console.Out is restored even when the harness throws, so later tests still
                    // write to the console.
                    Console.SetOut(console);
                }

                Assert.Contains("Gadgets - not installed (found build v1.0.0.0, 1)", output.ToString());
                Assert.Contains("Imported Gadgets -> 1.0.0.0 (database update pending)", output.ToString());
                Assert.Equal("Gadgets 1.0.0.0", new AddonUpdateCoordinator(null).GetInstalledAddons().Select(a => a.Name + " " + a.Version).Single());
            }
        }
    }
}
