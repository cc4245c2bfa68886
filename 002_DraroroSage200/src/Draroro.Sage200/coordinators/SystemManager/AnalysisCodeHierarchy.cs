using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Extensions;
using Sage.Accounting.Common.Factories;
using Sage.Common.Data;
using Sage.Common.Expressions;
using Sage.ObjectStore;

namespace Draroro.Sage200.Coordinators.SystemManager
{
    /// <summary>
    /// The Analysis Code Hierarchy Manager business logic (Manager Edition).
    /// <para>
    /// Sage has no hierarchical analysis codes: a code is a flat list of values
    /// with no parent/child structure. Manager Edition stores parent/child
    /// relationships in extension tables
    /// (<see cref="QUAVONEXAnalysisCodeLink"/>, <see cref="QUAVONEXAnalysisCodeValueLink"/>),
    /// keyed by surrogate BIGINT keys that survive renames.
    /// </para>
    /// <para>
    /// The <see cref="AnalysisCodeHierarchy"/> class is a dictionary-backed index
    /// of the links that answers the app's core questions without re-reading the
    /// tables on every call.
    /// </para>
    /// </summary>
    public class AnalysisCodeHierarchy
    {
        /// <summary>
        /// Caption used for the "no parent" choice in parent-code selectors.
        /// </summary>
        public const string NoneCaption = "(None)";

        /// <summary>
        /// Maximum length of a child value's extended description.
        /// </summary>
        public const int ExtendedDescriptionLength = 255;

        /// <summary>A child value's parent and its user-defined extended description.</summary>
        public class ValueLink
        {
            public long ParentValueKey;
            public string ExtendedDescription = "";
        }

        private readonly Dictionary<long, long> codeParents = new Dictionary<long, long>();   // child code    key -> parent code key
        private readonly Dictionary<long, ValueLink> valueLinks = new Dictionary<long, ValueLink>();   // child value   key -> value link
        private readonly Dictionary<long, Dictionary<string, long>> valueKeysByText = new Dictionary<long, Dictionary<string, long>>(); // code -> (text -> valueKey)
        private readonly Dictionary<long, Dictionary<long, string>> valueTextsByKey = new Dictionary<long, Dictionary<long, string>>();   // code -> (valueKey -> text)
        public static bool Enabled {
                        get {
                            try {
                                // Any failure to read the setting turns the feature off instead of
                                // throwing from a property getter.
                                return QUAVONEXSettings.Fetch().EnableAnalysisCodeHierarchy;
                            } catch (Exception e) {
                                Log.Error("Manager Edition setting unavailable, defaulting Enabled to false: " + e.Message);
                                return false;
                            }
                        }
                    }

        /// <summary>A hierarchy with no links, for callers that want to defer the load.</summary>
        public static AnalysisCodeHierarchy Empty() {
            return new AnalysisCodeHierarchy();
        }

        /// <summary>
        /// Builds the index by fetching every link. There are only as many code
        /// and value links as Manager Edition parent codes have been configured,
        /// so the index is tiny.
        /// </summary>
        public static AnalysisCodeHierarchy Load() {
            AnalysisCodeHierarchy hierarchy = new AnalysisCodeHierarchy();
            foreach (QUAVONEXAnalysisCodeLink link in QUAVONEXAnalysisCodeLinks.FetchAll()) {
                // Key 0 means unset throughout this class, so a link with either key unset is not
                // indexed. If a child key is duplicated, the last link wins.
                if (link.AnalysisCodeKey == 0 || link.ParentAnalysisCodeKey == 0) { continue; }
                hierarchy.codeParents[link.AnalysisCodeKey] = link.ParentAnalysisCodeKey;
            }
            foreach (QUAVONEXAnalysisCodeValueLink link in QUAVONEXAnalysisCodeValueLinks.FetchAll()) {
                // A link with ParentAnalysisCodeValueKey 0 is still indexed, because it may hold
                // only an extended description.
                if (link.AnalysisCodeValueKey == 0) { continue; }
                hierarchy.valueLinks[link.AnalysisCodeValueKey] = new ValueLink {
                    ParentValueKey = link.ParentAnalysisCodeValueKey,
                    ExtendedDescription = link.ExtendedDescription ?? "",
                };
            }
            return hierarchy;
        }

