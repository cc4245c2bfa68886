// Stands in for Sage 200's company database: one SQLite file <Company>.db per company in the data folder
// (SAGE200_DATA, or Sage200Data beside the running exe). Tables and columns are made on first use from the
// [PersistentObject]/[MetaDataField] metadata of the classes that map them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Sage.Common.Data;
using Sage.Common.Expressions;
using Sage.ObjectStore.Builder;

namespace Sage.ObjectStore
{
    /// <summary>How one [MetaDataField] property (or an unmapped Field member) maps onto a column.</summary>
    internal class FieldMap
    {
        public string Name;              // property name (the FIELD_ constants)
        public List<string> Aliases = new List<string>();   // other properties mapped onto the same member
        public string Member;            // the Field member behind it
        public List<FieldInfo> Members = new List<FieldInfo>();
        public MetaDataFieldAttribute Meta;
        public string Table;             // table or alias
        public string Column;
        public DbType DbType;
        public bool Stored;
    }

    /// <summary>The metadata of one persistent class, read once by reflection.</summary>
    internal class ObjectMap
    {
        private static readonly ConcurrentDictionary<Type, ObjectMap> Maps = new ConcurrentDictionary<Type, ObjectMap>();

        public Type Type;
        public string Table;
        public List<FieldMap> Fields = new List<FieldMap>();
        public FieldMap Key;

        public static ObjectMap For(Type type) => Maps.GetOrAdd(type, Build);

        private static ObjectMap Build(Type type)
        {
            var attribute = (PersistentObjectAttribute)type.GetCustomAttributes(typeof(PersistentObjectAttribute), true).FirstOrDefault();
            ObjectMap map = new ObjectMap { Type = type, Table = attribute?.TableName ?? attribute?.Name ?? type.Name };
            var byMember = new Dictionary<string, FieldMap>();
            const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(PersistentObject); t = t.BaseType)
            {
                foreach (PropertyInfo property in t.GetProperties(Declared))
                {
                    var meta = (MetaDataFieldAttribute)property.GetCustomAttributes(typeof(MetaDataFieldAttribute), false).FirstOrDefault();
                    if (meta == null) continue;
                    string member = meta.FieldPropertyName ?? "_" + property.Name;
                    if (byMember.TryGetValue(member, out FieldMap mapped))
                    {
                        mapped.Aliases.Add(property.Name);
                        continue;
                    }
                    bool stored = !meta.IsTransient && meta.DbType != DbType.Object;
                    byMember[member] = new FieldMap
                    {
                        Name = property.Name, Member = member, Meta = meta, DbType = meta.DbType, Stored = stored,
                        Table = meta.TableName ?? map.Table, Column = meta.ColumnName ?? property.Name,
                    };
                }
            }
            for (Type t = type; t != null && t != typeof(PersistentObject); t = t.BaseType)
            {
                foreach (FieldInfo member in t.GetFields(Declared).Where(f => typeof(Field).IsAssignableFrom(f.FieldType)))
                {
                    if (!byMember.TryGetValue(member.Name, out FieldMap field))
                        byMember[member.Name] = field = new FieldMap { Name = member.Name.TrimStart('_'), Member = member.Name, DbType = DbType.Object, Table = map.Table, Column = member.Name };
                    field.Members.Add(member);
                }
            }
            map.Fields = byMember.Values.Where(f => f.Members.Count > 0).ToList();
            map.Key = map.Fields.FirstOrDefault(f => f.Meta != null && f.Meta.IsPrimaryKey);
            return map;
        }

