// Stands in for Sage 200's Sage.ObjectStore: persistent objects, their collections and queries, stored in the
// company's SQLite file (see CompanyStore.cs). Written from how the add-on calls it; plain behaviour only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Sage.Common.Data;
using Sage.Common.Expressions;

namespace Sage.ObjectStore
{
    /// <summary>Serialisation data handed to the second constructor of generated classes; the stand-in needs none.</summary>
    [Serializable]
    public class ConnectionData { }

    /// <summary>Creates a new (closed) connection to the active company's database.</summary>
    public static class DbConnectionFactory
    {
        public static DbConnection CreateNew() => CompanyStore.CreateConnection();
    }

    /// <summary>One value of a persistent object. Created by <see cref="PersistentObject"/> for every Field member.</summary>
    public class Field
    {
        private object _value;

        internal Field(FieldMap map)
        {
            Map = map;
            _value = map.Meta?.DefaultValue ?? (map.Stored && !map.Meta.IsNullable && !map.Meta.IsPrimaryKey ? Default(map.DbType) : null);
        }

        /// <summary>The value a NOT NULL column starts with when its metadata gives none (as SQL Server's defaults do).</summary>
        private static object Default(DbType type)
        {
            switch (type)
            {
                case DbType.Boolean: return false;
                case DbType.String: case DbType.AnsiString: case DbType.StringFixedLength: case DbType.AnsiStringFixedLength: return string.Empty;
                case DbType.Byte: case DbType.Int16: case DbType.Int32: case DbType.Int64: case DbType.Decimal: case DbType.Double: case DbType.Currency: return 0;
                default: return null;
            }
        }

        internal FieldMap Map { get; }
        public string Name => Map.Name;
        public bool IsDirty { get; set; }

        /// <summary>The value; setting it marks the field changed.</summary>
        public object Value
        {
            get { return _value; }
            set { _value = Normalise(value); IsDirty = true; }
        }

        /// <summary>The value, set without marking the field changed (used for cached foreign objects).</summary>
        public object ValueRaw
        {
            get { return _value; }
            set { _value = Normalise(value); }
        }

        public bool IsNull => _value == null || _value is DBNull;

        /// <summary>The value as the database holds it.</summary>
        public object DbValue => CompanyStore.ToDb(_value);

        internal void Load(object value) { _value = value; IsDirty = false; }

        private object Normalise(object value)
        {
            if (Map.DbType == DbType.Object) return value;
            if (value is DbKey key) return key.IsNull ? null : (object)key.Value;
            if (value is PersistentObject po) return po.PrimaryKey == null || po.PrimaryKey.IsNull ? null : po.PrimaryKey.Value;
            return value is DBNull ? null : value;
        }

        public DbKey GetDbKey() => IsNull ? new DbKey() : new DbKey(Convert.ToInt64(_value));
        public string GetString() => IsNull ? string.Empty : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
        public decimal GetDecimal() => IsNull ? 0m : Convert.ToDecimal(_value);
        public short GetInt16() => IsNull ? (short)0 : Convert.ToInt16(_value);
        public int GetInt32() => IsNull ? 0 : Convert.ToInt32(_value);
        public long GetInt64() => IsNull ? 0L : Convert.ToInt64(_value);
        public long GetLong() => GetInt64();
        public bool GetBoolean() => !IsNull && (_value is bool b ? b : _value is string s ? s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(_value) != 0);
        public DateTime GetDateTime() => IsNull ? DateTime.MinValue : _value is DateTime d ? d : CompanyStore.ParseDate(_value);

        public override string ToString() => GetString();
    }

    /// <summary>The fields of a persistent object, by field (property) or column name.</summary>
    public class FieldCollection : IEnumerable
    {
        private readonly PersistentObject _owner;
        internal FieldCollection(PersistentObject owner) { _owner = owner; }

        public Field this[string name]
        {
            get
            {
                FieldMap map = _owner.Map.Resolve(name, false);
                return map == null ? null : _owner.FieldFor(map);
            }
        }