        /// <summary>The surrogate PK key held by a DbKey, or 0 if unset.</summary>
        public static long Key(DbKey DbKey) {
            if (DbKey == null || DbKey.IsNull) { return 0; }
            // The key's text form is parsed with the invariant culture. Text that is not an
            // integer yields 0, the same as an unset key.
            if (!long.TryParse(DbKey.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out long key)) { return 0; }
            return key;
        }

        /// <summary>The surrogate PK key of a Sage analysis code, or 0 if unset.</summary>
        public static long Key(AnalysisCode Code) {
            return Code == null ? 0 : Key(Code.AnalysisCodeDbKey);
        }

        /// <summary>The surrogate PK key of a Sage analysis code value, or 0 if unset.</summary>
        public static long Key(AnalysisCodeValue Value) {
            return Value == null ? 0 : Key(Value.AnalysisCodeValueDbKey);
        }

        /// <summary>How many codes have a link recorded.</summary>
        public int CodeLinkCount { get { return codeParents.Count; } }

        /// <summary>How many child values have a link recorded.</summary>
        public int ValueLinkCount { get { return valueLinks.Count; } }

        /// <summary>
        /// The parent code key of a code, or 0 if none. The link is keyed by the
        /// child's surrogate PK key, so it survives a child code rename.
        /// </summary>
        public long ParentCodeKey(long CodeKey) {
            long key;
            return CodeKey != 0 && codeParents.TryGetValue(CodeKey, out key) ? key : 0;
        }

        /// <summary>True if a code has a parent recorded.</summary>
        public bool HasParent(long CodeKey) {
            return ParentCodeKey(CodeKey) != 0;
        }

        /// <summary>The surrogate keys of every code that has a parent recorded.</summary>
        public IEnumerable<long> LinkedCodeKeys() {
            // This returns the live key collection. Calling OverrideParentCode while enumerating
            // it makes the enumerator throw.
            return codeParents.Keys;
        }

        /// <summary>
        /// The parent value key of a value, or 0 if it has no parent. A child
        /// value can belong to only one parent.
        /// </summary>
        public long ParentValueKey(long ValueKey) {
            ValueLink link;
            return ValueKey != 0 && valueLinks.TryGetValue(ValueKey, out link) ? link.ParentValueKey : 0;
        }

        /// <summary>The user-defined extended description of a child value, or "" if none.</summary>
        public string ExtendedDescription(long ValueKey) {
            ValueLink link;
            return ValueKey != 0 && valueLinks.TryGetValue(ValueKey, out link) ? (link.ExtendedDescription ?? "") : "";
        }

        /// <summary>
        /// Every value that names <paramref name="ParentValueKey"/> as its parent.
        /// </summary>
        public IEnumerable<long> ChildValueKeys(long ParentValueKey) {
            // Key 0 means "no parent". Value links that only carry an extended description also
            // have ParentValueKey 0, so without this guard they would all be returned as children
            // of 0.
            if (ParentValueKey == 0) { return new long[0]; }
            // This scans every value link. ToList takes a snapshot, so later changes to the index
            // do not affect the result.
            return valueLinks.Where(kv => kv.Value.ParentValueKey == ParentValueKey)
                      .Select(kv => kv.Key)
                      .ToList();
        }

        /// <summary>
        /// Would recording #ParentKey as the parent of #CodeKey create a cycle?
        /// It would iff walking #ParentKey's own ancestors reaches #CodeKey.
        /// </summary>
        public bool WouldCycle(long CodeKey, long ParentKey) {
            // The guard caps the walk at 100 steps, so an existing loop in the recorded links
            // cannot hang this method. For example, with A→B and B→A recorded, checking code C
            // against parent A visits A, B, A, B… until the guard stops it and returns false.
            for (int guard = 0; ParentKey != 0 && guard < 100; guard++) // guard against an existing cycle
            {
                if (ParentKey == CodeKey) { return true; }
                ParentKey = ParentCodeKey(ParentKey);
            }
            return false;
        }

        /// <summary>
        /// Seeds a parent link directly into the index, with no persistence.
        /// </summary>
        public void OverrideParentCode(long CodeKey, long ParentKey) {
            // Key 0 is never indexed, so an unset code is ignored.
            if (CodeKey == 0) { return; }
            // A parent of 0 removes the link, matching the "0 means none" convention of
            // ParentCodeKey.
            if (ParentKey == 0) { codeParents.Remove(CodeKey); }
            else { codeParents[CodeKey] = ParentKey; }
        }

