using CsvHelper;
using CsvHelper.Configuration;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Factories;
using Sage.ObjectStore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Draroro.Sage200.Models;
using AnalysisCode = Sage.Accounting.Common.AnalysisCode;
using AnalysisCodeValue = Sage.Accounting.Common.AnalysisCodeValue;

namespace Draroro.Sage200.Coordinators.SystemManager
{
    /// <summary>
    /// Imports analysis code values from a delimited text file into Sage 200.
    /// </summary>
    /// <remarks>
    /// <para><b>File format</b> (CSV/TXT). A header row is optional. Columns:
    /// <c>Code Name, Value</c>.
    /// </para>
    /// <para><b>Semantics.</b> Values already held on a code are left in place and any missing values
    /// are added. When replacing existing values is requested, values that are not in the file are
    /// deleted. When creating missing codes is not requested, a code named in the file that does not
    /// exist causes the whole import to be rejected; otherwise missing codes are created with their values.
    /// </para>
    /// </remarks>
    public class ImportAnalysisCodeValuesCoordinator : ProgressCoordinator
    {
        /// <summary>
        /// Applies to both code names and values.
        /// </summary>
        public const int MaxLength = 60;
        public const string CsvFileExtension = "csv";
        public const string CsvFileExtensionText = "CSV files";

        /// <summary>One parsed data row, with its 1-based file line for error reporting.</summary>
        public class Row
        {
            /// <summary>
            /// The record number among non-blank records, as counted by ReadRecords.
            /// </summary>
            public int Line;
            public string CodeName;
            public string Value;
        }

        private static readonly string[] HeaderValues = new[] { "value", "analysis code value", "code value" };
        private static readonly string[] HeaderName = new[] { "code name", "codename", "analysis code", "code", "name" };
        private static readonly string[] HeaderDescription = new[] { "description", "desc" };
        private static readonly string[] HeaderLinkedValue = new[] { "linked value", "parent value", "linked" };
        private static readonly string[] HeaderIsDefault = new[] { "is default", "default", "default value" };

        private readonly string FFilename;
        private readonly bool FReplaceExisting;
        private readonly bool FCreateMissingCodes;
        private readonly bool FValidateOnly;

        public ImportAnalysisCodeValuesCoordinator(string Filename, bool ReplaceExisting, bool CreateMissingCodes)
            : this(Filename, ReplaceExisting, CreateMissingCodes, false)
        {
        }

        public ImportAnalysisCodeValuesCoordinator(string Filename, bool ReplaceExisting, bool CreateMissingCodes, bool ValidateOnly)
        {
            FFilename = Filename;
            FReplaceExisting = ReplaceExisting;
            FCreateMissingCodes = CreateMissingCodes;
            FValidateOnly = ValidateOnly;
        }

        protected override string Title => "Import Analysis Code Values";

        /// <summary>Data rows read from the file.</summary>
        public int RowsRead { get; private set; }
        /// <summary>Distinct codes named in the file.</summary>
        public int CodesInFile { get; private set; }
        public int CodesCreated { get; private set; }
        public int ValuesAdded { get; private set; }
        public int ValuesDeleted { get; private set; }
        public int ValuesUnchanged { get; private set; }
        public bool Applied { get; private set; }

        public string Summary
        {
            get
            {
                // Errors take precedence over the validate-only message, and that message takes
                // precedence over the import totals.
                if (Errors.Count > 0)
                    return $"File contains {RowsRead} row(s) but produced {Errors.Count} error(s).";
                if (FValidateOnly)
                    return $"The file is valid: {RowsRead} row(s), {CodesInFile} code(s). No changes were made.";
                return $"Imported {RowsRead} row(s) over {CodesInFile} code(s): {CodesCreated} code(s) created, " +
                       $"{ValuesAdded} value(s) added, {ValuesDeleted} value(s) deleted, {ValuesUnchanged} unchanged.";
            }
        }

        /// <summary>Runs the import synchronously (production entry point).</summary>
        public List<GenericError> Process()
        {
            Run();
            // An empty list means the run succeeded.
            return Errors;
        }