        public int Count => _owner.Map.Fields.Count;
        public IEnumerator GetEnumerator() => _owner.Map.Fields.Select(_owner.FieldFor).GetEnumerator();
    }

    /// <summary>Base of every object the store holds or lists.</summary>
    [Serializable]
    public class MetaDataObject { }

    /// <summary>A record of a table (or a row of a view over several), mapped by [PersistentObject]/[MetaDataField].</summary>
    public class PersistentObject : MetaDataObject
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        private bool _markedDirty;

        public PersistentObject()
        {
            Map = ObjectMap.For(GetType());
            foreach (FieldMap map in Map.Fields)
            {
                Field field = new Field(map);
                _fields[map.Member] = field;
                foreach (FieldInfo member in map.Members)
                    member.SetValue(this, field);
            }
        }

        public PersistentObject(ConnectionData connectionData, Type metaDataType) : this() { }

        internal ObjectMap Map { get; }
        internal Field FieldFor(FieldMap map) => _fields[map.Member];

        public Field PrimaryKey => Map.Key == null ? null : FieldFor(Map.Key);
        public FieldCollection Fields => new FieldCollection(this);

        public virtual bool IsDirty
        {
            get { return _markedDirty || _fields.Values.Any(f => f.IsDirty && f.Map.Stored); }
            set { _markedDirty = value; if (!value) foreach (Field f in _fields.Values) f.IsDirty = false; }
        }

        /// <summary>Reads the record with this key; false (fields unchanged) when there is none.</summary>
        public virtual bool Read(DbKey key)
        {
            if (key == null || Map.Key == null) return false;
            List<object[]> rows = CompanyStore.Select(Map, null, new Filters { new Filter(Map.Key.Name, key) }, null, 1, null);
            if (rows.Count == 0) return false;
            Load(rows[0], CompanyStore.Selected(Map, null));
            return true;
        }

        /// <summary>Reads this record again.</summary>
        public virtual bool Read() => Read(PrimaryKey?.GetDbKey());

        internal void Load(object[] row, List<FieldMap> columns)
        {
            foreach (Field field in _fields.Values)
                if (!field.Map.Stored) field.Load(null);
            for (int i = 0; i < columns.Count; i++)
                FieldFor(columns[i]).Load(CompanyStore.FromDb(row[i], columns[i].DbType));
            _markedDirty = false;
        }