        /// <summary>
        /// Drops a code's value cache, so the next lookup rebuilds it from the
        /// Sage object model. Call after a code's values change.
        /// </summary>
        public void ForgetValues(AnalysisCode Code) {
            long key = Key(Code);
            // Key(null) is 0, and key 0 is never cached, so a null code removes nothing.
            valueKeysByText.Remove(key);
            valueTextsByKey.Remove(key);
        }

        /// <summary>
        /// The surrogate key of a code's value whose text matches, or 0. Matching
        /// ignores case and surrounding whitespace, so "value 1" and "Value 1"
        /// resolve to the same value.
        /// </summary>
        public long ValueKey(AnalysisCode Code, string Text) {
            if (string.IsNullOrEmpty(Text)) { return 0; }
            long key;
            // The lookup text is trimmed, and the dictionary ignores case when matching.
            return ValuesByText(Code).TryGetValue(Text.Trim(), out key) ? key : 0;
        }

        /// <summary>The text of a code's value by surrogate key, or "" if unknown.</summary>
        public string ValueText(AnalysisCode Code, long ValueKey) {
            if (ValueKey == 0) { return ""; }
            // This call is made for its side effect of filling valueTextsByKey for this code.
            ValuesByText(Code); // ensure the cache is built
            long codeKey = Key(Code);
            Dictionary<long, string> texts;
            string text;
            // A code with an unset key is never cached, so it always yields "".
            return codeKey != 0 && valueTextsByKey.TryGetValue(codeKey, out texts) && texts.TryGetValue(ValueKey, out text) ? text : "";
        }

        /// <summary>
        /// A code's display name, for validation messages. Falls back to the
        /// mapping's friendly property name.
        /// </summary>
        public static string CodeName(AnalysisCodeMapping Mapping) {
            if (Mapping == null) { return ""; }
            if (!Mapping.AnalysisCodeDbKey.IsNull && Mapping.AnalysisCode != null
                && !string.IsNullOrEmpty(Mapping.AnalysisCode.Name)) { return Mapping.AnalysisCode.Name; }
            return Mapping.FriendlyPropertyName ?? "";
        }

        /// <summary>The mapping whose code has the supplied surrogate key, or null.</summary>
        public static AnalysisCodeMapping FindMapping(IEnumerable<AnalysisCodeMapping> Mappings, long CodeKey) {
            if (Mappings == null || CodeKey == 0) { return null; }
            foreach (AnalysisCodeMapping mapping in Mappings) {
                if (Key(mapping.AnalysisCodeDbKey) == CodeKey) { return mapping; }
            }
            return null;
        }

        /// <summary>The property name Sage stores a mapping's value under.</summary>
        public static string PropertyName(AnalysisCodeMapping Mapping) {
            // Example: with no PropertyName and SlotIndex 3, the property name is "TLGLAnalysis3".
            return string.IsNullOrEmpty(Mapping.PropertyName)
                ? string.Format("TLGLAnalysis{0}", Mapping.SlotIndex) : Mapping.PropertyName;
        }

        /// <summary>
        /// The value a mapping holds on an entity.
        /// </summary>
        public static string Value(IAnalysisCodedEntity Entity, AnalysisCodeMapping Mapping) {
            if (Entity == null || Mapping == null) { return null; }
            string property = PropertyName(Mapping);
            // If the entity type has a public property with this name, the analysis value is read.
            // Otherwise the value is looked up as an analysis field by the same name.
            return Entity.GetType().GetProperty(property) == null
                ? Entity.GetAnalysisFieldValueByPropertyName(property)
                : Entity.GetAnalysisValueByPropertyName(property);
        }

        /// <summary>
        /// Sets that value.
        /// </summary>
        public static void SetValue(IAnalysisCodedEntity Entity, AnalysisCodeMapping Mapping, string Value) {
            if (Entity == null || Mapping == null) { return; }
            string property = PropertyName(Mapping);
            // The branch is chosen the same way as in Value, so reads and writes always use the
            // same accessor.
            if (Entity.GetType().GetProperty(property) == null) {
                Entity.SetAnalysisFieldValueByPropertyName(property, Value);
            } else {
                Entity.SetAnalysisValueByPropertyName(property, Value);
            }
        }