        protected override void Execute()
        {
            var errors = new List<GenericError>();
            Errors = errors;
            Applied = false;

            // ---- Parse + validate everything up front; no database changes are made during this phase.
            List<Row> rows = Parse(FFilename, errors);
            // This counts rows left after blank and header records are removed, including rows
            // that later fail validation.
            RowsRead = rows.Count;

            var fileCodes = new List<string>();
            var valuesPerCode = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (Row r in rows)
            {
                string where = $"Line {r.Line}";
                if (string.IsNullOrEmpty(r.CodeName))
                {
                    errors.Add(new GenericError(where, "A Code Name is required on every row."));
                    continue;
                }
                if (r.CodeName.Length > MaxLength)
                {
                    errors.Add(new GenericError(where, $"The Code Name '{r.CodeName}' is more than {MaxLength} characters."));
                    continue;
                }
                if (string.IsNullOrEmpty(r.Value))
                {
                    errors.Add(new GenericError(where, "The row for code '" + r.CodeName + "' has no value."));
                    continue;
                }
                if (r.Value.Length > MaxLength)
                {
                    errors.Add(new GenericError(where, $"The value '{r.Value}' is more than {MaxLength} characters."));
                    continue;
                }

                // Code names are grouped case-insensitively. The first spelling seen is kept, and
                // fileCodes keeps the order of first appearance, which is the order codes are
                // applied in.
                if (!valuesPerCode.TryGetValue(r.CodeName, out List<string> values))
                {
                    values = new List<string>();
                    valuesPerCode.Add(r.CodeName, values);
                    fileCodes.Add(r.CodeName);
                }
                // Repeated values for a code collapse case-insensitively, keeping the first
                // spelling.
                if (!values.Any(v => string.Equals(v, r.Value, StringComparison.OrdinalIgnoreCase)))
                    values.Add(r.Value);
            }

            CodesInFile = fileCodes.Count;

            // This is only added when nothing else failed, so a file whose every row was rejected
            // does not also get this message.
            if (errors.Count == 0 && fileCodes.Count == 0)
                errors.Add(new GenericError(Path.GetFileName(FFilename), "The file contains no analysis code values."));

            // Codes are fetched even when row errors exist, so missing-code errors are reported
            // together with row errors in one pass.
            Dictionary<string, AnalysisCode> existing = FetchCodes();

            foreach (string name in fileCodes)
            {
                if (!existing.ContainsKey(name) && !FCreateMissingCodes)
                    errors.Add(new GenericError(name, "An analysis code with this name does not exist in Sage 200. Use 'Create missing codes' to create it."));
            }

            if (errors.Count > 0)
                return;

            if (FValidateOnly)
            {
                // In validate-only mode Applied means the file passed validation. Nothing is
                // written.
                Applied = true;
                return;
            }

            // ---- Apply: one transaction, all-or-nothing.
            using (ProgressScope scope = CreateScope())
            {
                scope.Show(fileCodes.Count, "Importing analysis code values");

                int index = 0;
                using (var trans = new PersistentObjectTransaction())
                {
                    foreach (string name in fileCodes)
                    {
                        // Cancellation is checked once per code, before any work on that code
                        // starts.
                        ThrowIfCancelled(index, fileCodes.Count);
                        scope.Increment();
                        scope.Pump();
                        index++;

                        // Exceptions are caught per code so that the errors for every failing code
                        // are gathered in one run instead of stopping at the first.
                        try
                        {
                            List<string> vals = valuesPerCode[name];
                            if (existing.TryGetValue(name, out AnalysisCode code))
                                SyncExistingCode(code, vals);
                            else
                                CreateCodeWithValues(name, vals);
                        }
                        catch (Exception ex)
                        {
                            errors.Add(new GenericError(name, ex.Message));
                        }
                    }

                    // Commit is reached only when every code succeeded, so one failing code leaves
                    // the whole batch uncommitted and Applied stays false.
                    if (errors.Count > 0)
                        return;

                    trans.Commit();
                    Applied = true;
                }
            }
        }

        /// <summary>Parses the file into rows. A leading header row is detected and skipped.</summary>
        public static List<Row> Parse(string Filename, List<GenericError> Errors)
        {
            var rows = new List<Row>();
            foreach (KeyValuePair<int, List<string>> rec in ReadRecords(Filename, Errors))
            {
                List<string> cols = rec.Value;
                string name = cols.Count > 0 ? cols[0] : "";
                string value = cols.Count > 1 ? cols[1] : "";

                // Skip blank records rather than erroring on them.
                if (name.Length == 0 && value.Length == 0)
                    continue;

                // Only the first record can be a header. A first record whose name cell matches
                // HeaderName is dropped even if it was meant as data.
                if (rec.Key == 1 && HeaderName.Contains(name.ToLowerInvariant()))
                    continue; // header row

                // Only rows with more than two columns are rejected. Rows with fewer are padded
                // with empty cells and fail later on the missing value or name.
                if (cols.Count > 2)
                {
                    Errors.Add(new GenericError($"Line {rec.Key}", $"Expected 2 columns, found {cols.Count}. Put the value in column 1 and the code name in column 2."));
                    continue;
                }

                rows.Add(new Row { Line = rec.Key, CodeName = name, Value = value });
            }
            return rows;
        }

