// Stands in for Sage 200's analysis codes (Sage.Accounting.Common): codes with their values, and the mappings that put
// a code in a slot of a class of business object (FriendlyClassName, e.g. "SOP Document"), stored in the company's
// AnalysisCode, AnalysisCodeValue and AnalysisCodeMapping tables. Only what the add-on calls.
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "AnalysisCode")]
    public class PersistentAnalysisCode : BusinessObject
    {
        protected Field _AnalysisCode;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCode => _AnalysisCode.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    [PersistentObject(TableName = "AnalysisCodeValue")]
    public class PersistentAnalysisCodeValue : BusinessObject
    {
        protected Field _AnalysisCodeValue;
        protected Field _AnalysisCode;
        protected Field _Value;

        [MetaDataField(FieldPropertyName = "_AnalysisCodeValue", ColumnName = "AnalysisCodeValueID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeValue => _AnalysisCodeValue.GetDbKey();

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeDbKey { get { return _AnalysisCode.GetDbKey(); } set { _AnalysisCode.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Value { get { return _Value.GetString(); } set { _Value.Value = value; } }
    }

    [PersistentObject(TableName = "AnalysisCodeMapping")]
    public class PersistentAnalysisCodeMapping : BusinessObject
    {
        protected Field _AnalysisCodeMapping;
        protected Field _FriendlyClassName;
        protected Field _SlotIndex;
        protected Field _AnalysisCode;
        protected Field _AnalysisCodeObject;

        [MetaDataField(FieldPropertyName = "_AnalysisCodeMapping", ColumnName = "AnalysisCodeMappingID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AnalysisCodeMappingDbKey => _AnalysisCodeMapping.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string FriendlyClassName { get { return _FriendlyClassName.GetString(); } set { _FriendlyClassName.Value = value; } }

        [MetaDataField(DbType = DbType.Int32)]
        public virtual int SlotIndex { get { return _SlotIndex.GetInt32(); } set { _SlotIndex.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCode", ColumnName = "AnalysisCodeID", DbType = DbType.Int64, LinkedFieldName = "AnalysisCode")]
        public virtual DbKey AnalysisCodeDbKey { get { return _AnalysisCode.GetDbKey(); } set { _AnalysisCodeObject.Value = null; _AnalysisCode.Value = value; } }

        [MetaDataField(FieldPropertyName = "_AnalysisCodeObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "AnalysisCodeDbKey")]
        public virtual Common.AnalysisCode AnalysisCode => (Common.AnalysisCode)(_AnalysisCodeObject.IsNull ? _AnalysisCodeObject.ValueRaw = GetForeignObject(new Common.AnalysisCode(), AnalysisCodeDbKey) : _AnalysisCodeObject.Value);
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

    public class AnalysisCodeValue : PersistentAnalysisCodeValue { }

    public class AnalysisCodeValueCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AnalysisCodeValue());
        public new AnalysisCodeValue First => (AnalysisCodeValue)base.First;
    }

    public class AnalysisCodeMapping : PersistentAnalysisCodeMapping { }

    public class AnalysisCodeMappingCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AnalysisCodeMapping());

        /// <summary>The mappings of one class of business object, in slot order.</summary>
        internal static AnalysisCodeMappingCollection For(string friendlyClassName)
        {
            var mappings = new AnalysisCodeMappingCollection();
            mappings.Query.Filters.Add(new Filter("FriendlyClassName", friendlyClassName));
            mappings.Query.Sorts.Add(new Sort("SlotIndex", true));
            mappings.Find();
            return mappings;
        }
    }
}