        /// <summary>
        /// The child code's values whose parent link points at ParentValueKey, ordered by the
        /// value itself, for the child selection panel.
        /// </summary>
        /// <param name="ChildCode">
        /// The child code the values belong to, or null if it could not be resolved, in which
        /// case the panel is left empty.
        /// </param>
        /// <param name="ParentValueKey">The surrogate key of the selected parent value, or 0.</param>
        public AnalysisCodeValueCollection AllowedValues(AnalysisCode ChildCode, long ParentValueKey) {
            AnalysisCodeValueCollection values = AnalysisCodeValueCollectionFactory.Factory.CreateNew();
            // Nothing is queried when there is no code or no selected parent. The empty, unfound
            // collection is returned as is.
            if (ChildCode == null || ParentValueKey == 0) { return values; }

            values.Query.Filters.Add(new Filter("AnalysisCodeKey", ChildCode.AnalysisCodeDbKey));
            object[] keys = ChildValueKeys(ParentValueKey).Cast<object>().ToArray();
            if (keys.Length == 0) {
                // With no children there is nothing for an In filter to match. This second filter
                // keeps the panel empty; without it, the query would return every value of
                // ChildCode.
                values.Query.Filters.Add(new Filter("AnalysisCodeValueKey", new DbKey(-1)));
            } else {
                values.Query.Filters.Add(InFilter.CreateNew("AnalysisCodeValueKey", InOperator.In, keys));
            }
            values.Query.Sorts.Add(new Sort("Value", true));
            // Paging is off so every allowed child appears in the panel.
            values.Query.AllowPaging = AllowPagingType.Off;
            values.Find();
            return values;
        }

        /// <summary>
        /// Validates a set of mapping values against the parent links of their codes, so the
        /// caller gets every problem at once rather than stopping at the first.
        /// </summary>
        public List<Problem> Validate(IList<MappingValue> Rows) {
            List<Problem> problems = new List<Problem>();
            // A null list gives no problems rather than throwing.
            if (Rows == null) { return problems; }

            foreach (MappingValue row in Rows) {
                AnalysisCodeMapping mapping = row.Mapping;
                if (mapping == null || mapping.AnalysisCodeDbKey.IsNull) { continue; }
                // A mapping with no recorded parent code is not validated.
                long parentCodeKey = ParentCodeKey(Key(mapping.AnalysisCodeDbKey));
                if (parentCodeKey == 0) { continue; }

                // The first row whose mapping has the parent code is used. If the parent code has
                // no row, the child is not checked.
                MappingValue parentRow = Rows.FirstOrDefault(r => r.Mapping != null && Key(r.Mapping.AnalysisCodeDbKey) == parentCodeKey);
                if (parentRow == null) { continue; }

                string child = (row.Value ?? "").Trim();
                // A blank child never produces a problem, even when its code has a parent.
                if (child.Length == 0) { continue; }
                string childName = CodeName(mapping);
                string parentName = CodeName(parentRow.Mapping);
                string parent = (parentRow.Value ?? "").Trim();

                string message;
                if (parent.Length == 0) {
                    message = childName + " '" + child + "' requires "
                            + parentName + ", but " + parentName + " is blank.";
                } else {
                    long childValueKey = ValueKey(mapping.AnalysisCode, child);
                    // If the child text matches no value, its link key is 0, so the message below
                    // is the one about a missing parent link.
                    long parentLinkKey = childValueKey == 0 ? 0 : ParentValueKey(childValueKey);
                    long valueKey = ValueKey(parentRow.Mapping.AnalysisCode, parent);
                    if (parentLinkKey == 0) {
                        message = childName + " '" + child + "' is not linked to a " + parentName
                                + " parent, so the parent must be blank.";
                    } else if (valueKey == 0 || parentLinkKey != valueKey) {
                        message = childName + " '" + child + "' is not under parent " + parentName
                                + " '" + parent + "'.";
                    } else {
                        message = null;
                    }
                }

                if (message != null) {
                    problems.Add(new Problem {
                        Mapping = mapping,
                        ParentMapping = parentRow.Mapping,
                        ChildValue = child,
                        ParentValue = parent,
                        Message = message,
                    });
                }
            }
            return problems;
        }

        /// <summary>
        /// Validates an entity's analysis values as Sage has them.
        /// </summary>
        public List<Problem> Validate(IAnalysisCodedEntity Entity) {
            List<MappingValue> rows = new List<MappingValue>();
            if (Entity != null) {
                // Every mapping gets a row, including those with null values. Validate skips the
                // rows it cannot check.
                foreach (AnalysisCodeMapping mapping in Entity.AnalysisCodeMappings) {
                    rows.Add(new MappingValue {
                        Mapping = mapping, Value = Value(Entity, mapping),
                    });
                }
            }
            return Validate(rows);
        }