        /// <summary>
        /// Parses the values for a single code from a file whose columns are the values themselves (no
        /// "Code Name" column). A header row matching the code name is skipped. Blanks are skipped.
        /// </summary>
        public static List<string> ParseValues(string Filename, string CodeName, List<GenericError> Errors)
        {
            return ParseValueRows(Filename, CodeName, null, Errors).Select(r => r.Value).ToList();
        }

        private static bool IsHeader(string s, string[] names) =>
            names.Contains((s ?? "").Trim().ToLowerInvariant());

        /// <summary>
        /// Parses a single-code file into rich rows. An optional header row on the first line (matched
        /// case-insensitively against 'Value'/'Analysis Code Value' or the code name, 'Description',
        /// 'Linked Value' and 'Is Default') allows the optional columns in any order. Without a header
        /// each row must hold a single column: the value. When <paramref name="Context"/> is supplied,
        /// a code with a parent needs a linked value on each row that matches an existing parent value,
        /// and a code without a parent may not have a 'Linked Value' column.
        /// </summary>
        public static List<ValueRow> ParseValueRows(string Filename, string CodeName, ValueImportContext Context, List<GenericError> Errors)
        {
            var rows = new List<ValueRow>();

            int valueIdx = 0, descIdx = -1, linkIdx = -1, defaultIdx = -1;
            bool headerMode = false;

            var parentName = Context?.ParentCode?.Name;

            foreach (KeyValuePair<int, List<string>> rec in ReadRecords(Filename, Errors))
            {
                int line = rec.Key;
                List<string> cols = rec.Value;
                string where = $"Line {line}";

                if (cols.All(c => c.Length == 0))
                    continue;

                // A header is only recognised on the first record, and only when its first cell is
                // a value header or the code name, or a later cell is an optional header.
                // Otherwise the first record is read as data, so a first value equal to the code
                // name is taken as a header.
                if (!headerMode && line == 1)
                {
                    bool hasValueHeader = IsHeader(cols[0], HeaderValues) ||
                                          string.Equals(cols[0], CodeName, StringComparison.OrdinalIgnoreCase);
                    bool hasOptionalHeader = cols.Skip(1).Any(c =>
                        IsHeader(c, HeaderDescription) || IsHeader(c, HeaderLinkedValue) ||
                        IsHeader(c, HeaderIsDefault));

                    if (hasValueHeader || hasOptionalHeader)
                    {
                        headerMode = true;
                        bool hasVal = false;
                        for (int i = 0; i < cols.Count; i++)
                        {
                            string h = cols[i];
                            // Blank header cells are ignored, and so is whatever the data rows
                            // hold in those columns.
                            if (h.Length == 0) continue;
                            if (IsHeader(h, HeaderValues) || string.Equals(h, CodeName, StringComparison.OrdinalIgnoreCase))
                            {
                                // If more than one column matches as the value column, the last
                                // one wins.
                                valueIdx = i;
                                hasVal = true;
                            }
                            else if (IsHeader(h, HeaderDescription)) descIdx = i;
                            else if (IsHeader(h, HeaderLinkedValue)) linkIdx = i;
                            else if (IsHeader(h, HeaderIsDefault)) defaultIdx = i;
                            else Errors.Add(new GenericError(where, $"The header column '{h}' is not recognised. Expected 'Value'/'Analysis Code Value', 'Description', 'Linked Value', 'Is Default'."));
                        }
                        if (!hasVal)
                            Errors.Add(new GenericError(where, "The header row must include a 'Value' or 'Analysis Code Value' column."));
                        if (linkIdx >= 0 && Context != null && Context.ParentCode == null)
                            Errors.Add(new GenericError(where, "'" + CodeName + "' is not linked to a parent, so the 'Linked Value' column is not allowed. Remove it from the header and re-save."));
                        continue;
                    }
                }

                // Without a header, the value is always column 0 and only one column is allowed.
                if (!headerMode && cols.Count > 1)
                {
                    Errors.Add(new GenericError(where, $"Expected 1 column (the value), found {cols.Count}. Use a header row (e.g. 'Value', 'Description', 'Linked Value') to include optional columns."));
                    continue;
                }

                string value = valueIdx < cols.Count ? cols[valueIdx] : "";
                if (value.Length == 0)
                {
                    Errors.Add(new GenericError(where, "The value is empty."));
                    continue;
                }
                if (value.Length > MaxLength)
                {
                    Errors.Add(new GenericError(where, $"The value '{value}' is more than {MaxLength} characters."));
                    continue;
                }
                // Duplicates are dropped silently, keeping the first occurrence and its optional
                // columns. This runs before the optional columns are checked, so a later duplicate
                // with a bad description is not reported.
                if (rows.Any(r => string.Equals(r.Value, value, StringComparison.OrdinalIgnoreCase)))
                    continue;

                var row = new ValueRow { Line = line, Value = value };

                if (descIdx >= 0)
                {
                    row.HasDescription = true;
                    row.Description = descIdx < cols.Count ? cols[descIdx] : "";
                    if (row.Description.Length > 255)
                    {
                        Errors.Add(new GenericError(where, $"The description for '{value}' is more than 255 characters."));
                        continue;
                    }
                }
                if (linkIdx >= 0)
                {
                    row.HasLinkedValue = true;
                    row.LinkedValue = linkIdx < cols.Count ? cols[linkIdx] : "";
                    if (Context != null)
                    {
                        // The header error already stops the import, so these rows are dropped
                        // without a second message each.
                        if (Context.ParentCode == null)
                            continue; // already reported as a header error
                        if (row.LinkedValue.Length == 0)
                        {
                            Errors.Add(new GenericError(where, $"'{value}' has no linked value. Rows for '{CodeName}' must include a value matching the '{parentName}' list."));
                            continue;
                        }
                        // When ParentValueExists is null, any non-empty linked value is accepted.
                        if (Context.ParentValueExists != null && !Context.ParentValueExists(row.LinkedValue))
                        {
                            Errors.Add(new GenericError(where, $"The linked value '{row.LinkedValue}' is not an existing value of the '{parentName}' code."));
                            continue;
                        }
                    }
                }
                else if (Context?.ParentCode != null)
                {
                    Errors.Add(new GenericError(where, $"'{value}' has no linked value. Rows for '{CodeName}' must include a value matching the '{parentName}' list."));
                    continue;
                }
                if (defaultIdx >= 0)
                {
                    // An empty cell counts as No. IsDefault is therefore null only when the column
                    // is absent.
                    string d = (defaultIdx < cols.Count ? cols[defaultIdx] : "").Trim().ToLowerInvariant();
                    if (d == "yes" || d == "true" || d == "1" || d == "y")
                        row.IsDefault = true;
                    else if (d == "no" || d == "false" || d == "0" || d == "n" || d == "")
                        row.IsDefault = false;
                    else
                    {
                        Errors.Add(new GenericError(where, $"'{d}' is not a valid 'Is Default' value. Use Yes or No."));
                        continue;
                    }
                }

                rows.Add(row);
            }

            // Only added when no other error was reported, so a missing file is not also reported
            // as empty.
            if (Errors.Count == 0 && rows.Count == 0)
                Errors.Add(new GenericError(Path.GetFileName(Filename ?? ""), "The file contains no values."));

            return rows;
        }

