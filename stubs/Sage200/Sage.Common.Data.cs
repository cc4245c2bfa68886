// Stands in for Sage 200's Sage.Common.Data (Sage.Common.dll): DbKey and the filter operators, as the add-on calls them.
using System;

namespace Sage.Common.Data
{
    /// <summary>A record key. A key with no value (or 0, the unset default of key columns) is a null key and equals null.</summary>
    [Serializable]
    public class DbKey : IComparable
    {
        private readonly long? _value;

        public DbKey() { }
        public DbKey(long value) { _value = value; }
        public DbKey(long? value) { _value = value; }

        public bool IsNull => _value == null || _value == 0;

        public long Value => _value ?? 0;

        public long ToInt64(IFormatProvider provider) => Value;

        public static implicit operator long(DbKey key) => key == null ? 0 : key.Value;
        public static implicit operator DbKey(long value) => new DbKey(value);

        public static bool operator ==(DbKey a, DbKey b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNull, bNull = ReferenceEquals(b, null) || b.IsNull;
            return aNull || bNull ? aNull && bNull : a._value == b._value;
        }
        public static bool operator !=(DbKey a, DbKey b) => !(a == b);

        public override bool Equals(object obj) => obj is DbKey k ? this == k : obj is long l && !IsNull && l == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(object obj) => Value.CompareTo(obj is DbKey k ? k.Value : Convert.ToInt64(obj));
        public override string ToString() => IsNull ? string.Empty : Value.ToString();
    }

    public enum FilterOperator
    {
        Equal, EqualTo = Equal, NotEqual, NotEqualTo = NotEqual,
        LessThan, LessThanOrEqual, LessThanOrEqualTo = LessThanOrEqual,
        GreaterThan, GreaterThanOrEqual, GreaterThanOrEqualTo = GreaterThanOrEqual,
        Like, NotLike
    }

    public enum LogicalOperator { And, Or }
}