        /// <summary>
        /// A one-line summary of problems, suitable for a ribbon message or an error dialog.
        /// </summary>
        public static string Describe(IEnumerable<Problem> Problems) {
            // A null argument gives "". Messages are joined with single spaces, so each one should
            // end with its own full stop.
            return string.Join(" ", (Problems ?? new Problem[0]).Select(p => p.Message));
        }

        /// <summary>
        /// Reconciles the links with what Manager Edition's controls hold: the
        /// parent link of every code those controls know about
        /// (and none where Manager Edition shows no parent), and the parent/extended
        /// description of every value it has edited. Values it never touched keep
        /// their links.
        /// <para>A change is applied by comparing the held state against what is
        /// already recorded, and links whose codes or values no longer exist are
        /// removed.</para>
        /// </summary>
        public static string Reconcile(AnalysisCodeCollection Codes, IDictionary<AnalysisCode, AnalysisCode> CodeParents, IDictionary<AnalysisCodeValue, PendingValue> ValueEdits) {
            int applied = 0;
            int appliedValues = 0;
            int removed = 0;

            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction()) {
                // Every code that still exists, so links for deleted codes can be
                // recognised and removed rather than left as orphans.
                HashSet<long> existingCodes = new HashSet<long>();
                if (Codes != null) {
                    foreach (AnalysisCode code in Codes) {
                        long key = Key(code);
                        if (key != 0) { existingCodes.Add(key); }
                    }
                } else {
                    // When no code list is supplied, every code is fetched so that orphan
                    // detection still has a complete set.
                    foreach (AnalysisCode code in ImportAnalysisCodeValuesCoordinator.FetchCodes().Values) {
                        existingCodes.Add(Key(code));
                    }
                }

                // Every value that still exists, so value links for deleted
                // values can be removed. (Distinct from existingCodes, which
                // holds code keys.)
                HashSet<long> existingValues = new HashSet<long>();
                AnalysisCodeValueCollection allValues = AnalysisCodeValueCollectionFactory.Factory.CreateNew();
                // Paging is off so that every value is loaded. Otherwise value links for values
                // past the first page would look orphaned and be deleted.
                allValues.Query.AllowPaging = AllowPagingType.Off;
                allValues.Find();
                foreach (AnalysisCodeValue value in allValues) {
                    existingValues.Add(Key(value));
                }

                // Index what is recorded now.
                Dictionary<long, QUAVONEXAnalysisCodeLink> existing = new Dictionary<long, QUAVONEXAnalysisCodeLink>();
                foreach (QUAVONEXAnalysisCodeLink link in QUAVONEXAnalysisCodeLinks.FetchAll()) {
                    // If several links share a child key, the last one fetched is the one indexed
                    // and edited.
                    existing[link.AnalysisCodeKey] = link;
                }
                // Membership is checked by reference, so only the exact link objects handled in
                // this pass count.
                HashSet<QUAVONEXAnalysisCodeLink> applicable = new HashSet<QUAVONEXAnalysisCodeLink>(ReferenceComparer<QUAVONEXAnalysisCodeLink>.Instance);
                if (CodeParents != null) {
                    foreach (KeyValuePair<AnalysisCode, AnalysisCode> pair in CodeParents) {
                        long child = Key(pair.Key);
                        long parent = Key(pair.Value);
                        if (child == 0) { continue; }
                        existing.TryGetValue(child, out QUAVONEXAnalysisCodeLink link);
                        // A code named as its own parent is treated like "no parent", so any
                        // self-link is removed rather than stored.
                        if (parent == 0 || parent == child) {
                            // No parent: remove any recorded link.
                            if (link != null) {
                                link.Delete();
                                applicable.Add(link);
                                existing.Remove(child);
                                removed++;
                            }
                        } else {
                            if (link == null) {
                                link = new QUAVONEXAnalysisCodeLink {
                                    AnalysisCodeKey = child,
                                };
                            }
                            link.ParentAnalysisCodeKey = parent;
                            link.Update();
                            existing[child] = link;
                            applied++;
                        }
                    }
                }

                // Any link recorded for a code that no longer exists is removed.
                foreach (QUAVONEXAnalysisCodeLink link in existing.Values.ToList()) {
                    if (applicable.Contains(link)) { continue; }
                    // A code link is dropped when either its child code or its parent code is no
                    // longer in existingCodes.
                    if (!existingCodes.Contains(link.AnalysisCodeKey)
                        || !existingCodes.Contains(link.ParentAnalysisCodeKey)) {
                        link.Delete();
                        removed++;
                    }
                }

                // Index what is recorded now, as for codes.
                Dictionary<long, QUAVONEXAnalysisCodeValueLink> existingValueLinks = new Dictionary<long, QUAVONEXAnalysisCodeValueLink>();
                foreach (QUAVONEXAnalysisCodeValueLink link in QUAVONEXAnalysisCodeValueLinks.FetchAll()) {
                    // As with code links, the last link fetched for a value key wins.
                    existingValueLinks[link.AnalysisCodeValueKey] = link;
                }
                HashSet<QUAVONEXAnalysisCodeValueLink> applicableValueLinks = new HashSet<QUAVONEXAnalysisCodeValueLink>(ReferenceComparer<QUAVONEXAnalysisCodeValueLink>.Instance);
                if (ValueEdits != null) {
                    foreach (KeyValuePair<AnalysisCodeValue, PendingValue> pair in ValueEdits) {
                        long child = Key(pair.Key);
                        if (child == 0) { continue; }
                        PendingValue pending = pair.Value;
                        existingValueLinks.TryGetValue(child, out QUAVONEXAnalysisCodeValueLink found);
                        QUAVONEXAnalysisCodeValueLink link = found;
                        if (link == null) {
                            link = new QUAVONEXAnalysisCodeValueLink {
                                AnalysisCodeValueKey = child,
                            };
                        }
                        // Only the fields the edit marks as set are changed. The other field keeps
                        // its recorded value, or its default on a new link.
                        if (pending.ParentSet) {
                            // Key(null) is 0, so a pending edit whose Parent is null clears the
                            // parent link.
                            link.ParentAnalysisCodeValueKey = Key(pending.Parent);
                        }
                        if (pending.DescriptionSet) {
                            // The description is trimmed, so a whitespace-only entry counts as
                            // blank and can lead to the link's deletion below.
                            link.ExtendedDescription = (pending.Description ?? "").Trim();
                        }
                        // A value link with no parent and a blank description carries nothing. It
                        // is deleted if it was recorded, and never created if it was new.
                        if (link.ParentAnalysisCodeValueKey == 0
                            && string.IsNullOrEmpty(link.ExtendedDescription)) {
                            // A link created above was never persisted, so only a link that was
                            // fetched needs deleting.
                            if (found != null) {
                                found.Delete();
                                applicableValueLinks.Add(found);
                                existingValueLinks.Remove(child);
                                removed++;
                            }
                        } else {
                            link.Update();
                            existingValueLinks[child] = link;
                            appliedValues++;
                        }
                    }
                }
                foreach (QUAVONEXAnalysisCodeValueLink link in existingValueLinks.Values.ToList()) {
                    if (applicableValueLinks.Contains(link)) { continue; }
                    if (!existingValues.Contains(link.AnalysisCodeValueKey)) {
                        link.Delete();
                        removed++;
                    } else if (link.ParentAnalysisCodeValueKey != 0
                        && !existingValues.Contains(link.ParentAnalysisCodeValueKey)) {
                        // Its parent was deleted: drop the dangling parent link, but
                        // keep the value's own extended description.
                        link.ParentAnalysisCodeValueKey = 0;
                        // The dangling parent is cleared first. If there is also no description,
                        // the link carries nothing and is deleted instead of updated.
                        if (string.IsNullOrEmpty(link.ExtendedDescription)) {
                            link.Delete();
                            removed++;
                        } else {
                            link.Update();
                        }
                    }
                }

                // The commit comes after both the code pass and the value pass, so all link
                // changes go through the one transaction.
                transaction.Commit();
            }