        /// <summary>
        /// Adds every file value that is not already present on the code and, when
        /// <paramref name="Replace"/> is set, removes the existing values that are not in the file
        /// (each is validated for deletion first). Called within an existing transaction.
        /// </summary>
        public static ValuesResult ApplyValues(AnalysisCode Code, AnalysisCodeValueCollection Values,
                                               List<string> FileValues, bool Replace)
        {
            // Rows built here carry no optional columns and IsDefault null, so no default flag is
            // changed.
            var rows = FileValues.Select(v => new ValueRow { Value = v }).ToList();
            return ApplyValueRows(Code, Values, rows, Replace, null);
        }

        /// <summary>
        /// Rich variant of <see cref="ApplyValues"/>. A per-row <c>IsDefault=true</c> sets
        /// <see cref="AnalysisCodeValue.IsDefault"/>; every applied row is passed to the context's
        /// <c>Applied</c> callback together with its value.
        /// </summary>
        public static ValuesResult ApplyValueRows(AnalysisCode Code, AnalysisCodeValueCollection Values,
                                                  List<ValueRow> Rows, bool Replace,
                                                  ValueImportContext Context)
        {
            var result = new ValuesResult();

            // Matching uses this snapshot taken before any Remove or AddNew, so values added below
            // are never mistaken for values that were already stored.
            var persisted = new List<AnalysisCodeValue>();
            foreach (AnalysisCodeValue v in Values) persisted.Add(v);

            var toDelete = new List<AnalysisCodeValue>();
            if (Replace)
            {
                // The match is case-insensitive, so a file value that differs from a stored value
                // only in case keeps the stored value and its spelling rather than replacing it.
                toDelete = persisted.Where(p => !Rows.Any(r => string.Equals(r.Value, p.Value, StringComparison.OrdinalIgnoreCase))).ToList();
                // Every deletion is validated before any value is removed, so a value that cannot
                // be deleted fails the call while Values is still untouched.
                foreach (AnalysisCodeValue d in toDelete)
                    d.ValidateDelete();
            }

            foreach (AnalysisCodeValue d in toDelete)
            {
                Values.Remove(d);
                result.Deleted++;
            }

            foreach (ValueRow row in Rows)
            {
                AnalysisCodeValue existing = persisted.FirstOrDefault(p => string.Equals(p.Value ?? "", row.Value, StringComparison.OrdinalIgnoreCase));
                AnalysisCodeValue vv;
                if (existing != null)
                {
                    vv = existing;
                    result.Unchanged++;
                }
                else
                {
                    // The new value is not saved here. The caller's transaction handling is relied
                    // on to persist it.
                    vv = Values.AddNew() as AnalysisCodeValue;
                    vv.Value = row.Value;
                    vv.AnalysisCodeDbKey = Code.AnalysisCodeDbKey;
                    result.Added++;
                }

                // IsDefault is only ever switched on here. A row with false or null leaves an
                // existing default flag as it is.
                if (row.IsDefault == true && !vv.IsDefault)
                    vv.IsDefault = true;

                if (Context?.Applied != null)
                    Context.Applied(vv, row);
            }

            return result;
        }