        /// <summary>
        /// Finds a field by property, column or member name (or a column named name + "ID"); foreign objects resolve
        /// to the key field they stand on (their LinkedFieldName).
        /// </summary>
        public FieldMap Resolve(string name, bool storedOnly)
        {
            var candidates = new[]
            {
                Fields.FirstOrDefault(f => f.Name == name),
                Fields.FirstOrDefault(f => f.Aliases.Contains(name)),
                Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)),
                Fields.FirstOrDefault(f => f.Stored && string.Equals(f.Column, name, StringComparison.OrdinalIgnoreCase)),
                Fields.FirstOrDefault(f => f.Member == name),
                Fields.FirstOrDefault(f => f.Stored && string.Equals(f.Column, name + "ID", StringComparison.OrdinalIgnoreCase)),
            };
            foreach (FieldMap candidate in candidates.Where(c => c != null))
            {
                FieldMap field = candidate;
                for (int hop = 0; !field.Stored && field.Meta?.LinkedFieldName != null && hop < 3; hop++)
                    field = Fields.FirstOrDefault(f => f.Name == field.Meta.LinkedFieldName || f.Aliases.Contains(field.Meta.LinkedFieldName)) ?? field;
                if (field.Stored || !storedOnly) return field;
            }
            return null;
        }
    }

    /// <summary>The company database: connections, transactions, schema and SQL.</summary>
    internal static class CompanyStore
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
        private static readonly object SchemaLock = new object();
        private static readonly Dictionary<string, HashSet<string>> Columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        [ThreadStatic] private static SqliteConnection _connection;
        [ThreadStatic] private static SqliteTransaction _transaction;
        [ThreadStatic] private static int _depth;
        [ThreadStatic] private static bool _failed;

        /// <summary>The active company's file, set when Application connects to a company.</summary>
        public static string FilePath { get; set; }

        private static string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath)) throw new InvalidOperationException("No Sage 200 company is connected.");
                return "Data Source=" + FilePath + ";Version=3;Default Timeout=30";
            }
        }

        public static DbConnection CreateConnection() => new SqliteConnection(ConnectionString);

        private static SqliteConnection Connection
        {
            get
            {
                if (_connection != null && _connection.ConnectionString != ConnectionString && _transaction == null)
                {
                    _connection.Dispose();
                    _connection = null;
                }
                if (_connection == null)
                {
                    _connection = new SqliteConnection(ConnectionString);
                    _connection.Open();
                }
                return _connection;
            }
        }

        // ---- transactions ----

        public static void Begin()
        {
            if (_depth++ == 0)
            {
                _failed = false;
                _transaction = Connection.BeginTransaction();
            }
        }

        public static void End(bool commit)
        {
            if (!commit) _failed = true;
            if (--_depth > 0) return;
            SqliteTransaction transaction = _transaction;
            _transaction = null;
            if (_failed)
            {
                transaction.Rollback();
                lock (SchemaLock) Columns.Clear();
            }
            else
            {
                transaction.Commit();
            }
            transaction.Dispose();
        }

        // ---- commands ----

        private static SqliteCommand Command(string sql, IList<object> parameters)
        {
            SqliteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            for (int i = 0; i < (parameters?.Count ?? 0); i++)
                command.Parameters.Add(new SqliteParameter("@p" + i, ToDb(parameters[i])));
            return command;
        }

        public static int Execute(string sql, IList<object> parameters = null)
        {
            using (SqliteCommand command = Command(sql, parameters))
                return command.ExecuteNonQuery();
        }

        public static List<object[]> Rows(string sql, IList<object> parameters = null)
        {
            var rows = new List<object[]>();
            using (SqliteCommand command = Command(sql, parameters))
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        // ---- values ----

        public static object ToDb(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DbKey key: return key.IsNull ? (object)DBNull.Value : key.Value;
                case PersistentObject po: return po.PrimaryKey == null || po.PrimaryKey.IsNull ? (object)DBNull.Value : ToDb(po.PrimaryKey.Value);
                case Enum e: return Convert.ToInt64(e);
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case decimal m: return (double)m;
                case char c: return c.ToString();
                default: return value;
            }
        }

        public static object FromDb(object value, DbType type)
        {
            if (value == null || value is DBNull) return null;
            switch (type)
            {
                case DbType.Boolean: return value is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(value) != 0;
                case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.Int32: case DbType.Int64:
                case DbType.UInt16: case DbType.UInt32: case DbType.UInt64:
                    return value is string t && t.Length == 0 ? null : (object)Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case DbType.Decimal: case DbType.Currency: case DbType.Double: case DbType.Single: case DbType.VarNumeric:
                    return value is string u && u.Length == 0 ? null : (object)Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case DbType.Date: case DbType.DateTime: case DbType.DateTime2: case DbType.DateTimeOffset:
                    return ParseDate(value);
                case DbType.Guid: return value is Guid ? value : Guid.Parse(value.ToString());
                case DbType.Binary: case DbType.Object: return value;
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static DateTime ParseDate(object value)
        {
            if (value is DateTime d) return d;
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        private static string SqlType(DbType type)
        {
            switch (type)
            {
                case DbType.Boolean: case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.Int32: case DbType.Int64:
                case DbType.UInt16: case DbType.UInt32: case DbType.UInt64:
                    return "INTEGER";
                case DbType.Decimal: case DbType.Currency: case DbType.Double: case DbType.Single: case DbType.VarNumeric:
                    return "REAL";
                case DbType.Binary: return "BLOB";
                default: return "TEXT COLLATE NOCASE";
            }
        }

        private static string Q(string name) => "[" + name + "]";

        // ---- schema ----

        /// <summary>Alias (or table) name → real table, for the main table and every join.</summary>
        private static Dictionary<string, string> Tables(ObjectMap map, Joins joins)
        {
            var tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { [map.Table] = map.Table };
            foreach (Join join in joins?.All ?? Enumerable.Empty<Join>())
            {
                if (!tables.ContainsKey(join.LeftTable)) tables[join.LeftTable] = join.LeftTable;
                tables[join.RightName] = join.RightTable;
            }
            return tables;
        }

        private static void EnsureColumn(string table, string column, string definition, bool key = false)
        {
            string file = FilePath + "|" + table;
            lock (SchemaLock)
            {
                if (!Columns.TryGetValue(file, out HashSet<string> columns))
                {
                    columns = new HashSet<string>(Rows("PRAGMA table_info(" + Q(table) + ")").Select(r => (string)r[1]), StringComparer.OrdinalIgnoreCase);
                    Columns[file] = columns;
                }
                if (columns.Contains(column)) return;
                if (columns.Count == 0)
                    Execute("CREATE TABLE IF NOT EXISTS " + Q(table) + " (" + Q(column) + " " + (key ? "INTEGER PRIMARY KEY" : definition) + ")");
                else
                    Execute("ALTER TABLE " + Q(table) + " ADD COLUMN " + Q(column) + " " + definition);
                columns.Add(column);
            }
        }

        public static void EnsureSchema(ObjectMap map, Joins joins)
        {
            Dictionary<string, string> tables = Tables(map, joins);
            if (map.Key != null) EnsureColumn(map.Table, map.Key.Column, SqlType(map.Key.DbType), true);
            foreach (FieldMap field in map.Fields.Where(f => f.Stored))
                EnsureColumn(tables.TryGetValue(field.Table, out string real) ? real : field.Table, field.Column, SqlType(field.DbType));
            foreach (Join join in joins?.All ?? Enumerable.Empty<Join>())
            {
                EnsureColumn(tables[join.LeftTable], join.LeftColumn, "");
                EnsureColumn(join.RightTable, join.RightColumn, "");
            }
        }

        /// <summary>Columns that filters name as "Table.Column" are part of the schema too.</summary>
        private static void EnsureFilterColumns(Dictionary<string, string> tables, IEnumerable expressions)
        {
            foreach (object expression in expressions ?? new object[0])
            {
                if (expression is Filters group) EnsureFilterColumns(tables, group);
                string name = (expression as Filter)?.FieldName ?? (expression as InFilter)?.FieldName;
                int dot = name?.IndexOf('.') ?? -1;
                if (dot > 0) EnsureColumn(tables.TryGetValue(name.Substring(0, dot), out string real) ? real : name.Substring(0, dot), name.Substring(dot + 1), "");
            }
        }

        // ---- queries ----

        /// <summary>The fields a query selects: those of tables in its FROM clause.</summary>
        public static List<FieldMap> Selected(ObjectMap map, Joins joins)
        {
            Dictionary<string, string> tables = Tables(map, joins);
            return map.Fields.Where(f => f.Stored && tables.ContainsKey(f.Table)).ToList();
        }

        public static List<object[]> Select(ObjectMap map, Joins joins, Filters filters, Sorts sorts, int max, string filterText)
        {
            EnsureSchema(map, joins);
            EnsureFilterColumns(Tables(map, joins), filters);
            var parameters = new List<object>();
            var sql = new StringBuilder("SELECT ");
            sql.Append(string.Join(", ", Selected(map, joins).Select(f => Q(f.Table) + "." + Q(f.Column))));
            sql.Append(" FROM ").Append(Q(map.Table)).Append(" AS ").Append(Q(map.Table));
            AppendJoins(sql, map, joins);
            var where = new List<string>();
            if (filters != null && filters.Count > 0) where.Add(Condition(map, filters, parameters));
            if (!string.IsNullOrWhiteSpace(filterText)) where.Add("(" + FilterText(map, filterText) + ")");
            if (where.Count > 0) sql.Append(" WHERE ").Append(string.Join(" AND ", where));
            var order = (sorts?.Cast<Sort>() ?? Enumerable.Empty<Sort>()).Select(s => Column(map, s.FieldName) + (s.Ascending ? " ASC" : " DESC")).ToList();
            if (map.Key != null) order.Add(Q(map.Table) + "." + Q(map.Key.Column));
            if (order.Count > 0) sql.Append(" ORDER BY ").Append(string.Join(", ", order));
            if (max > 0) sql.Append(" LIMIT ").Append(max);
            return Rows(sql.ToString(), parameters);
        }

        /// <summary>Adds each join once one of its two sides is in the FROM clause (joins may be listed from either side).</summary>
        private static void AppendJoins(StringBuilder sql, ObjectMap map, Joins joins)
        {
            var placed = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { map.Table };
            var pending = (joins?.All ?? Enumerable.Empty<Join>()).ToList();
            while (pending.Count > 0)
            {
                Join join = pending.FirstOrDefault(j => placed.Contains(j.LeftTable) || placed.Contains(j.RightName));
                if (join == null) throw new InvalidOperationException("Join " + pending[0].LeftTable + " - " + pending[0].RightTable + " does not connect to " + map.Table + ".");
                pending.Remove(join);
                string type = join.Type == JoinType.LeftOuter ? " LEFT OUTER JOIN " : " INNER JOIN ";
                string on = Q(join.LeftTable) + "." + Q(join.LeftColumn) + " = " + Q(join.RightName) + "." + Q(join.RightColumn);
                if (placed.Contains(join.LeftTable) && !placed.Contains(join.RightName))
                {
                    sql.Append(type).Append(Q(join.RightTable)).Append(" AS ").Append(Q(join.RightName)).Append(" ON ").Append(on);
                    placed.Add(join.RightName);
                }
                else if (!placed.Contains(join.LeftTable))
                {
                    sql.Append(type).Append(Q(join.LeftTable)).Append(" AS ").Append(Q(join.LeftTable)).Append(" ON ").Append(on);
                    placed.Add(join.LeftTable);
                }
            }
        }

        /// <summary>A field name as SQL: "Table.Column" as given, else the mapped column of a property/column name.</summary>
        private static string Column(ObjectMap map, string name)
        {
            int dot = name.IndexOf('.');
            if (dot > 0) return Q(name.Substring(0, dot)) + "." + Q(name.Substring(dot + 1));
            FieldMap field = map.Resolve(name, true) ?? throw new ArgumentException("'" + name + "' is not a field of " + map.Type.Name + ".");
            return Q(field.Table) + "." + Q(field.Column);
        }

        private static string Condition(ObjectMap map, IExpression expression, List<object> parameters)
        {
            switch (expression)
            {
                case Filters group:
                    if (group.Count == 0) return "1=1";
                    string glue = group.LogicalOperator == LogicalOperator.Or ? " OR " : " AND ";
                    return "(" + string.Join(glue, group.Cast<IExpression>().Select(e => Condition(map, e, parameters))) + ")";
                case InFilter inFilter:
                    if (inFilter.Values.Count == 0) return inFilter.Operator == InOperator.NotIn ? "1=1" : "1=0";
                    var names = inFilter.Values.Select(v => { parameters.Add(v); return "@p" + (parameters.Count - 1); });
                    return Column(map, inFilter.FieldName) + (inFilter.Operator == InOperator.NotIn ? " NOT IN (" : " IN (") + string.Join(", ", names) + ")";
                case Filter filter:
                    string column = Column(map, filter.FieldName);
                    object value = ToDb(filter.Value);
                    bool nullKey = filter.Value is DbKey;
                    if (value is DBNull)
                    {
                        if (filter.Operator == FilterOperator.Equal) return nullKey ? "(" + column + " IS NULL OR " + column + " = 0)" : column + " IS NULL";
                        if (filter.Operator == FilterOperator.NotEqual) return nullKey ? "(" + column + " IS NOT NULL AND " + column + " <> 0)" : column + " IS NOT NULL";
                    }
                    parameters.Add(filter.Value);
                    return column + " " + Operator(filter.Operator) + " @p" + (parameters.Count - 1);
                default:
                    throw new NotSupportedException(expression?.GetType().Name);
            }
        }

        private static string Operator(FilterOperator op)
        {
            switch (op)
            {
                case FilterOperator.NotEqual: return "<>";
                case FilterOperator.LessThan: return "<";
                case FilterOperator.LessThanOrEqual: return "<=";
                case FilterOperator.GreaterThan: return ">";
                case FilterOperator.GreaterThanOrEqual: return ">=";
                case FilterOperator.Like: return "LIKE";
                case FilterOperator.NotLike: return "NOT LIKE";
                default: return "=";
            }
        }

        /// <summary>Turns the store's "this.[Field]" / "this.[Table].[Column]" references into columns.</summary>
        private static string FilterText(ObjectMap map, string text)
        {
            return Regex.Replace(text, @"this\.\[([^\]]+)\](?:\.\[([^\]]+)\])?", m =>
                m.Groups[2].Success ? Q(m.Groups[1].Value) + "." + Q(m.Groups[2].Value) : Column(map, m.Groups[1].Value));
        }

        // ---- writes ----

        public static long NextKey(ObjectMap map)
        {
            EnsureSchema(map, null);
            return Convert.ToInt64(Rows("SELECT COALESCE(MAX(" + Q(map.Key.Column) + "), 0) + 1 FROM " + Q(map.Table))[0][0]);
        }

        public static void Insert(ObjectMap map, List<FieldMap> columns, List<object> values)
        {
            EnsureSchema(map, null);
            Execute("INSERT INTO " + Q(map.Table) + " (" + string.Join(", ", columns.Select(c => Q(c.Column))) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", values);
        }

        public static void Update(ObjectMap map, List<FieldMap> columns, List<object> values, object key)
        {
            EnsureSchema(map, null);
            if (columns.Count == 0) return;
            values.Add(key);
            Execute("UPDATE " + Q(map.Table) + " SET " + string.Join(", ", columns.Select((c, i) => Q(c.Column) + " = @p" + i))
                + " WHERE " + Q(map.Key.Column) + " = @p" + columns.Count, values);
        }

        public static void DeleteWhere(string table, string column, object value)
        {
            if (Rows("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", new object[] { table }).Count == 0) return;
            Execute("DELETE FROM " + Q(table) + " WHERE " + Q(column) + " = @p0", new[] { value });
        }
    }
}