        /// <summary>Saves the record: inserts it (with a new key) when its key is null, else updates its changed fields.</summary>
        public virtual void Update()
        {
            if (Map.Key == null) throw new InvalidOperationException(Map.Type.Name + " is a read-only view.");
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                List<FieldMap> columns = Map.Fields.Where(f => f.Stored && f.Table == Map.Table).ToList();
                if (PrimaryKey.GetDbKey().IsNull)
                {
                    PrimaryKey.ValueRaw = CompanyStore.NextKey(Map);
                    CompanyStore.Insert(Map, columns, columns.Select(c => FieldFor(c).Value).ToList());
                }
                else
                {
                    // Only the fields changed are written: another copy of the record may have saved the others.
                    columns = columns.Where(c => c != Map.Key && FieldFor(c).IsDirty).ToList();
                    CompanyStore.Update(Map, columns, columns.Select(c => FieldFor(c).Value).ToList(), PrimaryKey.Value);
                }
                transaction.Commit();
            }
            IsDirty = false;
        }

        /// <summary>Deletes the record, and the children its [ChildRelationship]s cascade to.</summary>
        public virtual void Delete()
        {
            if (Map.Key == null) throw new InvalidOperationException(Map.Type.Name + " is a read-only view.");
            if (PrimaryKey.GetDbKey().IsNull) return;
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (var child in Map.Type.GetCustomAttributes(typeof(Builder.ChildRelationshipAttribute), true).Cast<Builder.ChildRelationshipAttribute>())
                {
                    if (child.DeleteOperation != Builder.DeleteOperation.CascadeAll && child.DeleteOperation != Builder.DeleteOperation.CascadeDelete) continue;
                    FieldMap parentKey = Map.Resolve(child.ParentKey, true) ?? Map.Key;
                    CompanyStore.DeleteWhere(child.ChildObject, child.ChildKey, FieldFor(parentKey).Value);
                }
                CompanyStore.DeleteWhere(Map.Table, Map.Key.Column, PrimaryKey.Value);
                transaction.Commit();
            }
        }

        /// <summary>The foreign object with this key (read into <paramref name="foreignObject"/>), or null when the key is null or not found.</summary>
        protected PersistentObject GetForeignObject(PersistentObject foreignObject, DbKey key)
        {
            return key != null && foreignObject.Read(key) ? foreignObject : null;
        }

        /// <summary>The foreign objects whose <paramref name="foreignField"/> holds this object's <paramref name="localField"/>.</summary>
        protected PersistentObjectCollection GetForeignObjects(PersistentObjectCollection foreignObjects, string foreignField, string localField)
        {
            FieldMap local = Map.Resolve(localField, true) ?? Map.Key;
            Field value = FieldFor(local);
            if (value.IsNull) { foreignObjects.Searched = true; return foreignObjects; }
            foreignObjects.Query.Filters.Add(new Filter(foreignField, value.Value));
            foreignObjects.Find();
            return foreignObjects;
        }
    }

    /// <summary>A list of objects the store lists (not necessarily persistent).</summary>
    public class MetaDataObjectCollection : IEnumerable
    {
        internal readonly List<MetaDataObject> Items = new List<MetaDataObject>();

        protected IList InnerList => Items;

        /// <summary>Lets a collection fill itself on first use (see PersistentObjectCollection).</summary>
        internal virtual void SearchIfNew() { }

        public virtual int Count { get { SearchIfNew(); return Items.Count; } }
        public bool IsEmpty => Items.Count == 0;
        public MetaDataObject this[int index] { get { SearchIfNew(); return Items[index]; } set { Items[index] = value; } }
        public MetaDataObject First { get { SearchIfNew(); return Items.Count == 0 ? null : Items[0]; } }

        public virtual void Add(MetaDataObject item) => Items.Add(item);
        public virtual void Remove(MetaDataObject item) => Items.Remove(item);
        public bool Contains(MetaDataObject item) => Items.Contains(item);
        public int IndexOf(MetaDataObject item) => Items.IndexOf(item);
        public virtual void Clear() => Items.Clear();
        public IEnumerator GetEnumerator() { SearchIfNew(); return Items.GetEnumerator(); }
        public void Dispose() { }
    }

    /// <summary>What every persistent object collection is.</summary>
    public interface IPersistentObjectCollection : IEnumerable { }

    /// <summary>A list of persistent objects filled by <see cref="Find"/> from its <see cref="Query"/>.</summary>
    public class PersistentObjectCollection : MetaDataObjectCollection, IPersistentObjectCollection
    {
        private Query _query;

        public Query Query => _query ?? (_query = new Query { Collection = this });

        /// <summary>An object of the type listed; derived collections create it on first use.</summary>
        public virtual PersistentObject Owner => Query.Owner;

        public new PersistentObject this[int index] { get { return (PersistentObject)base[index]; } set { Items[index] = value; } }

        /// <summary>Whether the collection has been searched (or filled or emptied by its user) since it was made.</summary>
        internal bool Searched;

        /// <summary>As Sage's collections do, one never searched nor filled searches its query when first used.</summary>
        internal override void SearchIfNew()
        {
            if (!Searched && Items.Count == 0 && Owner != null) Find();
        }
        public new PersistentObject First => (PersistentObject)base.First;

        internal virtual Joins QueryJoins => Query.Joins;

        private readonly List<PersistentObject> _cleared = new List<PersistentObject>();

        /// <summary>Empties the collection; the next <see cref="Update"/> deletes what it held.</summary>
        public override void Clear()
        {
            foreach (MetaDataObject item in Items) _cleared.Add((PersistentObject)item);
            Searched = true;
            base.Clear();
        }

        /// <summary>Takes the object out of the collection; the next <see cref="Update"/> deletes it.</summary>
        public override void Remove(MetaDataObject item)
        {
            if (item is PersistentObject persistent) _cleared.Add(persistent);
            base.Remove(item);
        }

        /// <summary>Adds a new (unsaved) object of the type listed.</summary>
        public virtual PersistentObject AddNew()
        {
            PersistentObject item = (PersistentObject)Activator.CreateInstance(Owner.GetType());
            Items.Add(item);
            return item;
        }

        /// <summary>Whether something was cleared or an object held has changes not yet saved.</summary>
        public bool IsDirty => _cleared.Count > 0 || Items.Cast<PersistentObject>().Any(i => i.IsDirty);

        /// <summary>Deletes what was cleared and saves what the collection holds.</summary>
        public virtual void Update()
        {
            foreach (PersistentObject item in _cleared) item.Delete();
            _cleared.Clear();
            foreach (PersistentObject item in Items) item.Update();
        }

        /// <summary>Fills the collection with the objects that <paramref name="query"/> selects.</summary>
        public virtual void Find(Query query)
        {
            foreach (IExpression filter in query.Filters) Query.Filters.Add(filter);
            foreach (Sort sort in query.Sorts) Query.Sorts.Add(sort);
            foreach (Join join in query.Joins) Query.Joins.Add(join);
            Query.Max = query.Max;
            Query.FilterText = query.FilterText;
            Find();
        }

        /// <summary>Fills the collection with the objects the query selects.</summary>
        public virtual void Find()
        {
            Searched = true;
            PersistentObject owner = Owner ?? throw new InvalidOperationException(GetType().Name + " has no Owner.");
            Joins joins = QueryJoins;
            foreach (Join join in joins?.All ?? Enumerable.Empty<Join>()) join.ToTables(owner.Map);
            Items.Clear();
            List<FieldMap> columns = CompanyStore.Selected(owner.Map, joins);
            foreach (object[] row in CompanyStore.Select(owner.Map, joins, Query.Filters, Query.Sorts, Query.Max, Query.FilterText))
            {
                PersistentObject item = (PersistentObject)Activator.CreateInstance(owner.GetType());
                item.Load(row, columns);
                Items.Add(item);
            }
        }
    }

    /// <summary>What a collection's Find selects.</summary>
    public class Query
    {
        internal PersistentObjectCollection Collection;

        public PersistentObject Owner { get; set; }
        public Filters Filters { get; } = new Filters();
        public Sorts Sorts { get; } = new Sorts();
        public Joins Joins { get; set; } = new Joins();
        /// <summary>The most rows to return; 0 for all.</summary>
        public int Max { get; set; }
        public AllowPagingType AllowPaging { get; set; }
        /// <summary>An extra condition in the store's text form, e.g. "this.[Field] = 1" or "this.[Table].[Column] = 'x'".</summary>
        public string FilterText { get; set; }

        public void Find() => Collection?.Find();
    }

    public enum AllowPagingType { Allow, Off, Disallow, NotForQuery }

    /// <summary>A group of conditions joined by <see cref="LogicalOperator"/> (And unless set).</summary>
    public class Filters : IExpression, IEnumerable
    {
        private readonly List<IExpression> _items = new List<IExpression>();

        public LogicalOperator LogicalOperator { get; set; } = LogicalOperator.And;
        public int Count => _items.Count;
        public IExpression this[int index] => _items[index];

        public void Add(IExpression expression) => _items.Add(expression);
        public void Remove(IExpression expression) => _items.Remove(expression);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>Field (a property or column name, or "Table.Column") compared with a value; a null value means IS NULL.</summary>
    public class Filter : IExpression
    {
        public Filter(string fieldName, object value) : this(fieldName, FilterOperator.Equal, value) { }

        public Filter(string fieldName, FilterOperator filterOperator, object value)
        {
            FieldName = fieldName;
            Operator = filterOperator;
            Value = value;
        }

        public string FieldName { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public bool BoundParameter { get; set; } = true;
    }

    /// <summary>Field IN (or NOT IN) a list of values.</summary>
    public class InFilter : IExpression
    {
        public string FieldName { get; private set; }
        public InOperator Operator { get; private set; }
        public IList<object> Values { get; private set; }

        public static InFilter CreateNew(string fieldName, InOperator inOperator, IEnumerable values)
        {
            return new InFilter { FieldName = fieldName, Operator = inOperator, Values = values.Cast<object>().ToList() };
        }
    }

    public class Sort
    {
        public Sort(string fieldName, bool ascending)
        {
            FieldName = fieldName;
            Ascending = ascending;
        }

        public string FieldName { get; set; }
        public bool Ascending { get; set; }
    }

    public class Sorts : IEnumerable
    {
        private readonly List<Sort> _items = new List<Sort>();
        public int Count => _items.Count;
        public void Add(Sort sort) => _items.Add(sort);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public enum JoinType { Inner, LeftOuter }

    /// <summary>LeftTable.LeftColumn = RightTable.RightColumn; the right table is known by RightTableAlias when one is given.</summary>
    public class Join
    {
        public Join(string leftTable, string rightTable, string leftColumn, string rightColumn)
        {
            LeftTable = leftTable;
            RightTable = rightTable;
            LeftColumn = leftColumn;
            RightColumn = rightColumn;
        }

        public string LeftTable { get; set; }
        public string RightTable { get; set; }
        public string LeftColumn { get; set; }
        public string RightColumn { get; set; }
        public string RightTableAlias { get; set; }
        public JoinType Type { get; set; } = JoinType.Inner;

        internal string RightName => string.IsNullOrEmpty(RightTableAlias) ? RightTable : RightTableAlias;

        /// <summary>
        /// A join to a persistent class (name, class's full name, field of the object joined from, field of the class), as
        /// Sage's join to another class is written, put in table terms: the class's table under the name, on the fields' columns.
        /// </summary>
        internal void ToTables(ObjectMap owner)
        {
            Type type = RightTable.Contains(".") ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(RightTable)).FirstOrDefault(t => t != null) : null;
            if (type == null || !typeof(PersistentObject).IsAssignableFrom(type)) return;
            ObjectMap joined = ObjectMap.For(type);
            FieldMap from = owner.Resolve(LeftColumn, true);
            RightTableAlias = LeftTable;
            RightTable = joined.Table;
            LeftTable = from.Table;
            LeftColumn = from.Column;
            RightColumn = (joined.Resolve(RightColumn, true) ?? joined.Key).Column; // XDbKey of class X: its key
        }
    }

    public class Joins : IEnumerable
    {
        private readonly List<Join> _items = new List<Join>();
        public int Count => _items.Count;
        public Join this[int index] => _items[index];
        public void Add(Join join) => _items.Add(join);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
        internal IEnumerable<Join> All => _items;
    }

    /// <summary>
    /// A unit of work: one SQLite transaction per thread. Nested transactions join the outer one; only the outermost
    /// Commit writes, and disposing any level without Commit rolls the whole transaction back.
    /// </summary>
    public class PersistentObjectTransaction : IDisposable
    {
        private bool _done;

        public PersistentObjectTransaction() { CompanyStore.Begin(); }

        public void Commit()
        {
            if (_done) return;
            _done = true;
            CompanyStore.End(true);
        }

        public void Rollback()
        {
            if (_done) return;
            _done = true;
            CompanyStore.End(false);
        }

        public void Dispose() => Rollback();
    }
}