        /// <summary>
        /// Shared CSV reader for the import file. Trims whitespace and returns records as
        /// (line, columns). Problems are added to <paramref name="Errors"/> rather than thrown.
        /// </summary>
        internal static List<KeyValuePair<int, List<string>>> ReadRecords(string Filename, List<GenericError> Errors)
        {
            var records = new List<KeyValuePair<int, List<string>>>();

            if (string.IsNullOrEmpty(Filename) || !File.Exists(Filename))
            {
                Errors.Add(new GenericError(Filename ?? "", "The import file does not exist."));
                return records;
            }

            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,   // we handle headers ourselves
                IgnoreBlankLines = true,
                TrimOptions = TrimOptions.Trim,
                BadDataFound = null,
                MissingFieldFound = null
            };

            try
            {
                // The encoding is taken from a byte order mark when there is one. Files without
                // one are read with Encoding.Default.
                using (var reader = new StreamReader(Filename, Encoding.Default, true))
                using (var csv = new CsvReader(reader, config))
                {
                    // This counts records returned by the reader, not physical lines. With
                    // IgnoreBlankLines set, blank lines are not counted, so "Line N" in errors
                    // means the Nth non-blank record.
                    int line = 0;
                    while (csv.Read())
                    {
                        line++;
                        var cols = new List<string>();
                        for (int i = 0; i < csv.Parser.Count; i++)
                        {
                            // TrimOptions.Trim only trims around a field. This Trim also removes
                            // spaces inside quotes, so a quoted " A " becomes "A" before
                            // validation and matching.
                            string val = csv.GetField(i) ?? "";
                            cols.Add(val.Trim());
                        }
                        records.Add(new KeyValuePair<int, List<string>>(line, cols));
                    }
                }
            }
            catch (Exception ex)
            {
                Errors.Add(new GenericError(Path.GetFileName(Filename), "The file could not be read: " + ex.Message));
            }

            return records;
        }

        /// <summary>Fetches every analysis code by name (case-insensitive).</summary>
        public static Dictionary<string, AnalysisCode> FetchCodes()
        {
            var result = new Dictionary<string, AnalysisCode>(StringComparer.OrdinalIgnoreCase);
            AnalysisCodeCollection codes = AnalysisCodeCollectionFactory.Factory.CreateNew();
            codes.Find();
            foreach (AnalysisCode c in codes)
            {
                // Names are compared case-insensitively, and the first code found for a name is
                // kept.
                if (result.ContainsKey(c.Name))
                    continue; // duplicate names should not occur; ignore silently
                result.Add(c.Name, c);
            }
            return result;
        }

