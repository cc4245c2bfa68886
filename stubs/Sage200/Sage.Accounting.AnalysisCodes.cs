// Stands in for Sage 200's analysis codes (Sage.Accounting.Common): codes with their values, and the mappings that put
// a code in a slot of a class of business object (FriendlyClassName, e.g. "SOP Document"), stored in the company's
// AnalysisCode, AnalysisCodeValue and AnalysisCodeMapping tables. Only what the add-on calls.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    /// <summary>A record holding the values of the 20 analysis code slots of its class (the mappings' PropertyName AnalysisCode1..20).</summary>
    public abstract class AnalysisCodedBusinessObject : BusinessObject
    {
        protected Field _AnalysisCode1, _AnalysisCode2, _AnalysisCode3, _AnalysisCode4, _AnalysisCode5, _AnalysisCode6, _AnalysisCode7, _AnalysisCode8, _AnalysisCode9, _AnalysisCode10, _AnalysisCode11, _AnalysisCode12, _AnalysisCode13, _AnalysisCode14, _AnalysisCode15, _AnalysisCode16, _AnalysisCode17, _AnalysisCode18, _AnalysisCode19, _AnalysisCode20;

        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode1 { get { return _AnalysisCode1.GetString(); } set { _AnalysisCode1.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode2 { get { return _AnalysisCode2.GetString(); } set { _AnalysisCode2.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode3 { get { return _AnalysisCode3.GetString(); } set { _AnalysisCode3.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode4 { get { return _AnalysisCode4.GetString(); } set { _AnalysisCode4.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode5 { get { return _AnalysisCode5.GetString(); } set { _AnalysisCode5.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode6 { get { return _AnalysisCode6.GetString(); } set { _AnalysisCode6.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode7 { get { return _AnalysisCode7.GetString(); } set { _AnalysisCode7.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode8 { get { return _AnalysisCode8.GetString(); } set { _AnalysisCode8.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode9 { get { return _AnalysisCode9.GetString(); } set { _AnalysisCode9.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode10 { get { return _AnalysisCode10.GetString(); } set { _AnalysisCode10.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode11 { get { return _AnalysisCode11.GetString(); } set { _AnalysisCode11.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode12 { get { return _AnalysisCode12.GetString(); } set { _AnalysisCode12.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode13 { get { return _AnalysisCode13.GetString(); } set { _AnalysisCode13.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode14 { get { return _AnalysisCode14.GetString(); } set { _AnalysisCode14.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode15 { get { return _AnalysisCode15.GetString(); } set { _AnalysisCode15.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode16 { get { return _AnalysisCode16.GetString(); } set { _AnalysisCode16.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode17 { get { return _AnalysisCode17.GetString(); } set { _AnalysisCode17.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode18 { get { return _AnalysisCode18.GetString(); } set { _AnalysisCode18.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode19 { get { return _AnalysisCode19.GetString(); } set { _AnalysisCode19.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AnalysisCode20 { get { return _AnalysisCode20.GetString(); } set { _AnalysisCode20.Value = value; } }
    }

    [PersistentObject(TableName = "AnalysisCode")]
    public class PersistentAnalysisCode : BusinessObject
    {
        protected Field _AnalysisCode;
        protected Field _Name;
        protected Field _AllowNewOnEntry;
        protected Field _AllowOvertype;

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCode => _AnalysisCode.GetDbKey();

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeDbKey => _AnalysisCode.GetDbKey();

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool AllowNewOnEntry { get { return _AllowNewOnEntry.GetBoolean(); } set { _AllowNewOnEntry.Value = value; } }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool AllowOvertype { get { return _AllowOvertype.GetBoolean(); } set { _AllowOvertype.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    [PersistentObject(TableName = "AnalysisCodeValue")]
    public class PersistentAnalysisCodeValue : BusinessObject
    {
        protected Field _AnalysisCodeValue;
        protected Field _AnalysisCode;
        protected Field _Value;
        protected Field _IsDefault;

        [MetaDataField(FieldPropertyName = "_AnalysisCodeValue", ColumnName = "AnalysisCodeValueID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeValue => _AnalysisCodeValue.GetDbKey();

        [MetaDataField(FieldPropertyName = "_AnalysisCodeValue", ColumnName = "AnalysisCodeValueID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeValueDbKey => _AnalysisCodeValue.GetDbKey();

        [MetaDataField(FieldPropertyName = "_AnalysisCodeValue", ColumnName = "AnalysisCodeValueID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeValueKey => _AnalysisCodeValue.GetDbKey();

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeDbKey { get { return _AnalysisCode.GetDbKey(); } set { _AnalysisCode.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeKey => _AnalysisCode.GetDbKey();

        /// <summary>The value a new record of the code starts with.</summary>
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool IsDefault { get { return _IsDefault.GetBoolean(); } set { _IsDefault.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Value { get { return _Value.GetString(); } set { _Value.Value = value; } }
    }

    [PersistentObject(TableName = "AnalysisCodeMapping")]
    public class PersistentAnalysisCodeMapping : BusinessObject
    {
        protected Field _AnalysisCodeMapping;
        protected Field _FriendlyClassName;
        protected Field _SlotIndex;
        protected Field _PropertyName;
        protected Field _FriendlyPropertyName;
        protected Field _AnalysisCode;
        protected Field _AnalysisCodeObject;

        /// <summary>The property of the business object that holds the code's value (blank: the slot's TLGLAnalysis field).</summary>
        [MetaDataField(DbType = DbType.String)]
        public virtual string PropertyName { get { return _PropertyName.GetString(); } set { _PropertyName.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string FriendlyPropertyName { get { return _FriendlyPropertyName.GetString(); } set { _FriendlyPropertyName.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCodeMapping", ColumnName = "AnalysisCodeMappingID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeMappingDbKey => _AnalysisCodeMapping.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string FriendlyClassName { get { return _FriendlyClassName.GetString(); } set { _FriendlyClassName.Value = value; } }

        [MetaDataField(DbType = DbType.Int32)]
        public virtual int SlotIndex { get { return _SlotIndex.GetInt32(); } set { _SlotIndex.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", DbType = DbType.Int64, LinkedFieldName = "AnalysisCode")]
        public virtual DbKey AnalysisCodeDbKey { get { return _AnalysisCode.GetDbKey(); } set { _AnalysisCodeObject.Value = null; _AnalysisCode.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCodeObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "AnalysisCodeDbKey")]
        public virtual Common.AnalysisCode AnalysisCode
        {
            get { return (Common.AnalysisCode)(_AnalysisCodeObject.IsNull ? _AnalysisCodeObject.ValueRaw = GetForeignObject(new Common.AnalysisCode(), AnalysisCodeDbKey) : _AnalysisCodeObject.Value); }
            set { _AnalysisCode.Value = value?.AnalysisCodeDbKey; _AnalysisCodeObject.ValueRaw = value; }
        }
    }
}

namespace Sage.Accounting.Common
{
    public class AnalysisCode : PersistentAnalysisCode
    {
        /// <summary>The code's values.</summary>
        public AnalysisCodeValueCollection Values
        {
            get
            {
                var values = new AnalysisCodeValueCollection();
                values.Query.Filters.Add(new Filter("AnalysisCodeDbKey", AnalysisCode));
                values.Find();
                return values;
            }
        }
    }

    public class AnalysisCodeValue : PersistentAnalysisCodeValue
    {
        /// <summary>Refuses to delete a value that a mapped record of the company holds.</summary>
        public void ValidateDelete()
        {
            foreach (AnalysisCodeMapping mapping in AnalysisCodeMappingCollection.ForCode(AnalysisCodeDbKey))
            {
                string column = string.IsNullOrEmpty(mapping.PropertyName) ? "TLGLAnalysis" + mapping.SlotIndex : mapping.PropertyName;
                // This stub looks for the value in every table of the SQLite company file that has
                // the mapped column; Sage 200 itself keeps company data in a SQL Server database.
                foreach (object[] table in CompanyStore.Rows("SELECT name FROM sqlite_master WHERE type = 'table'"))
                {
                    bool has = CompanyStore.Rows("PRAGMA table_info([" + table[0] + "])").Exists(c => string.Equals((string)c[1], column, System.StringComparison.OrdinalIgnoreCase));
                    if (has && CompanyStore.Rows("SELECT 1 FROM [" + table[0] + "] WHERE [" + column + "] = @p0 LIMIT 1", new object[] { Value }).Count > 0)
                        throw new System.InvalidOperationException("The analysis code value '" + Value + "' is in use and cannot be deleted.");
                }
            }
        }
    }

    public class AnalysisCodeCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AnalysisCode());
        public new AnalysisCode First => (AnalysisCode)base.First;
    }

    /// <summary>A record with analysis codes: the mappings of its class, read and written by property name.</summary>
    public interface IAnalysisCodedEntity
    {
        AnalysisCodeMappingCollection AnalysisCodeMappings { get; }
    }

    public class AnalysisCodeValueCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AnalysisCodeValue());
        public new AnalysisCodeValue First => (AnalysisCodeValue)base.First;
    }

    public class AnalysisCodeMapping : PersistentAnalysisCodeMapping { }

    public class AnalysisCodeMappingCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AnalysisCodeMapping());

        // Callers ask for a class's slots by its full type name too: each class has one set, under its friendly name.
        private static readonly Dictionary<string, string> FriendlyClassNames = new Dictionary<string, string>
        {
            [typeof(SOP.SOPOrderReturn).FullName] = "SOP Document",
            [typeof(SOP.SOPOrder).FullName] = "SOP Document",
            [typeof(SOP.SOPReturn).FullName] = "SOP Document",
            [typeof(Stock.StockItem).FullName] = "Stock Item",
            [typeof(SalesLedger.Customer).FullName] = "Customer",
            [typeof(PurchaseLedger.Supplier).FullName] = "Supplier",
        };

        /// <summary>The mappings of one class of business object (by either name), in slot order; its 20 slots (AnalysisCode1..20, no code) are made on first use.</summary>
        internal static AnalysisCodeMappingCollection For(string friendlyClassName)
        {
            friendlyClassName = FriendlyClassNames.TryGetValue(friendlyClassName, out string friendly) ? friendly : friendlyClassName;
            var mappings = new AnalysisCodeMappingCollection();
            mappings.Query.Filters.Add(new Filter("FriendlyClassName", friendlyClassName));
            mappings.Query.Sorts.Add(new Sort("SlotIndex", true));
            mappings.Find();
            if (mappings.Count > 0) return mappings;
            for (int slot = 1; slot <= 20; slot++)
                new AnalysisCodeMapping { FriendlyClassName = friendlyClassName, SlotIndex = slot, PropertyName = "AnalysisCode" + slot }.Update();
            mappings.Find();
            return mappings;
        }

        internal static AnalysisCodeMappingCollection ForCode(DbKey code)
        {
            var mappings = new AnalysisCodeMappingCollection();
            mappings.Query.Filters.Add(new Filter("AnalysisCodeDbKey", code));
            mappings.Find();
            return mappings;
        }
    }
}

namespace Sage.Accounting.Common.Extensions
{
    /// <summary>Reads and writes an analysis value of a record by the name of the property (or field) holding it.</summary>
    public static class AnalysisCodedEntityExtensions
    {
        public static string GetAnalysisValueByPropertyName(this IAnalysisCodedEntity entity, string property) => (string)entity.GetType().GetProperty(property).GetValue(entity);

        public static void SetAnalysisValueByPropertyName(this IAnalysisCodedEntity entity, string property, string value) => entity.GetType().GetProperty(property).SetValue(entity, value);

        public static string GetAnalysisFieldValueByPropertyName(this IAnalysisCodedEntity entity, string property) => ((PersistentObject)entity).Fields[property]?.GetString();

        public static void SetAnalysisFieldValueByPropertyName(this IAnalysisCodedEntity entity, string property, string value) => ((PersistentObject)entity).Fields[property].Value = value;
    }
}

namespace Sage.Accounting.Common.Factories
{
    public class AnalysisCodeFactory
    {
        public static AnalysisCodeFactory Factory { get; } = new AnalysisCodeFactory();
        public AnalysisCode CreateNew() => new AnalysisCode();

        public AnalysisCode Fetch(DbKey key)
        {
            AnalysisCode code = new AnalysisCode();
            return code.Read(key) ? code : null;
        }
    }

    public class AnalysisCodeCollectionFactory
    {
        public static AnalysisCodeCollectionFactory Factory { get; } = new AnalysisCodeCollectionFactory();
        public AnalysisCodeCollection CreateNew() => new AnalysisCodeCollection();
    }

    public class AnalysisCodeValueFactory
    {
        public static AnalysisCodeValueFactory Factory { get; } = new AnalysisCodeValueFactory();
        public AnalysisCodeValue CreateNew() => new AnalysisCodeValue();
    }

    public class AnalysisCodeValueCollectionFactory
    {
        public static AnalysisCodeValueCollectionFactory Factory { get; } = new AnalysisCodeValueCollectionFactory();
        public AnalysisCodeValueCollection CreateNew() => new AnalysisCodeValueCollection();
    }

    public class AnalysisCodeMappingFactory
    {
        public static AnalysisCodeMappingFactory Factory { get; } = new AnalysisCodeMappingFactory();

        /// <summary>The mapping of a property of a class of business object; null when there is none.</summary>
        public AnalysisCodeMapping Fetch(string friendlyClassName, string propertyName) =>
            AnalysisCodeMappingCollection.For(friendlyClassName).Cast<AnalysisCodeMapping>().FirstOrDefault(m => m.PropertyName == propertyName);
    }

    public class AnalysisCodeMappingCollectionFactory
    {
        public static AnalysisCodeMappingCollectionFactory Factory { get; } = new AnalysisCodeMappingCollectionFactory();
        public AnalysisCodeMappingCollection CreateNew() => new AnalysisCodeMappingCollection();

        /// <summary>The mappings of a class of business object, in slot order.</summary>
        public AnalysisCodeMappingCollection FetchForClass(string friendlyClassName) => AnalysisCodeMappingCollection.For(friendlyClassName);
    }
}
