/*
 * A console harness for hierarchical analysis codes. Start reads the first argument as a command,
 * runs one script method with the remaining arguments, and then fails the run if any Assert call
 * recorded a failure. The data scripts seed, link, show, export, import and remove three test
 * codes and their values. They work through the code and value link tables and the
 * AnalysisCodeHierarchy helper. The GUI scripts open Sage forms off-screen inside FormCapture.Run,
 * attach the customisations and check their grids. Scripts that name the test codes need Seed to
 * have run first. Cleanup undoes Seed, using a temp-folder backup file to put back any mapping
 * slot Seed took over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Factories;
using Sage.Accounting.Common.Forms;
using Sage.Accounting.Common.Forms.Controls;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Amendability;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.Common.UI;
using Sage.MMS;
using Sage.MMS.SystemManager;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using Draroro.Sage200.Coordinators.SystemManager;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.Models;
using Customisations = Draroro.Sage200.Customisations;
using AnalysisCode = Sage.Accounting.Common.AnalysisCode;
using AnalysisCodeValue = Sage.Accounting.Common.AnalysisCodeValue;
using PersistentBusinessObject = Sage.Common.DataAccess.PersistableBusinessObject;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Harness exerciser for the hierarchical analysis codes facility. Drives
    /// the form customisations (<see cref="Draroro.Sage200.Customisations.SystemManager.MaintainAnalysisCodes"/>,
    /// <see cref="Draroro.Sage200.Customisations.Shared.HierarchicalAnalysisCodes"/>) through FormCapture's off-screen window handling
    /// and exercises the validation and save paths behind those screens.
    ///
    /// Arguments mirror the console lines:
    ///   schema | setting [on|off] | seed
    ///   link-code &lt;child&gt; &lt;parent|none&gt;
    ///   link-value &lt;code&gt; &lt;value&gt; &lt;parent-value|none&gt; [description]
    ///   show &lt;code&gt;
    ///   allowed &lt;code&gt; [parent-value]
    ///   validate stock|customer|supplier|order &lt;key&gt; [&lt;code&gt;=&lt;value&gt; ...]
    ///   maintain-form [save]
    ///   entity-form stock &lt;code&gt; [&lt;child&gt;=&lt;value&gt; ...]
    ///   rename-code stock &lt;code&gt; &lt;child code&gt; [&lt;code&gt;=&lt;value&gt; ...] - opens the child code's value lookup
    ///   shots &lt;folder&gt; [stock code] - saves captures of the analysis code forms
    ///   export &lt;code&gt; &lt;file&gt; / import-values &lt;code&gt; &lt;file&gt; [replace] [nosave]
    ///   cleanup
    /// </summary>
    public class HierarchicalAnalysisCodesTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Message of the DataException that Start throws when the command is missing or not
        /// recognised.
        /// </summary>
        private const string Usage =
            "Usage: schema | setting [on|off] | seed " +
            "| link-code <child> <parent|none> " +
            "| link-value <code> <value> <parent-value|none> [description] " +
            "| show <code> | allowed <code> [parent-value] " +
            "| validate stock|customer|supplier|order <key> [<code>=<value> ...] " +
            "| maintain-form [save] " +
            "| entity-form stock <stock code> [<code>=<value> ...] " +
            "| export <code> <file> | import-values <code> <file> [replace] [nosave] " +
            "| cleanup";

        /// <summary>
        /// Names of the three test codes that Cleanup removes. Seed and the form checks write the
        /// same names as literals, so a rename has to be made in every one of those places.
        /// </summary>
        private const string RangeCode = "ZZ Range";
        private const string CollectionCode = "ZZ Collection";
        private const string FamilyCode = "ZZ Family";

        /// <summary>Assertion failures accumulated across the run; any makes the run fail at the end.</summary>
        private int _failures;

        public override bool SuppressResultsEmail => true;

        public override void Start(string[] Arguments)
        {
            // A null argument array is treated as empty. The command is lowercased, so "SEED" and
            // "seed" match the same case. A missing command becomes "", which reaches the default
            // branch and throws the usage text.
            var argument = (Arguments ?? new string[0]).FirstOrDefault()?.ToLowerInvariant() ?? "";
            // Everything after the command. Scripts read it through Arg, so an argument that was
            // not supplied arrives as null rather than throwing.
            var rest = (Arguments ?? new string[0]).Skip(1).ToArray();

            switch (argument)
            {
                case "schema":
                    Schema();
                    break;
                case "setting":
                    Setting(Arg(rest, 0));
                    break;
                case "seed":
                    Seed();
                    break;
                case "link-code":
                    LinkCode(Arg(rest, 0), Arg(rest, 1));
                    break;
                case "rename-code":
                    // rename-code passes the entity type, the key and the child code, then treats
                    // every later argument as a code=value pair.
                    ChildLookupPopup(Arg(rest, 0), Arg(rest, 1), Arg(rest, 2), rest.Skip(3).ToArray());
                    break;
                case "link-value":
                    // The fourth argument is the optional description; when it is absent, null
                    // reaches SetValueParent and leaves any stored description as it is.
                    LinkValue(Arg(rest, 0), Arg(rest, 1), Arg(rest, 2), Arg(rest, 3));
                    break;
                case "show":
                    Show(Arg(rest, 0));
                    break;
                case "allowed":
                    Allowed(Arg(rest, 0), Arg(rest, 1));
                    break;
                case "validate":
                    // After the entity type and key, every remaining argument is offered to
                    // ParseOverrides; any argument without an '=' is ignored there.
                    Validate(Arg(rest, 0), Arg(rest, 1), rest.Skip(2).ToArray());
                    break;
                case "maintain-form":
                    // Save mode is switched on if any later argument equals "save" in any case,
                    // wherever it appears.
                    MaintainForm(rest.Any(a => a.ToLowerInvariant() == "save"));
                    break;
                case "entity-form":
                    EntityForm(Arg(rest, 0), Arg(rest, 1), rest.Skip(2).ToArray());
                    break;
                case "export":
                    ExportTree(Arg(rest, 0), Arg(rest, 1));
                    break;
                case "shots":
                    CaptureForms(Arg(rest, 0), Arg(rest, 1));
                    break;
                case "import-values":
                    // The options are lowercased here, so "Replace" or "NOSAVE" still match the
                    // exact checks in ImportValues.
                    ImportValues(Arg(rest, 0), Arg(rest, 1), rest.Skip(2).Select(a => a.ToLowerInvariant()).ToList());
                    break;
                case "cleanup":
                    Cleanup();
                    break;
                default:
                    throw new DataException(Usage);
            }

            // This is checked only after the script returns normally. If a script throws, both
            // this check and the OK marker are skipped and the exception ends the run.
            if (_failures > 0)
            {
                throw new ApplicationException($"Harness completed with {_failures} failed assertion(s).");
            }

            // This marker is logged only when the script neither threw nor recorded a failed
            // assertion.
            Log.Info("ZZ_HIERARCHY_HARNESS_OK");
        }

        /// <summary>
        /// Returns null for a null array or an index past its end. For example, Arg(["a"], 1) gives
        /// null, which the scripts treat as an argument that was not supplied.
        /// </summary>
        private static string Arg(string[] a, int i) => a != null && a.Length > i ? a[i] : null;

        /// <summary>
        /// Records the outcome of an assertion without aborting, so the GUI
        /// checks keep going after a failed one and report everything broken.
        /// </summary>
        private void Assert(bool ok, string message)
        {
            if (ok)
            {
                Log.Info("PASS: " + message);
            }
            else
            {
                // Each failure adds one. Start turns any non-zero count into an
                // ApplicationException once the script has finished.
                _failures++;
                Log.Info("FAIL: " + message);
            }
        }

        #region Shared helpers

        /// <summary>
        /// Resolves a code by name, failing loudly if the facility install has not been run.
        /// </summary>
        private static AnalysisCode CodeNamed(string name)
        {
            // A null result means no code has that name. It is turned into an exception here, so
            // callers can use the result without checking it.
            var code = ImportAnalysisCodeValuesCoordinator.FetchCode(name);

            if (code == null)
            {
                throw new DataException("No analysis code named '" + name + "' - has the hierarchical analysis codes install been run?");
            }

            return code;
        }

        private static AnalysisCodeValue ValueNamed(AnalysisCode code, string value)
        {
            // A linear, case-insensitive scan in which the first match wins, so "north" finds the
            // value "North". The collection has to be cast before it can be enumerated.
            foreach (AnalysisCodeValue existing in (PersistentObjectCollection)code.Values)
            {
                if (string.Equals(existing.Value, value, StringComparison.OrdinalIgnoreCase))
                {
                    return existing;
                }
            }

            // Reached only when no value matches, so the method never returns null.
            throw new DataException("'" + code.Name + "' has no value '" + value + "'");
        }

        /// <summary>
        /// A null, empty, "none" in any case, or "-" all mean that there is no parent. For example,
        /// "NONE" gives true, while "n" gives false and is then looked up as a real name.
        /// </summary>
        private static bool IsNone(string value) =>
            string.IsNullOrEmpty(value) || string.Equals(value, "none", StringComparison.OrdinalIgnoreCase) || value == "-";

        #endregion

        #region Script 1 - structure verification

        private void Schema()
        {
            // Each table read has its own try block, so a failure in one does not hide the result
            // of the other. A failure is recorded as a failed assertion rather than aborting the
            // script.
            try
            {
                Log.Info($"Link table QUAVONEXAnalysisCodeLinks rows: {QUAVONEXAnalysisCodeLinks.FetchAll().Count}");
                Log.Info($"Link table QUAVONEXAnalysisCodeValueLinks rows: {QUAVONEXAnalysisCodeValueLinks.FetchAll().Count}");
            }
            catch (Exception ex)
            {
                Assert(false, "Link tables are not readable - " + ex.Message + " (run install_hierarchical_analysis_codes.sql first)");
            }

            try
            {
                // Reads the stored switch so it can be compared with the helper's own Enabled
                // flag, which is logged below.
                Log.Info($"QUAVONEXSettings readable, EnableAnalysisCodeHierarchy = {QUAVONEXSettings.Fetch().EnableAnalysisCodeHierarchy}");
            }
            catch (Exception ex)
            {
                Assert(false, "QUAVONEXSettings is not readable - " + ex.Message);
            }

            Log.Info($"Hierarchy facility enabled: {AnalysisCodeHierarchy.Enabled}");
        }

        #endregion

        #region Script 2 - global switch

        private void Setting(string value)
        {
            var setting = QUAVONEXSettings.Fetch();

            // With no value the stored setting is left untouched and only reported.
            if (!string.IsNullOrEmpty(value))
            {
                // Any value other than "on" (in any case) turns the switch off. For example, "yes"
                // disables it.
                setting.EnableAnalysisCodeHierarchy = value.ToLowerInvariant() == "on";
                setting.Update();
            }

            Log.Info($"EnableAnalysisCodeHierarchy = {setting.EnableAnalysisCodeHierarchy}");
        }

        #endregion

        #region Script 3 - seed

        /// <summary>
        /// Fetches a code by name, creating it if absent, adds any of the given
        /// values it lacks and switches overtyping off. Existing values are kept.
        /// </summary>
        private AnalysisCode SeedCodeWithValues(string name, params string[] values)
        {
            // Reuses an existing code of this name, so running Seed again does not create a
            // duplicate.
            var code = ImportAnalysisCodeValuesCoordinator.FetchCode(name);

            if (code == null)
            {
                // A new code is saved straight away, before its values are added, and the values
                // then take its key.
                var incoming = AnalysisCodeFactory.Factory.CreateNew();
                incoming.Name = name;
                incoming.AllowNewOnEntry = false;
                incoming.AllowOvertype = true;
                ((PersistentBusinessObject)incoming).Update();
                Log.Info("Created analysis code '" + name + "'.");
                code = incoming;
            }

            foreach (var value in values)
            {
                // The inner loop runs through every stored value and ORs the case-insensitive
                // matches together. So "north" will not add a second "North", and a value is
                // created only when nothing matches.
                bool exists = false;

                foreach (AnalysisCodeValue existing in (PersistentObjectCollection)code.Values)
                {
                    exists = exists || string.Equals(existing.Value, value, StringComparison.OrdinalIgnoreCase);
                }

                if (!exists)
                {
                    // New values are created through the code's own Values collection. Each one is
                    // given the code's key and saved separately.
                    var created = ((PersistentObjectCollection)code.Values).AddNew() as AnalysisCodeValue;
                    created.Value = value;
                    created.AnalysisCodeDbKey = code.AnalysisCodeDbKey;
                    ((PersistentBusinessObject)created).Update();
                }
            }

            // Overtyping is forced off, but the code is written back only when the flag was
            // actually on, so a rerun does no needless update.
            if (code.AllowOvertype)
            {
                code.AllowOvertype = false;
                ((PersistentBusinessObject)code).Update();
            }

            // Re-fetches by name, so the caller gets the code as it is now stored, including any
            // values just added.
            return ImportAnalysisCodeValuesCoordinator.FetchCode(name);
        }

        /// <summary>
        /// The backup file sits in the temp folder. Each line holds entity class, slot index,
        /// displaced code key and friendly name, separated by '|'. SeedMapping appends lines,
        /// RestoreDisplacedMapping reads them, and Cleanup deletes the whole file at the end.
        /// </summary>
        private static string MappingBackupPath => Path.Combine(Path.GetTempPath(), "zz_hierarchy_mapping_backup.txt");

        /// <summary>
        /// Puts a code on an entity mapping. Reuses a slot already carrying
        /// that code (reruns must not add duplicates); otherwise the first free
        /// slot, otherwise a slot holding an empty 'ZZ Test n' code, whose
        /// mapping is recorded in the backup file for cleanup.
        /// </summary>
        private void SeedMapping(string entityFullName, AnalysisCode code)
        {
            // Fetches every mapping slot defined for the entity class. The three passes below all
            // walk this same collection.
            var mappings = AnalysisCodeMappingCollectionFactory.Factory.FetchForClass(entityFullName);

            foreach (AnalysisCodeMapping mapping in mappings)
            {
                // The first pass compares numeric keys through the Key helper. Empty slots are
                // skipped because their key is null. If the code is already on a slot, the method
                // stops here.
                if (!mapping.AnalysisCodeDbKey.IsNull && AnalysisCodeHierarchy.Key(mapping.AnalysisCodeDbKey) == AnalysisCodeHierarchy.Key(code))
                {
                    Log.Info($"'{entityFullName}' slot {mapping.SlotIndex} already on '{code.Name}'.");
                    return;
                }
            }

            // The second pass takes the first slot that has no code at all.
            foreach (AnalysisCodeMapping mapping in mappings)
            {
                if (mapping.AnalysisCodeDbKey.IsNull)
                {
                    mapping.AnalysisCode = code;
                    // The slot's friendly name is set to the code's name. Cleanup later compares
                    // this name to decide whether to rename the slot back to its placeholder.
                    mapping.FriendlyPropertyName = code.Name;
                    ((PersistentBusinessObject)mapping).Update();
                    Log.Info($"'{entityFullName}' slot {mapping.SlotIndex} now '{code.Name}' (was free).");
                    return;
                }
            }

            // The third pass takes over only a placeholder slot: its code must be named "ZZ Test
            // n", where n is that slot's own index, and must have no values. For example, slot 5
            // qualifies only while it holds an empty "ZZ Test 5".
            foreach (AnalysisCodeMapping mapping in mappings)
            {
                AnalysisCode occupant = mapping.AnalysisCode;

                if (occupant != null && occupant.Name == $"ZZ Test {mapping.SlotIndex}" && ((PersistentObjectCollection)occupant.Values).Count == 0)
                {
                    // The displaced code's key and friendly name are written to the backup before
                    // the slot is overwritten, so Cleanup can put them back.
                    File.AppendAllText(MappingBackupPath,
                        entityFullName + "|" + mapping.SlotIndex + "|" +
                        AnalysisCodeHierarchy.Key(occupant) + "|" + mapping.FriendlyPropertyName + Environment.NewLine);

                    mapping.AnalysisCode = code;
                    mapping.FriendlyPropertyName = code.Name;
                    ((PersistentBusinessObject)mapping).Update();
                    Log.Info($"'{entityFullName}' slot {mapping.SlotIndex} now '{code.Name}' (overtyped '{occupant.Name}').");
                    return;
                }
            }

            // When every slot is taken this only logs a warning, not a failed assertion, and the
            // code stays unmapped for that entity.
            Log.Info($"WARNING: no free or 'ZZ Test' slot left on '{entityFullName}' for '{code.Name}' - create one in the maintain analysis codes form.");
        }

        /// <summary>
        /// Restores a mapping displaced by SeedMapping from the backup file.
        /// Returns whether a restore happened.
        /// </summary>
        private static bool RestoreDisplacedMapping(string entityFullName, AnalysisCodeMapping mapping)
        {
            // With no backup file there is nothing to restore, and Cleanup falls back to freeing
            // the slot.
            if (!File.Exists(MappingBackupPath))
            {
                return false;
            }

            var lines = File.ReadAllLines(MappingBackupPath);
            int i = 0;

            while (i < lines.Length)
            {
                var parts = lines[i].Split('|');

                // A line matches on entity class and slot index, and its stored key must parse and
                // be non-zero. The first matching line wins. Lines are never removed here; Cleanup
                // deletes the whole file after its loop.
                if (parts.Length >= 4 && parts[0] == entityFullName && parts[1] == mapping.SlotIndex.ToString()
                    && long.TryParse(parts[2], out long codeKey) && codeKey != 0)
                {
                    // The displaced code is fetched by its recorded key and put back on the slot
                    // together with its old friendly name.
                    mapping.AnalysisCode = AnalysisCodeFactory.Factory.Fetch(new DbKey(codeKey));
                    mapping.FriendlyPropertyName = parts[3];
                    ((PersistentBusinessObject)mapping).Update();
                    return true;
                }

                i++;
            }

            return false;
        }

        /// <summary>
        /// Sets parent code as a code's link parent; a null parent removes the link row.
        /// </summary>
        private static void SetCodeParent(AnalysisCode code, AnalysisCode parent)
        {
            // Each code has at most one link row, found by the code's numeric key. A null link
            // means the code currently has no parent.
            long codeKey = AnalysisCodeHierarchy.Key(code);
            var link = QUAVONEXAnalysisCodeLinks.FetchForCode(codeKey);

            // A null parent removes the row. Removing a row that does not exist is simply skipped.
            if (parent == null)
            {
                if (link != null)
                {
                    link.Delete();
                }

                return;
            }

            if (link == null)
            {
                // A new row is built only when a parent is being set. Update then inserts it, or
                // updates an existing row.
                link = new QUAVONEXAnalysisCodeLink { AnalysisCodeKey = codeKey };
            }

            link.ParentAnalysisCodeKey = AnalysisCodeHierarchy.Key(parent);
            link.Update();
        }

        /// <summary>
        /// Upserts a value's link row; drops a stored row left with neither parent nor description.
        /// </summary>
        private static void SetValueParent(AnalysisCodeValue value, AnalysisCodeValue parent, string description)
        {
            // A value's link row carries both its parent value and its extended description, so
            // both are handled together here.
            long valueKey = AnalysisCodeHierarchy.Key(value);
            // Uses the stored row if there is one, otherwise a new unsaved row for this value's
            // key.
            var link = QUAVONEXAnalysisCodeValueLinks.FetchForValue(valueKey) ?? new QUAVONEXAnalysisCodeValueLink { AnalysisCodeValueKey = valueKey };
            // The check below treats a parent key of 0 as "no parent".
            link.ParentAnalysisCodeValueKey = AnalysisCodeHierarchy.Key(parent);

            // A null description keeps whatever is stored, while an empty string clears it.
            if (description != null)
            {
                link.ExtendedDescription = description;
            }

            // The row is kept while it has either a parent or a description. For example, no
            // parent with the description "Harvest" is still saved.
            if (link.ParentAnalysisCodeValueKey != 0 || !string.IsNullOrEmpty(link.ExtendedDescription))
            {
                link.Update();
            }
            else if (link.AnalysisCodeValueKey != 0 && !link.QUAVONEXAnalysisCodeValueLink.IsNull)
            {
                link.Delete();
            }
        }

        private void Seed()
        {
            // Values are matched case-insensitively and existing values are kept, so this is safe
            // to rerun.
            var ranges = SeedCodeWithValues("ZZ Range", "North", "South");
            var collections = SeedCodeWithValues("ZZ Collection", "Spring", "Summer", "Autumn");
            var families = SeedCodeWithValues("ZZ Family", "IPA", "Lager", "Stout");

            // The full type names act as mapping class keys. Cleanup walks the same two classes.
            var itemName = typeof(StockItem).FullName;
            var orderName = typeof(SOPOrderReturn).FullName;

            // Each code is placed on both the stock item and the sales order mappings.
            foreach (var code in new[] { ranges, collections, families })
            {
                SeedMapping(itemName, code);
                SeedMapping(orderName, code);
            }

            // This builds the chain ZZ Family under ZZ Collection under ZZ Range. MaintainForm's
            // cycle checks depend on this chain.
            SetCodeParent(collections, ranges);
            SetCodeParent(families, collections);

            // The value tree is: North over Spring and Summer; South over Autumn; Spring over IPA
            // and Lager; Autumn over Stout. MaintainForm asserts the Spring row's "Coolest months"
            // and North, and resets Autumn to "Harvest" after its save.
            SetValueParent(ValueNamed(collections, "Spring"), ValueNamed(ranges, "North"), "Coolest months");
            SetValueParent(ValueNamed(collections, "Summer"), ValueNamed(ranges, "North"), "Warmest months");
            SetValueParent(ValueNamed(collections, "Autumn"), ValueNamed(ranges, "South"), "Harvest");
            SetValueParent(ValueNamed(families, "IPA"), ValueNamed(collections, "Spring"), "Pale and hoppy");
            SetValueParent(ValueNamed(families, "Lager"), ValueNamed(collections, "Spring"), "Light and crisp");
            SetValueParent(ValueNamed(families, "Stout"), ValueNamed(collections, "Autumn"), "Dark and roasted");

            Show("ZZ Range");
            Show("ZZ Collection");
            Show("ZZ Family");
        }

        #endregion

        #region Script 4 - link maintenance

        private void LinkCode(string childName, string parentName)
        {
            var child = CodeNamed(childName);
            // A parent of "none" gives null, which makes SetCodeParent delete the child's link
            // row.
            var parent = IsNone(parentName) ? null : CodeNamed(parentName);
            var hierarchy = AnalysisCodeHierarchy.Load();

            // The cycle check runs against a freshly loaded snapshot, and only when a parent is
            // given. A refused link throws before anything is written.
            if (parent != null && hierarchy.WouldCycle(AnalysisCodeHierarchy.Key(child), AnalysisCodeHierarchy.Key(parent)))
            {
                throw new DataException("Linking '" + childName + "' under '" + parentName + "' would create a cycle.");
            }

            SetCodeParent(child, parent);
            Show(childName);
        }

        private void LinkValue(string codeName, string valueName, string parentValueName, string description)
        {
            var code = CodeNamed(codeName);
            var value = ValueNamed(code, valueName);
            AnalysisCodeValue parentValue = null;

            if (!IsNone(parentValueName))
            {
                // A parent value has to come from the code's linked parent code. A parent code key
                // of 0 means the code has no parent.
                long parentCodeKey = AnalysisCodeHierarchy.Load().ParentCodeKey(AnalysisCodeHierarchy.Key(code));

                if (parentCodeKey == 0)
                {
                    throw new DataException("Analysis code '" + codeName + "' has no parent code to take a parent value from.");
                }

                // The parent value is looked up by name inside the parent code. ValueNamed throws
                // if it is not there.
                parentValue = ValueNamed(AnalysisCodeFactory.Factory.Fetch(new DbKey(parentCodeKey)), parentValueName);
            }

            // A "none" parent with no description deletes the link row. With a description the row
            // is kept, but without a parent.
            SetValueParent(value, parentValue, description);
            Show(codeName);
        }

        #endregion

        #region Script 5 - tree inspection

        private void Show(string codeName)
        {
            AnalysisCode code = CodeNamed(codeName);
            var hierarchy = AnalysisCodeHierarchy.Load();
            // A parent code key of 0 means there is no parent, and parent is then logged as
            // "none".
            long parentKey = hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(code));
            AnalysisCode parent = parentKey == 0 ? null : AnalysisCodeFactory.Factory.Fetch(new DbKey(parentKey));

            Log.Info($"Code '{code.Name}' (key {AnalysisCodeHierarchy.Key(code)}): parent '{parent?.Name ?? "none"}', explicit overtype {(code.AllowOvertype ? "True" : "False")}, {((PersistentObjectCollection)code.Values).Count} value(s)");

            // These are the same rows ExportTree writes to a file. The parent code is passed so
            // each row can name its linked value.
            foreach (AnalysisCodeHierarchy.ExportRow row in hierarchy.ExportRows(code, parent))
            {
                Log.Info($"  value '{row.Value}' | description '{row.ExtendedDescription}' | parent value '{row.LinkedValue}'{(row.IsDefault ? " | default" : "")}");
            }
        }

        private void Allowed(string codeName, string parentValueName)
        {
            AnalysisCode code = CodeNamed(codeName);
            var hierarchy = AnalysisCodeHierarchy.Load();
            long parentCodeKey = hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(code));

            // A code without a parent code has no filter to show, so the script reports that and
            // stops.
            if (parentCodeKey == 0)
            {
                Log.Info($"Code '{codeName}' has no parent - an entity's Find walks unfiltered.");
                return;
            }

            AnalysisCode parentCode = AnalysisCodeFactory.Factory.Fetch(new DbKey(parentCodeKey));
            // The parent value name comes from the command line and may be null when the second
            // argument is left out.
            long parentValueKey = hierarchy.ValueKey(parentCode, parentValueName);
            // Asks the hierarchy which of the code's values sit under that parent value. With the
            // Seed data, ZZ Family under Spring is the case whose links point at IPA and Lager.
            var allowed = hierarchy.AllowedValues(code, parentValueKey);

            Log.Info($"Under parent '{parentCode.Name}' value '{parentValueName}' (key {parentValueKey}) '{codeName}' offers {((PersistentObjectCollection)allowed).Count} value(s):");

            foreach (AnalysisCodeValue value in (PersistentObjectCollection)allowed)
            {
                Log.Info("  " + value.Value);
            }
        }

        #endregion

        #region Script 6 - Hierarchy.Validate and save checks per entity

        /// <summary>
        /// Fetches the stock item, customer, supplier or sales order a check works on.
        /// </summary>
        private static IAnalysisCodedEntity FetchEntity(string entityType, string key)
        {
            // A null entity type becomes "" and falls through to the default branch, which throws.
            switch ((entityType ?? "").ToLowerInvariant())
            {
                case "stock":
                    // Each branch works the same way: filter a fresh collection on the entity's
                    // key field, run Find, and throw if there is no first row. Only that first row
                    // is returned.
                    var items = new StockItems();
                    items.Query.Filters.Add(new Filter("ItemKey", key));
                    items.Find();
                    if (items.First == null)
                    {
                        throw new DataException("No stock item " + key + ".");
                    }

                    return items.First;

                case "customer":
                    var customers = CustomersFactory.Factory.CreateNew();
                    customers.Query.Filters.Add(new Filter("CustomerKey", key));
                    customers.Find();
                    if (customers.First == null)
                    {
                        throw new DataException("No customer " + key + ".");
                    }

                    return customers.First;

                case "supplier":
                    var suppliers = SuppliersFactory.Factory.CreateNew();
                    suppliers.Query.Filters.Add(new Filter("CustomerKey", key));
                    suppliers.Find();
                    if (suppliers.First == null)
                    {
                        throw new DataException("No supplier " + key + ".");
                    }

                    return suppliers.First;

                case "order":
                    var orders = new SOPOrders();
                    orders.Query.Filters.Add(new Filter("SOPOrderKey", key));
                    orders.Find();
                    if (orders.First == null)
                    {
                        throw new DataException("No order " + key + ".");
                    }

                    return orders.First;

                default:
                    throw new DataException("entity-form/validate entity type must be stock | customer | supplier | order");
            }
        }

        /// <summary>
        /// Parses 'Code Name=Value' pairs into a dictionary, trimming keys and values.
        /// </summary>
        private static Dictionary<string, string> ParseOverrides(string[] args)
        {
            // Keys are compared ignoring case, so "zz family=IPA" and "ZZ Family=IPA" name the
            // same override, and the later one wins.
            var overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var arg in args ?? new string[0])
            {
                // The text is split at the first '=' only. For example, "ZZ Family = IPA" gives
                // "ZZ Family" and "IPA", and "a=b=c" gives "a" and "b=c".
                int split = arg.IndexOf('=');

                // Arguments with no '=', or starting with '=', are skipped silently.
                if (split > 0)
                {
                    overrides[arg.Substring(0, split).Trim()] = arg.Substring(split + 1).Trim();
                }
            }

            return overrides;
        }

        private void Validate(string entityType, string key, string[] overrides)
        {
            IAnalysisCodedEntity entity = FetchEntity(entityType, key);

            // The hierarchy is loaded once and used for the final validation after all the sets.
            var hierarchy = AnalysisCodeHierarchy.Load();

            foreach (var pair in ParseOverrides(overrides))
            {
                AnalysisCodeMapping mapping = null;

                // The loop runs through every mapping, so if two slots share the code name, the
                // last one wins.
                foreach (AnalysisCodeMapping existing in (PersistentObjectCollection)entity.AnalysisCodeMappings)
                {
                    if (string.Equals(AnalysisCodeHierarchy.CodeName(existing), pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        mapping = existing;
                    }
                }

                // A missing slot fails the run but does not stop the other overrides from being
                // tried.
                if (mapping == null)
                {
                    Assert(false, "no '" + pair.Key + "' slot on the " + entityType);
                    continue;
                }

                // A value that SetValue refuses is only logged, not asserted. The refusal message
                // shows in the output and the run carries on.
                try
                {
                    AnalysisCodeHierarchy.SetValue(entity, mapping, pair.Value);
                    Log.Info("  set " + pair.Key + " = '" + pair.Value + "'");
                }
                catch (Exception ex)
                {
                    Log.Info($"  set {pair.Key} = '{pair.Value}' did not take: {ex.Message}");
                }
            }

            Log.Info($"{entityType} {key} after the sets:");

            // Logs each slot's value after the sets, so the problems below can be read against
            // them.
            foreach (AnalysisCodeMapping mapping in (PersistentObjectCollection)entity.AnalysisCodeMappings)
            {
                Log.Info($"  slot {mapping.SlotIndex} {AnalysisCodeHierarchy.CodeName(mapping)} = '{AnalysisCodeHierarchy.Value(entity, mapping)}'");
            }

            // The problems are logged but not asserted. The entity is never saved here, so the
            // sets stay in memory only.
            var problems = hierarchy.Validate(entity);
            Log.Info($"Validate: {problems.Count} problem(s)");

            foreach (var problem in problems)
            {
                Log.Info("  " + problem.Message);
            }
        }

        /// <summary>
        /// Reads a grid's column headings into a comma-separated list for logging.
        /// </summary>
        private static string GridColumns(Grid grid)
        {
            // Produces text of the form "index:caption", joined with commas in column order, with
            // each caption trimmed.
            return string.Join(", ", grid.Columns.Cast<GridColumn>().Select(c => $"{c.Index}:{c.Caption.Trim()}"));
        }

        /// <summary>
        /// Opens Maintain Analysis Codes off-screen, checks the hierarchy columns,
        /// pushes code and value parents through the customisation and, with save,
        /// saves and checks the result against a re-read of the link tables.
        /// </summary>
        private void MaintainForm(bool save)
        {
            // All the form work runs inside FormCapture.Run. The form is disposed by the using
            // block, and it is also closed explicitly before each exit.
            FormCapture.Run(() =>
            {
                using (var form = new MaintainAnalysisCodesForm())
                {
                    // The customisation is attached before the form is shown, so it is in place
                    // when the form's controls are created.
                    var custom = new Customisations.SystemManager.MaintainAnalysisCodes(new AmendableForm(form));

                    FormCapture.ShowOffScreen(form);

                    Log.Info("Maintain Analysis Codes opened - " + form.Width + "x" + form.Height + ", hierarchy active " + custom.HierarchyActive);

                    // A form without the hierarchy columns counts as a pass only while the
                    // facility is disabled.
                    if (!custom.HierarchyActive)
                    {
                        Log.Info("The hierarchy columns are not attached.");
                        Assert(!AnalysisCodeHierarchy.Enabled,
                            "the maintain analysis codes form opens - wired customisation against real control handles");
                        CloseIgnoringSave(form);
                        return;
                    }

                    var codes = custom.CodesGrid;
                    var values = custom.ValuesGrid;

                    Log.Info("Codes grid columns: " + GridColumns(codes));
                    Log.Info("Values grid columns: " + GridColumns(values));

                    // The column positions expected after attachment: the codes grid has its
                    // linked code column at 1, and the values grid has description at 1 and linked
                    // value at 2.
                    Assert(custom.LinkedCodeColumnIndex == 1, $"codes grid has a linked code column at index 1 (got {custom.LinkedCodeColumnIndex})");
                    Assert(custom.DescriptionColumnIndex == 1, $"values grid has a description column at index 1 (got {custom.DescriptionColumnIndex})");
                    Assert(custom.LinkedValueColumnIndex == 2, $"values grid has a linked value column at index 2 (got {custom.LinkedValueColumnIndex})");
                    // This is -1 when the codes grid has no rows. The assertion then fails,
                    // because a column count is never negative.
                    int rowCells = codes.Items.Count > 0 ? codes.Items[0].SubItems.Count : -1;
                    Assert(rowCells == codes.Columns.Count, $"the codes grid's rows support every column the HierarchicalAnalysisCodes attach expects ({rowCells} of {codes.Columns.Count})");

                    // These text checks rely on Seed's links: ZZ Collection sits under ZZ Range,
                    // and ZZ Range has no parent.
                    string linkText = custom.TestLinkedCodeText("ZZ Collection");
                    Assert(linkText == "ZZ Range", $"the linked code column shows the linked code's name 'ZZ Range' (got '{linkText}')");

                    string rootText = custom.TestLinkedCodeText("ZZ Range");
                    Assert(rootText == "none", $"the ZZ Range code's linked code shows 'none' (got '{rootText}')");

                    Assert(custom.TestSelectCode("ZZ Collection"), "selecting ZZ Collection loads its values into the linked value column");

                    // Lets queued window messages run, so the linked-value caption and value cells
                    // are up to date before they are read.
                    FormCapture.Pump();

                    Log.Info($"Linked-value caption: '{custom.LinkedValueCaption.Trim()}'");
                    Assert(custom.LinkedValueCaption.Contains("ZZ Range"), "the linked-value caption names the linked code");

                    string springCells = custom.TestValueCells("Spring");
                    Log.Info($"Value cells for 'Spring': {springCells}");
                    Assert(springCells != null && springCells.Contains("Coolest months") && springCells.Contains("North"),
                        "the value cells show the spring value's row");

                    // A non-null result is the reason the push was refused; null means it went
                    // through. Both cases here must be refused: the code as its own parent, and
                    // Range under Family, which closes the loop Family to Collection to Range.
                    string pushed = custom.TestSetCodeParent("ZZ Family", "ZZ Family");
                    Assert(pushed != null, "a self-cycle is refused with a reason: " + pushed);
                    pushed = custom.TestSetCodeParent("ZZ Range", "ZZ Family");
                    Assert(pushed != null, "a cycle through the chain is refused with a reason: " + pushed);

                    // The dirty flag is captured before the pushes, so the log can show it
                    // changing.
                    bool wasDirty = custom.TestIsDirty();
                    // The code link is removed and then restored. The net link is unchanged, but
                    // the form should still be marked dirty.
                    pushed = custom.TestSetCodeParent("ZZ Collection", "none");
                    Assert(pushed == null, "unlinking 'ZZ Collection' pushes through");
                    Assert(custom.TestLinkedCodeText("ZZ Collection") == "none",
                        "the codes grid's linked code column follows the pushed parent");

                    pushed = custom.TestSetCodeParent("ZZ Collection", "ZZ Range");
                    Assert(pushed == null, "restoring the parent pushes through");

                    Log.Info($"Dirty before the pushes: {wasDirty}, after: {custom.TestIsDirty()}");
                    Assert(custom.TestIsDirty(), "the pushes mark the form dirty");

                    // Arguments are value, description and parent value. The push moves Autumn
                    // under South with a new description, and the row must then show both.
                    pushed = custom.TestSetValue("Autumn", "Harvest, shifted", "South");
                    Assert(pushed == null, "parenting 'Autumn' under 'South' pushes through (got '" + pushed + "')");
                    string autumn = custom.TestValueCells("Autumn");
                    Log.Info("Autumn row after the push: " + autumn);
                    Assert(autumn != null && autumn.Contains("South") && autumn.Contains("shifted"), "the pushed parent and description show on the Autumn row");

                    // "Harvest" is a description, not a value of ZZ Range (North or South), so
                    // this parent must be refused. A null description is passed.
                    pushed = custom.TestSetValue("Autumn", null, "Harvest");
                    Assert(pushed != null, "a parent value the linked code lacks is refused: " + pushed);

                    // Without save, every push stays in the form and is thrown away by
                    // CloseIgnoringSave.
                    if (save)
                    {
                        // The Save button is found by control name, searching the whole control
                        // tree.
                        var saveButton = form.Controls.Find("quavonexSave", true).FirstOrDefault() as Sage.Common.Controls.Button;
                        Assert(saveButton != null, "the analysis codes form has the toolbar Save button");

                        if (saveButton != null)
                        {
                            saveButton.PerformClick();
                            FormCapture.Pump();
                            // Any dialogs captured during the save are logged.
                            Log.Info("After Save: " + string.Join(" | ", FormCapture.Dialogs));
                        }

                        // A fresh Load reads the link tables again, so these assertions check what
                        // reached the database rather than what the form holds.
                        var reread = AnalysisCodeHierarchy.Load();
                        var collectionCode = CodeNamed("ZZ Collection");
                        var rangeCode = CodeNamed("ZZ Range");
                        long autumnKey = AnalysisCodeHierarchy.Key(ValueNamed(collectionCode, "Autumn"));

                        Assert(reread.ParentValueKey(autumnKey) == AnalysisCodeHierarchy.Key(ValueNamed(rangeCode, "South")),
                            "Save flushed the Autumn value's parent value push to the database");
                        Assert(reread.ExtendedDescription(autumnKey) == "Harvest, shifted", $"the pushed description saved with the parent (got '{reread.ExtendedDescription(autumnKey)}')");
                        Assert(reread.ParentCodeKey(AnalysisCodeHierarchy.Key(collectionCode)) == AnalysisCodeHierarchy.Key(rangeCode),
                            "the restored code parent saved with it");
                        Assert(custom.PendingCodeEdits == 0 && custom.PendingValueEdits == 0,
                            "the save clears the pending edits");

                        // Puts Autumn's description back to Seed's "Harvest" directly through the
                        // link table, with South still as its parent, so a rerun's description
                        // checks start from Seed's state.
                        SetValueParent(ValueNamed(collectionCode, "Autumn"), ValueNamed(rangeCode, "South"), "Harvest");
                    }

                    CloseIgnoringSave(form);
                }
            });
        }

        /// <summary>
        /// Closes a form that is still open, discarding unsaved changes on Sage forms.
        /// </summary>
        private static void CloseIgnoringSave(Form form)
        {
            // A null or already disposed form is left alone, so the early-exit paths can call this
            // without extra checks.
            if (form == null || form.IsDisposed)
            {
                return;
            }

            // Sage base forms are closed through their own CloseIgnoringSave, which discards
            // pending edits. Any other form gets a plain Close.
            if (form is Sage.MMS.BaseForm baseForm)
            {
                baseForm.CloseIgnoringSave();
                return;
            }

            form.Close();
        }

        /// <summary>
        /// Creates the stock item details form for an item through whichever constructor it offers.
        /// </summary>
        private static Form CreateItemForm(StockItem item)
        {
            // The constructors are tried through reflection in order: one taking the StockItem,
            // one taking IFormArguments, and then the parameterless one.
            Type formType = typeof(Sage.MMS.Stock.AmendItemDetailsForm);
            ConstructorInfo itemConstructor = formType.GetConstructor(new[] { typeof(StockItem) });

            if (itemConstructor != null)
            {
                return itemConstructor.Invoke(new object[] { item }) as Form;
            }

            ConstructorInfo argumentsConstructor = formType.GetConstructor(new[] { typeof(IFormArguments) });

            if (argumentsConstructor != null)
            {
                // The arguments carry the item's Item value together with the StockItem type.
                var arguments = new FormArguments(new object[] { item.Item }, typeof(StockItem));
                return argumentsConstructor.Invoke(new object[] { arguments }) as Form;
            }

            // The last resort passes no item at all, so the form opens without the item passed in.
            return Activator.CreateInstance(formType) as Form;
        }

        /// <summary>
        /// Opens a stock item's details form off-screen, checks the hierarchy
        /// customisation attaches, picks the override values, applies them and
        /// checks the grid's invalid cells and the save gate against the problems found.
        /// </summary>
        private void EntityForm(string entityType, string key, string[] overrides)
        {
            string entity = (entityType ?? "").ToLowerInvariant();

            // Only stock items are supported here. Any other type throws before a form is opened.
            if (entity != "stock")
            {
                throw new DataException("entity-form only supports 'stock' at the moment");
            }

            // FetchEntity throws for an unknown key, so item is a stock item from here on.
            var item = FetchEntity(entity, key) as StockItem;
            var pairs = ParseOverrides(overrides);

            FormCapture.Run(() =>
            {
                using (var form = CreateItemForm(item))
                {
                    var custom = new Customisations.Shared.HierarchicalAnalysisCodes(new AmendableForm(form), entity, true);

                    FormCapture.ShowOffScreen(form);
                    FormCapture.Pump();

                    Log.Info($"Form '{form.GetType().Name}' ('{form.Text}') attached HierarchicalAnalysisCodes: {custom.Attached}");

                    // A detached customisation counts as a pass only when the hierarchy is off, or
                    // when it is on but has no code links.
                    if (!custom.Attached)
                    {
                        Assert(!AnalysisCodeHierarchy.Enabled || AnalysisCodeHierarchy.Load().CodeLinkCount == 0,
                            "the customisation only stays detached while the hierarchy is off or has no code links");
                        CloseIgnoringSave(form);
                        return;
                    }

                    var rows = custom.Rows();
                    Log.Info($"Analysis code rows: {rows.Count}");
                    Assert(rows.Count > 0, "the item has analysis code rows");

                    foreach (var pair in pairs)
                    {
                        // The first grid row whose code name matches the override key, ignoring
                        // case, gets the value.
                        var target = rows.FirstOrDefault(r => string.Equals(AnalysisCodeHierarchy.CodeName(r.AnalysisCodeMapping), pair.Key, StringComparison.OrdinalIgnoreCase));

                        if (target == null)
                        {
                            Assert(false, "item has no '" + pair.Key + "' row");
                        }
                        else
                        {
                            // A new value object is created with only its Value text set, and
                            // placed on the row as the pick.
                            var pick = AnalysisCodeValueFactory.Factory.CreateNew();
                            pick.Value = pair.Value;
                            target.AnalysisCodeValue = pick;
                            Log.Info($"  picked {pair.Key} = '{pair.Value}'");
                        }
                    }

                    // Apply returns the problems found. The checks below compare the grid and the
                    // save gate against that list.
                    var problems = custom.Apply();
                    FormCapture.Pump();

                    foreach (var row in rows)
                    {
                        // A null result means the row's code is not filtered by a parent.
                        // Otherwise its count and values are logged.
                        var allowed = custom.AllowedFor(row);
                        string allowedText = allowed == null
                            ? "n/a (parent unfiltered)"
                            : $"{((PersistentObjectCollection)allowed).Count}: {string.Join(", ", allowed.Cast<AnalysisCodeValue>().Select(av => av.Value))}";
                        Log.Info($"  {AnalysisCodeHierarchy.CodeName(row.AnalysisCodeMapping)} = '{row.AnalysisCodeValue?.Value}' invalid '{((BusinessObject)row).GetFieldMessage("AnalysisCodeValue")}', allowed {allowedText}");
                    }

                    var grid = custom.Grid;
                    // The value column is found by its ValueMember. First throws if the grid has
                    // no such column.
                    int valueColumn = grid.Columns.Cast<GridColumn>().First(c => ((Sage.Common.Controls.ListColumn)c).ValueMember == "AnalysisCodeValue").Index;
                    int invalid = 0;

                    // Counts the value cells marked invalid, so the total can be compared with the
                    // number of problems.
                    for (int line = 0; line < grid.Items.Count; line++)
                    {
                        var sub = grid.Items[line].SubItems[valueColumn];

                        if (!sub.IsValid)
                        {
                            invalid++;
                        }

                        Log.Info($"  row {line}: valid {sub.IsValid}, colour {sub.BackColor.Name}, tooltip '{sub.ToolTip}'");
                    }

                    Log.Info($"Validation problems {problems.Count}, invalid value cells {invalid}");
                    // Each problem must match exactly one invalid cell. For example, two problems
                    // with one red cell fails.
                    Assert(invalid == problems.Count, "every row re-fetched and validated");

                    string refusal = custom.SaveRefusal();
                    Log.Info("Save refusal: " + (refusal == null ? "none" : refusal.Replace("\n", " / ")));
                    // Save must be refused exactly when there are problems: a non-null refusal
                    // with zero problems, or a null one with problems, fails.
                    Assert((refusal == null) == (problems.Count == 0), "the save gate agrees with the validated rows");

                    CloseIgnoringSave(form);
                }
            });
        }

        /// <summary>
        /// Opens a stock item's details form, picks the override values, focuses
        /// the child code's value cell and compares the values its lookup offers
        /// with the values in the opened popup list.
        /// </summary>
        private void ChildLookupPopup(string entityType, string key, string childCode, string[] overrides)
        {
            // Both the stock entity type and a child code are required. Anything else throws the
            // script's own usage message.
            if ((entityType ?? "").ToLowerInvariant() != "stock" || string.IsNullOrEmpty(childCode))
            {
                throw new DataException("rename-code takes stock <stock code> <child code> [<code>=<value> ...]");
            }

            var item = FetchEntity("stock", key) as StockItem;
            var pairs = ParseOverrides(overrides);

            FormCapture.Run(() =>
            {
                using (var form = CreateItemForm(item))
                {
                    var custom = new Customisations.Shared.HierarchicalAnalysisCodes(new AmendableForm(form), "stock", true);

                    FormCapture.ShowOffScreen(form);
                    FormCapture.Pump();

                    Log.Info($"Form '{form.GetType().Name}' attached HierarchicalAnalysisCodes: {custom.Attached}");
                    // Unlike EntityForm, failing to attach always counts as a failure here,
                    // whatever the facility setting.
                    Assert(custom.Attached, "the HierarchicalAnalysisCodes customisation attaches as the form shows");

                    if (!custom.Attached)
                    {
                        CloseIgnoringSave(form);
                        return;
                    }

                    // Switches to the analysis codes tab so the grid is on screen. If either
                    // control is missing, this step is skipped without a message.
                    var tabControl = form.Controls.Find("TableLayoutTabControl", true).FirstOrDefault() as Sage.Common.Controls.TabControl;
                    var tabPage = form.Controls.Find("tableLayout_analysis_codes", true).FirstOrDefault();

                    if (tabControl != null && tabPage is Sage.Common.Controls.TabPage)
                    {
                        tabControl.SelectedTab = (Sage.Common.Controls.TabPage)tabPage;
                    }

                    FormCapture.Pump();

                    var rows = custom.Rows();

                    foreach (var pair in pairs)
                    {
                        var target = rows.FirstOrDefault(r => string.Equals(AnalysisCodeHierarchy.CodeName(r.AnalysisCodeMapping), pair.Key, StringComparison.OrdinalIgnoreCase));

                        if (target == null)
                        {
                            Assert(false, "item has no '" + pair.Key + "' row");
                        }
                        else
                        {
                            var pick = AnalysisCodeValueFactory.Factory.CreateNew();
                            pick.Value = pair.Value;
                            target.AnalysisCodeValue = pick;
                            Log.Info("  picked " + pair.Key + " = '" + pair.Value + "'");
                        }
                    }

                    var grid = custom.Grid;
                    int valueColumn = grid.Columns.Cast<GridColumn>().First(c => ((Sage.Common.Controls.ListColumn)c).ValueMember == "AnalysisCodeValue").Index;
                    int childRow = -1;

                    // Every row is checked, so if the child code appears more than once, the last
                    // row wins.
                    for (int line = 0; line < grid.Items.Count; line++)
                    {
                        var input = grid.Items[line].DataSource as AnalysisCodeEntityInput;

                        if (input != null && string.Equals(AnalysisCodeHierarchy.CodeName(input.AnalysisCodeMapping), childCode, StringComparison.OrdinalIgnoreCase))
                        {
                            childRow = line;
                        }
                    }

                    Assert(childRow >= 0, $"the grid has a '{childCode}' row (row {childRow})");

                    if (childRow < 0)
                    {
                        CloseIgnoringSave(form);
                        return;
                    }

                    // Activating the form, focusing the grid and moving the focused cell onto the
                    // child's value column is what should bring up the value lookup control inside
                    // the grid.
                    form.Activate();
                    bool focused = grid.Focus();
                    grid.Items[childRow].EnsureVisible();
                    grid.FocusedSubItem = grid.Items[childRow].SubItems[valueColumn];
                    FormCapture.Pump();

                    // The lookup is looked for among the grid's child controls and may be null.
                    // The log line reads it with null-conditional access.
                    var lookup = grid.Controls.OfType<AnalysisCodeValueLookup>().FirstOrDefault();
                    Log.Info($"Grid focused {focused}, lookup visible {lookup?.Visible} on '{lookup?.AnalysisCode?.Name}', focused cell row {grid.FocusedSubItem?.ListItem?.Index} column {grid.FocusedSubItem?.Index}");

                    // Entries that are not analysis code values fall back to their ToString text.
                    var source = (lookup != null ? lookup.DataSource : null) as IEnumerable;
                    var sourceValues = new List<string>();

                    if (source != null)
                    {
                        foreach (object entry in source)
                        {
                            sourceValues.Add((entry as AnalysisCodeValue)?.Value ?? entry.ToString());
                        }
                    }

                    Log.Info($"Lookup data source {(lookup != null ? lookup.DataSource?.GetType().Name : null)}: {sourceValues.Count} value(s): {string.Join(", ", sourceValues)}");

                    // Everything from here is wrapped in one try block. A missing lookup or a
                    // failed reflection call is logged, not asserted.
                    try
                    {
                        lookup.Focus();
                        // The non-public OnPopupOpened method is called through reflection,
                        // passing the lookup's own Form, to act as though the popup had opened.
                        typeof(Sage.Common.Controls.PopupTextBox)
                            .GetMethod("OnPopupOpened", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(lookup, new object[] { new Sage.Common.Controls.PopupOpenedEventArgs(lookup.Form, default(Sage.Common.Controls.InvokeType)) });
                        FormCapture.Pump();

                        var listForm = lookup.Form as Sage.Common.Controls.ListForm;
                        // The list is found by the control name "List" on the popup's list form.
                        // Either step may give null, and that case is logged below.
                        var popupList = listForm == null ? null : listForm.Controls["List"] as Sage.Common.Controls.List;

                        if (popupList == null)
                        {
                            Log.Info($"No popup list - list form {(listForm == null ? "missing" : "present")}, lookup focused {lookup.Focused}, list form visible {listForm?.Visible}");
                        }
                        else
                        {
                            var popupValues = new List<string>();

                            for (int index = 0; index < popupList.Items.Count; index++)
                            {
                                // Uses the entry's value text when its data source is an analysis
                                // code value, and the item text otherwise.
                                popupValues.Add((popupList.Items[index].DataSource as AnalysisCodeValue)?.Value ?? popupList.Items[index].Text);
                            }

                            Log.Info($"Popup list ({(listForm.Visible ? "shown" : "hidden")}): {popupValues.Count} value(s): {string.Join(", ", popupValues)}");
                            // Only the counts are compared, not the values themselves or their
                            // order.
                            Assert(popupValues.Count == sourceValues.Count, "the popup offers the lookup's data source values");
                        }

                        lookup.HidePopup(true);
                    }
                    catch (Exception ex)
                    {
                        // Reflection's Invoke wraps exceptions thrown by the target, so the inner
                        // message is preferred when there is one.
                        Log.Info("Popup could not be opened: " + (ex.InnerException?.Message ?? ex.Message));
                    }

                    CloseIgnoringSave(form);
                }
            });
        }

        #endregion

        #region Export templating

        private void ExportTree(string codeName, string filePath)
        {
            AnalysisCode code = CodeNamed(codeName);
            var hierarchy = AnalysisCodeHierarchy.Load();
            long parentKey = hierarchy.ParentCodeKey(AnalysisCodeHierarchy.Key(code));
            // The parent is passed to ExportRows so each exported row can carry its parent value's
            // name.
            AnalysisCode parent = parentKey == 0 ? null : AnalysisCodeFactory.Factory.Fetch(new DbKey(parentKey));
            var rows = hierarchy.ExportRows(code, parent);

            AnalysisCodeHierarchy.Export(filePath, rows);

            Log.Info($"Wrote {rows.Count} value(s) for '{code.Name}' to {filePath}:");

            // The written file is read back and echoed to the log line by line.
            foreach (string line in File.ReadAllLines(filePath))
            {
                Log.Info("  " + line);
            }
        }

        /// <summary>
        /// Saves captures of the analysis code options form, the maintain
        /// analysis codes form and, given a stock code, the item's analysis
        /// codes grid into a folder.
        /// </summary>
        private void CaptureForms(string folder, string stockCode)
        {
            // A folder is required. Directory.CreateDirectory then creates it if needed and does
            // nothing if it already exists.
            if (string.IsNullOrEmpty(folder))
            {
                throw new DataException("shots needs a folder to save the captures in");
            }

            Directory.CreateDirectory(folder);

            FormCapture.Run(() =>
            {
                // The options form is captured without any customisation attached.
                using (var options = new AnalysisCodeOptionsForm())
                {
                    FormCapture.ShowOffScreen(options);
                    FormCapture.Save(options, Path.Combine(folder, "AnalysisCodeOptions.png"));
                    options.Close();
                }

                using (var form = new MaintainAnalysisCodesForm())
                {
                    var custom = new Customisations.SystemManager.MaintainAnalysisCodes(new AmendableForm(form));
                    FormCapture.ShowOffScreen(form);

                    // ZZ Collection is selected only when the hierarchy columns are attached, so
                    // its values show in the capture.
                    if (custom.HierarchyActive)
                    {
                        custom.TestSelectCode("ZZ Collection");
                        FormCapture.Pump();
                    }

                    FormCapture.Save(form, Path.Combine(folder, "MaintainAnalysisCodes.png"));
                    CloseIgnoringSave(form);
                }

                if (!string.IsNullOrEmpty(stockCode))
                {
                    // The stock item form is captured only when a stock code is given. FetchEntity
                    // throws for an unknown code.
                    using (var form = CreateItemForm(FetchEntity("stock", stockCode) as StockItem))
                    {
                        var custom = new Customisations.Shared.HierarchicalAnalysisCodes(new AmendableForm(form), "stock", true);
                        FormCapture.ShowOffScreen(form);
                        FormCapture.Pump();

                        var tabControl = form.Controls.Find("TableLayoutTabControl", true).FirstOrDefault() as Sage.Common.Controls.TabControl;
                        var tabPage = form.Controls.Find("tableLayout_analysis_codes", true).FirstOrDefault();

                        if (tabControl != null && tabPage is Sage.Common.Controls.TabPage)
                        {
                            tabControl.SelectedTab = (Sage.Common.Controls.TabPage)tabPage;
                        }

                        foreach (var row in custom.Rows())
                        {
                            string name = AnalysisCodeHierarchy.CodeName(row.AnalysisCodeMapping);
                            // The picks are IPA for ZZ Family and Spring for ZZ Collection. Seed
                            // puts IPA under Spring, so the pair is consistent.
                            string pickValue = name == "ZZ Family" ? "IPA" : name == "ZZ Collection" ? "Spring" : null;

                            if (pickValue != null)
                            {
                                var pick = AnalysisCodeValueFactory.Factory.CreateNew();
                                pick.Value = pickValue;
                                row.AnalysisCodeValue = pick;
                            }
                        }

                        // Apply's problem list is not used here; only the grid's appearance is
                        // captured.
                        custom.Apply();
                        FormCapture.Pump();

                        var grid = custom.Grid;

                        // The first ZZ Family row is scrolled to the top so it appears in the
                        // saved image.
                        for (int line = 0; line < grid.Items.Count; line++)
                        {
                            var input = grid.Items[line].DataSource as AnalysisCodeEntityInput;

                            if (input != null && AnalysisCodeHierarchy.CodeName(input.AnalysisCodeMapping) == "ZZ Family")
                            {
                                grid.TopItem = line;
                                break;
                            }
                        }

                        FormCapture.Pump();
                        FormCapture.Save(form, Path.Combine(folder, "StockItemAnalysisCodes.png"));
                        CloseIgnoringSave(form);
                    }
                }
            });

            Log.Info("Form captures saved to " + folder + ".");
        }

        #endregion

        #region Import values

        private void ImportValues(string codeName, string filePath, List<string> args)
        {
            // Replace is off by default, and saving is on unless "nosave" is given.
            bool replace = args.Contains("replace");
            bool save = !args.Contains("nosave");

            // All codes are fetched into one collection. The final Update writes the target code
            // and its values through this collection.
            var codes = AnalysisCodeCollectionFactory.Factory.CreateNew();
            codes.Find();
            AnalysisCode code = null;

            // Name matching ignores case and checks every code, so if several match, the last one
            // wins.
            foreach (AnalysisCode candidate in (PersistentObjectCollection)codes)
            {
                if (string.Equals(candidate.Name, codeName, StringComparison.OrdinalIgnoreCase))
                {
                    code = candidate;
                }
            }

            if (code == null)
            {
                throw new DataException("No analysis code named '" + codeName + "'.");
            }

            // The parent code is searched for in the same collection. parentCode stays null when
            // no code there carries the parent key.
            long parentCodeKey = AnalysisCodeHierarchy.Load().ParentCodeKey(AnalysisCodeHierarchy.Key(code));
            AnalysisCode parentCode = null;

            foreach (AnalysisCode candidate in (PersistentObjectCollection)codes)
            {
                if (AnalysisCodeHierarchy.Key(candidate) == parentCodeKey)
                {
                    parentCode = candidate;
                }
            }

            // Pending entries are keyed by object reference. Each value object the import touches
            // gets its own entry, even if two values would compare as equal.
            var pending = new Dictionary<AnalysisCodeValue, AnalysisCodeHierarchy.PendingValue>(AnalysisCodeHierarchy.ReferenceComparer<AnalysisCodeValue>.Instance);
            var context = new ImportAnalysisCodeValuesCoordinator.ValueImportContext
            {
                ParentCode = parentCode,
                ParentValueExists = text =>
                    parentCode != null && parentCode.Values.Cast<AnalysisCodeValue>().Any(v => string.Equals(v.Value, text, StringComparison.OrdinalIgnoreCase)),
                Applied = (v, row) =>
                {
                    if (!pending.TryGetValue(v, out var pv))
                    {
                        pending.Add(v, pv = new AnalysisCodeHierarchy.PendingValue());
                    }

                    // A description is recorded only when the row carries one. Otherwise it stays
                    // unchanged.
                    if (row.HasDescription)
                    {
                        pv.DescriptionSet = true;
                        pv.Description = row.Description;
                    }

                    // A parent is recorded only when the code has a parent code. Text that matches
                    // no parent value records ParentSet with a null Parent.
                    if (row.HasLinkedValue && parentCode != null)
                    {
                        pv.ParentSet = true;
                        pv.Parent = parentCode.Values.Cast<AnalysisCodeValue>().FirstOrDefault(candidate => string.Equals(candidate.Value, row.LinkedValue, StringComparison.OrdinalIgnoreCase));
                    }
                }
            };

            var errors = new List<GenericError>();
            // Parsing adds problems to errors instead of throwing. The rows list holds whatever
            // was read.
            var rows = ImportAnalysisCodeValuesCoordinator.ParseValueRows(filePath, code.Name, context, errors);

            Log.Info($"{rows.Count} row(s), {errors.Count} error(s)");

            foreach (var row in rows)
            {
                Log.Info($"  line {row.Line}: '{row.Value}' | description {(row.HasDescription ? "'" + row.Description + "'" : "(unchanged)")} | parent {(row.HasLinkedValue ? "'" + row.LinkedValue + "'" : "(unchanged)")} | default {(row.IsDefault.HasValue ? row.IsDefault.Value.ToString() : "(unchanged)")}");
            }

            foreach (var error in errors)
            {
                Log.Info("  ERROR " + error.Reference + ": " + error.Message);
            }

            // A file with any error applies nothing at all, not even its valid rows.
            if (errors.Count > 0)
            {
                Log.Info("Nothing applied while the file has errors");

                return;
            }

            // Applies the parsed rows to the code's values. Replace controls whether values
            // missing from the file are handled as a full replacement.
            var result = ImportAnalysisCodeValuesCoordinator.ApplyValueRows(code, code.Values, rows, replace, context);

            Log.Info($"Applied to '{code.Name}' ({(replace ? "replace" : "add/update only")}): {result} - {pending.Count} value(s) pending the parent push, collection dirty {(((PersistentObjectCollection)codes).IsDirty ? "True" : "False")}");

            // With nosave the applied changes stay in memory only, and no link rows are written.
            if (!save)
            {
                Log.Info("nosave - left unsaved");

                return;
            }

            ((PersistentObjectCollection)codes).Update();

            // Reconcile runs after the collection has been written, using the pending map filled
            // in by the Applied callback during the apply step.
            Log.Info("Reconcile: " + AnalysisCodeHierarchy.Reconcile(codes, null, pending));

            Show(code.Name);
        }

        private void Cleanup()
        {
            // For each test code, link rows and mappings are cleared before the code itself is
            // deleted. Codes that are already absent are skipped, so Cleanup can be run again.
            foreach (var name in new[] { RangeCode, CollectionCode, FamilyCode })
            {
                var code = ImportAnalysisCodeValuesCoordinator.FetchCode(name);

                if (code == null)
                {
                    Log.Info($"'{name}' already absent.");
                    continue;
                }

                long codeKey = AnalysisCodeHierarchy.Key(code);
                // Keys of all the code's values, so link rows pointing at them either as child or
                // as parent can be found.
                var valueKeys = new HashSet<long>(code.Values.Cast<AnalysisCodeValue>().Select(v => AnalysisCodeHierarchy.Key(v)));

                // The rows are copied into a list first, so deleting them does not disturb the
                // enumeration.
                foreach (QUAVONEXAnalysisCodeValueLink link in QUAVONEXAnalysisCodeValueLinks.FetchAll().Cast<QUAVONEXAnalysisCodeValueLink>().ToList())
                {
                    if (valueKeys.Contains(link.AnalysisCodeValueKey) || valueKeys.Contains(link.ParentAnalysisCodeValueKey))
                    {
                        link.Delete();
                    }
                }

                foreach (QUAVONEXAnalysisCodeLink link in QUAVONEXAnalysisCodeLinks.FetchAll().Cast<QUAVONEXAnalysisCodeLink>().ToList())
                {
                    // Removes code links where this code is either the child or the parent. A code
                    // linked under a test code loses its link as well.
                    if (link.AnalysisCodeKey == codeKey || link.ParentAnalysisCodeKey == codeKey)
                    {
                        link.Delete();
                    }
                }

                // These are the two entity classes that Seed maps the codes onto.
                foreach (var entityTypeName in new[] { typeof(StockItem).FullName, typeof(SOPOrderReturn).FullName })
                {
                    foreach (AnalysisCodeMapping mapping in AnalysisCodeMappingCollectionFactory.Factory.FetchForClass(entityTypeName))
                    {
                        if (!mapping.AnalysisCodeDbKey.IsNull && AnalysisCodeHierarchy.Key(mapping.AnalysisCodeDbKey) == codeKey)
                        {
                            // A slot Seed took over gets its displaced code back from the backup
                            // file. Otherwise the slot is emptied.
                            if (RestoreDisplacedMapping(entityTypeName, mapping))
                            {
                                Log.Info($"  restored '{entityTypeName}' slot {mapping.SlotIndex} to '{mapping.FriendlyPropertyName}'.");
                                continue;
                            }

                            mapping.AnalysisCode = null;

                            // The placeholder name "ZZ Test n" comes back only when the friendly
                            // name still equals the code's name. Any other name is kept.
                            if (mapping.FriendlyPropertyName == name)
                            {
                                mapping.FriendlyPropertyName = $"ZZ Test {mapping.SlotIndex}";
                            }

                            ((PersistentBusinessObject)mapping).Update();
                            Log.Info($"  freed '{entityTypeName}' slot {mapping.SlotIndex}.");
                        }
                    }
                }

                ((PersistentBusinessObject)code).Delete();
                Log.Info("Deleted analysis code '" + name + "'");
            }

            // The backup file is deleted only after every code's mappings have been handled,
            // because the restores read it inside the loop.
            if (File.Exists(MappingBackupPath))
            {
                File.Delete(MappingBackupPath);
            }

            // Reports the row counts left in both link tables, which include any links that belong
            // to other codes.
            Log.Info($"Cleanup complete: link tables now {QUAVONEXAnalysisCodeLinks.FetchAll().Count} and {QUAVONEXAnalysisCodeValueLinks.FetchAll().Count} rows.");
        }

        #endregion
    }
}