        /// <summary>Fetches a single analysis code by name, or null when it does not exist.</summary>
        public static AnalysisCode FetchCode(string Name)
        {
            // All codes are loaded on every call. A null name is looked up as an empty string.
            FetchCodes().TryGetValue(Name ?? "", out AnalysisCode c);
            return c;
        }

        /// <summary>Synchronises an existing code with the file values (adds, and deletes when allowed).</summary>
        private void SyncExistingCode(AnalysisCode Code, List<string> FileValues)
        {
            AnalysisCodeValueCollection values = Code.Values;

            var persisted = new List<AnalysisCodeValue>();
            foreach (AnalysisCodeValue v in values) persisted.Add(v);

            // Unlike ApplyValueRows, values are deleted at once with Delete, and nothing is
            // validated first.
            if (FReplaceExisting)
            {
                foreach (AnalysisCodeValue existing in persisted)
                {
                    if (!FileValues.Any(fv => string.Equals(fv, existing.Value, StringComparison.OrdinalIgnoreCase)))
                    {
                        existing.Delete();
                        ValuesDeleted++;
                    }
                }
            }

            foreach (string fileValue in FileValues)
            {
                // This checks the snapshot taken before deletion. Deleted values are never in the
                // file, so they cannot be counted as unchanged.
                if (persisted.Any(p => string.Equals(p.Value, fileValue, StringComparison.OrdinalIgnoreCase)))
                {
                    ValuesUnchanged++;
                    continue;
                }

                AnalysisCodeValue v = values.AddNew() as AnalysisCodeValue;
                v.Value = fileValue;
                v.AnalysisCodeDbKey = Code.AnalysisCodeDbKey;
                v.Update();
                ValuesAdded++;
            }
        }

        /// <summary>
        /// Creates a missing code with its values. Overtyping is switched on while the values are
        /// added and switched off again afterwards.
        /// </summary>
        private void CreateCodeWithValues(string Name, List<string> FileValues)
        {
            AnalysisCode c = AnalysisCodeFactory.Factory.CreateNew();
            c.Name = Name;
            // Codes created by the import do not accept new values on entry.
            c.AllowNewOnEntry = false;

            // The code is saved before its values are added, and each value takes
            // c.AnalysisCodeDbKey as read after that save. Overtype is on while the values are
            // added and off again before the final save.
            c.AllowOvertype = true;
            c.Update();

            foreach (string v in FileValues)
            {
                AnalysisCodeValue cv = c.Values.AddNew() as AnalysisCodeValue;
                cv.Value = v;
                cv.AnalysisCodeDbKey = c.AnalysisCodeDbKey;
                cv.Update();
            }

            c.AllowOvertype = false;
            c.Update();

            CodesCreated++;
            // This equals the number of values created because duplicates were already collapsed
            // when the file was grouped.
            ValuesAdded += FileValues.Count;
        }

        /// <summary>
        /// A single row of a single-code values import. <c>HasX</c> flags distinguish 'column absent' from
        /// &quot;column present with empty value&quot; so deliberate clearing works on re-import.
        /// </summary>
        public class ValueRow
        {
            public int Line;
            public string Value;
            public bool HasDescription;
            public string Description;
            public bool HasLinkedValue;
            public string LinkedValue;
            /// <summary>
            /// Null means the Is Default column was absent. False means it was present with No or
            /// empty.
            /// </summary>
            public bool? IsDefault;
        }

        /// <summary>
        /// Optional context for a single-code values import: the parent code, a check that a linked
        /// value exists on the parent, and a callback for every applied row.
        /// </summary>
        public class ValueImportContext
        {
            public AnalysisCode ParentCode;
            public System.Func<string, bool> ParentValueExists;
            public System.Action<AnalysisCodeValue, ValueRow> Applied;
        }

        /// <summary>Totals reported by <see cref="ApplyValueRows"/>.</summary>
        public class ValuesResult
        {
            public int Added;
            public int Deleted;
            public int Unchanged;
            public override string ToString() => $"{Added} added, {Deleted} deleted, {Unchanged} unchanged";
        }
    }
}
