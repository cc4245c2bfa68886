using System;
using System.Linq;
using System.IO;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Coordinators.SystemManager;
using Sage.Accounting.Common;
using Sage.Accounting;
using Sage.Accounting.Security;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>System Manager jobs of the add-on on a stand-in company.</summary>
    public class SystemManagerTests
    {
        [Fact]
        public void Clearing_disconnected_logins_logs_out_only_disconnected_sessions()
        {
            using (new Company())
            {
                // One login of each status, so the job must tell them apart.
                new UserLogin { UserName = "gone", LoginStatus = UserLoginStatusEnum.Disconnected }.Update();
                new UserLogin { UserName = "here", LoginStatus = UserLoginStatusEnum.Connected }.Update();

                // "sessions" is the command the job accepts. Any other command throws, as the last
                // test shows.
                new ClearDisconnectedLoginsCoordinator().Start(new[] { "sessions" });

                UserLoginStatuses left = new UserLoginStatuses();
                left.Find();
                Assert.Equal(new[] { "here" }, left.Cast<UserLoginStatus>().Select(s => s.UserName));
            }
        }

        [Fact]
        public void Clearing_active_locks_counts_them_and_fails_without_SQL_Server()
        {
            using (new Company())
            {
                var customer = new Sage.Accounting.SalesLedger.Customer { Reference = "ABC001" };
                customer.Update();
                // The lock lasts only for this using block. Disposing it must bring the count to
                // 0.
                using (Application.Lock(customer))
                {
                    Assert.Equal(1, ClearActiveLocksCoordinator.ActiveLockCount());
                    // The count is still 1 after the failure, so a failed clear must remove no
                    // lock.
                    Assert.ThrowsAny<InvalidOperationException>(() => ClearActiveLocksCoordinator.ClearActiveLocks());
                    Assert.Equal(1, ClearActiveLocksCoordinator.ActiveLockCount());
                }
                Assert.Equal(0, ClearActiveLocksCoordinator.ActiveLockCount());
            }
        }

        [Fact]
        public void Importing_analysis_code_values_from_CSV_syncs_existing_codes_and_creates_missing_ones()
        {
            using (Company company = new Company())
            {
                var region = new AnalysisCode { Name = "Region" };
                region.Update();
                new AnalysisCodeValue { AnalysisCodeDbKey = region.AnalysisCodeDbKey, Value = "East" }.Update();
                new AnalysisCodeValue { AnalysisCodeDbKey = region.AnalysisCodeDbKey, Value = "North" }.Update();
                string file = Path.Combine(company.Folder, "values.csv");
                // Header skipped, leaving 4 rows. Region: North unchanged, South added, East not
                // listed so deleted. Colour is created, and " Red " trims to the same Red, giving
                // 1 created, 2 added, 1 deleted, 1 unchanged.
                File.WriteAllLines(file, new[] { "Code Name,Value", "Region,North", "Region,South", "Colour,Red", "Colour, Red " });

                var coordinator = new ImportAnalysisCodeValuesCoordinator(file, true, true);
                // Process returns the errors found. Empty means every row was accepted.
                Assert.Empty(coordinator.Process());

                Assert.True(coordinator.Applied);
                Assert.Equal(new[] { "North", "South" }, Values("Region"));
                Assert.Equal(new[] { "Red" }, Values("Colour"));
                Assert.Equal("Imported 4 row(s) over 2 code(s): 1 code(s) created, 2 value(s) added, 1 value(s) deleted, 1 unchanged.", coordinator.Summary);
            }
        }

        [Fact]
        public void Importing_values_of_an_unknown_code_is_refused_unless_missing_codes_are_created()
        {
            using (Company company = new Company())
            {
                string file = Path.Combine(company.Folder, "values.csv");
                // With no header, this first line must be read as data. A header is therefore
                // recognised by its text, not skipped by position.
                File.WriteAllLines(file, new[] { "Colour,Red" });

                var errors = new ImportAnalysisCodeValuesCoordinator(file, false, false).Process();

                Assert.Equal("Colour", Assert.Single(errors).Reference);
                // A refused import must leave no code behind.
                Assert.Empty(ImportAnalysisCodeValuesCoordinator.FetchCodes());
            }
        }

        [Fact]
        public void Analysis_code_hierarchy_offers_the_child_values_linked_to_the_parent_value()
        {
            using (new Company())
            {
                var region = new AnalysisCode { Name = "Region" };
                region.Update();
                var town = new AnalysisCode { Name = "Town" };
                town.Update();
                var north = new AnalysisCodeValue { AnalysisCodeDbKey = region.AnalysisCodeDbKey, Value = "North" };
                north.Update();
                var leeds = new AnalysisCodeValue { AnalysisCodeDbKey = town.AnalysisCodeDbKey, Value = "Leeds" };
                leeds.Update();
                new AnalysisCodeValue { AnalysisCodeDbKey = town.AnalysisCodeDbKey, Value = "Bristol" }.Update();

                // Town's parent is Region, and only Leeds gets a parent value. Bristol has none,
                // so it is not offered under North.
                AnalysisCodeHierarchy.Reconcile(null,
                    new System.Collections.Generic.Dictionary<AnalysisCode, AnalysisCode> { [town] = region },
                    new System.Collections.Generic.Dictionary<AnalysisCodeValue, AnalysisCodeHierarchy.PendingValue> { [leeds] = new AnalysisCodeHierarchy.PendingValue { ParentSet = true, Parent = north } });

                AnalysisCodeHierarchy hierarchy = AnalysisCodeHierarchy.Load();
                Assert.Equal(AnalysisCodeHierarchy.Key(region), hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(town)));
                Assert.Equal(new[] { "Leeds" }, hierarchy.AllowedValues(town, AnalysisCodeHierarchy.Key(north)).Cast<AnalysisCodeValue>().Select(v => v.Value));
            }
        }

        [Fact]
        public void Analysis_code_filters_of_a_record_are_saved_and_read_back()
        {
            using (new Company())
            {
                var region = new AnalysisCode { Name = "Region" };
                region.Update();
                new AnalysisCodeMapping { FriendlyClassName = "Customer", FriendlyPropertyName = "Region", SlotIndex = 1, AnalysisCodeDbKey = region.AnalysisCodeDbKey }.Update();
                new AnalysisCodeValue { AnalysisCodeDbKey = region.AnalysisCodeDbKey, Value = "North" }.Update();
                new AnalysisCodeValue { AnalysisCodeDbKey = region.AnalysisCodeDbKey, Value = "South" }.Update();

                // The same record key, 7, is used to save and to reload.
                var codes = new Draroro.Sage200.Models.AnalysisCodes(AnalysisCodeMappingFriendlyClassNameEnum.Customer, 7L);
                Assert.Equal("Region", codes.First.Name);
                // Only South is included, so North must stay excluded after reloading.
                codes.First.Values.Cast<Draroro.Sage200.Models.AnalysisCodeValue>().Single(v => v.Value == "South").Include = true;
                codes.Save(7L, "Customer", AnalysisCodeMappingFriendlyClassNameEnum.Customer);

                var again = new Draroro.Sage200.Models.AnalysisCodes(AnalysisCodeMappingFriendlyClassNameEnum.Customer, 7L);
                Assert.Equal(new[] { "South" }, again.First.Values.Cast<Draroro.Sage200.Models.AnalysisCodeValue>().Where(v => v.Include).Select(v => v.Value));
            }
        }

        /// <summary>
        /// Sorted so the assertions don't depend on the order the store returns values.
        /// </summary>
        private static string[] Values(string code) =>
            ImportAnalysisCodeValuesCoordinator.FetchCode(code).Values.Cast<AnalysisCodeValue>().Select(v => v.Value).OrderBy(v => v).ToArray();

        [Fact]
        public void Clearing_logins_needs_a_known_command()
        {
            using (new Company())
                Assert.Throws<ApplicationException>(() => new ClearDisconnectedLoginsCoordinator().Start(new[] { "SOME" }));
        }
    }
}