            // Example result: "2 code link(s) saved, 1 value link(s) saved, 0 link(s) removed."
            // The removed count covers both code and value links.
            return string.Format("{0} code link(s) saved, {1} value link(s) saved, {2} link(s) removed.", applied, appliedValues, removed);
        }

        /// <summary>
        /// Builds the rows for an Export CSV of <paramref name="Code"/>: each value,
        /// its extended description, the linked parent value's text when
        /// <paramref name="ParentCode"/> is given (otherwise an empty string), and
        /// whether the value is the code's default.
        /// </summary>
        public List<ExportRow> ExportRows(AnalysisCode Code, AnalysisCode ParentCode) {
            List<ExportRow> rows = new List<ExportRow>();
            if (Code == null) { return rows; }
            foreach (AnalysisCodeValue value in Code.Values) {
                long valueKey = Key(value);
                rows.Add(new ExportRow {
                    Value = value.Value ?? "",
                    ExtendedDescription = ExtendedDescription(valueKey),
                    LinkedValue = ParentCode == null ? "" : ValueText(ParentCode, ParentValueKey(valueKey)),
                    IsDefault = value.IsDefault,
                });
            }
            return rows;
        }

        /// <summary>
        /// Writes rows to <paramref name="Filename"/> as CSV with UTF-8 encoding and a
        /// BOM, after a header record, ordered as given.
        /// </summary>
        public static void Export(string Filename, IEnumerable<ExportRow> Rows) {
            // false overwrites any existing file, and UTF8Encoding(true) writes the BOM.
            using (StreamWriter writer = new StreamWriter(Filename, false, new System.Text.UTF8Encoding(true))) {
                using (CsvHelper.CsvWriter csv = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false)) {
                    csv.WriteField("Value");
                    csv.WriteField("Description");
                    csv.WriteField("Linked Value");
                    csv.WriteField("Is Default");
                    csv.NextRecord();
                    foreach (ExportRow row in Rows ?? new ExportRow[0]) {
                        csv.WriteField(row.Value ?? "");
                        csv.WriteField(row.ExtendedDescription ?? "");
                        csv.WriteField(row.LinkedValue ?? "");
                        // A default value is written as "1" and any other value as an empty field.
                        csv.WriteField(row.IsDefault ? "1" : "");
                        csv.NextRecord();
                    }
                }
            }
        }

        // --- internals -------------------------------------------------------

        private Dictionary<string, long> ValuesByText(AnalysisCode Code) {
            long key = Key(Code);
            // The cache is only used and filled for a nonzero code key. A null code or an unset
            // key gets an empty dictionary, rebuilt on every call.
            if (key != 0 && valueKeysByText.TryGetValue(key, out Dictionary<string, long> byText)) { return byText; }

            byText = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            Dictionary<long, string> textByKey = new Dictionary<long, string>();
            if (Code != null) {
                foreach (AnalysisCodeValue value in Code.Values) {
                    long valueKey = Key(value);
                    string text = value.Value ?? "";
                    // The lookup is case-insensitive, so only the first value wins when two texts
                    // differ only by case, such as "ABC" and "abc". The later value cannot be
                    // found by text, and ValueText returns "" for its key.
                    if (valueKey == 0 || text.Length == 0 || byText.ContainsKey(text)) { continue; }
                    byText.Add(text, valueKey);
                    textByKey[valueKey] = text;
                }
            }
            if (key != 0) {
                valueKeysByText[key] = byText;
                valueTextsByKey[key] = textByKey;
            }
            return byText;
        }

        // --- Value edits -----------------------------------------------------
        // A pending edit to a value's parent link and extended description.
        public class PendingValue {
            public bool ParentSet;
            public AnalysisCodeValue Parent;
            public bool DescriptionSet;
            public string Description;
        }

        // A mapping together with the value it holds.
        public class MappingValue {
            public AnalysisCodeMapping Mapping;
            public string Value;
        }

        // --- Validation ------------------------------------------------------
        // Validation is about whether an entity or row is shaped correctly, not
        // about what Manager Edition currently stores - that is Reconcile's job.
        public class Problem {
            public AnalysisCodeMapping Mapping;
            public AnalysisCodeMapping ParentMapping;
            public string ChildValue;
            public string ParentValue;
            public string Message;
        }

        // Identity, not value equality: two links of the same parent/child pair are
        // still distinct entries and must not be conflated as "applicable".
        public sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class {
            public static readonly ReferenceComparer<T> Instance = new ReferenceComparer<T>();
            public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
            public int GetHashCode(T obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }

        // --- Export CSV ------------------------------------------------------
        public class ExportRow {
            public string Value;
            public string ExtendedDescription;
            public string LinkedValue;
            public bool IsDefault;
        }
    }
}
