/*
 * Maps rows of the QUAVONEXAnalysisCodeInFilter table, each a string Value held under a parent
 * QUAVONEXAnalysisCodeFilter row, and provides a typed collection of such rows. The parent link is
 * kept twice: as the stored key in _QUAVONEXAnalysisCodeFilter, and as a transient cached object
 * in _QUAVONEXAnalysisCodeFilterObject. The two parent accessors keep these in step by clearing or
 * refilling one when the other changes. Each property reads and writes through a protected Field
 * that this class never assigns, and no accessor checks for null, so those fields must be set
 * before any property is used.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Draroro.Sage200 {
    /// <summary>
    /// The parent relationship joins on QUAVONEXAnalysisCodeFilterID in both tables, and its
    /// declared insert and delete operations tie these rows to their parent filter row, including
    /// cascade deletion.
    /// </summary>
    [PersistentObject(TableName="QUAVONEXAnalysisCodeInFilter",Name="QUAVONEXAnalysisCodeInFilter")]
    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    [ParentRelationship(ParentObject="QUAVONEXAnalysisCodeFilter", ParentKey="QUAVONEXAnalysisCodeFilterID", ChildKey="QUAVONEXAnalysisCodeFilterID", InsertOperation=InsertOperation.CreatesChild, DeleteOperation=DeleteOperation.CascadeDelete)]
    public class PersistentQUAVONEXAnalysisCodeInFilter : PersistentObject {
        public const string FIELD_TLTDANALYSISCODEINFILTER = "QUAVONEXAnalysisCodeInFilter";
        protected Field _QUAVONEXAnalysisCodeInFilter;
        public const string FIELD_TLTDANALYSISCODEFILTERDBKEY = "QUAVONEXAnalysisCodeFilterDbKey";
        protected Field _QUAVONEXAnalysisCodeFilter;
        public const string FIELD_TLTDANALYSISCODEFILTEROBJECT = "QUAVONEXAnalysisCodeFilter";
        /// <summary>
        /// Cache for the parent object; its metadata marks it transient with no column, so it is
        /// filled only on demand from the stored key.
        /// </summary>
        protected Field _QUAVONEXAnalysisCodeFilterObject;
        public const string FIELD_VALUE = "Value";
        protected Field _Value;

        public PersistentQUAVONEXAnalysisCodeInFilter() {
        }

        public PersistentQUAVONEXAnalysisCodeInFilter(ConnectionData connectionData, System.Type metaDataType) : 
                base(connectionData, metaDataType) {
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXAnalysisCodeInFilterID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.DontAllowOverwrite, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=DbType.Int64, Precision=11, FormatMask="-9999.99")]
        public virtual Sage.Common.Data.DbKey QUAVONEXAnalysisCodeInFilter {
            get {
                return _QUAVONEXAnalysisCodeInFilter.GetDbKey();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_QUAVONEXAnalysisCodeFilter", ColumnName="QUAVONEXAnalysisCodeFilterID", DbType=DbType.Int64, Precision=15, DefaultValue=0, FormatMask="-9999.99", LinkedFieldName="QUAVONEXAnalysisCodeFilter")]
        public virtual Sage.Common.Data.DbKey QUAVONEXAnalysisCodeFilterDbKey {
            get {
                return _QUAVONEXAnalysisCodeFilter.GetDbKey();
            }
            set {
                // Changing the key drops the cached parent so that the next read of
                // QUAVONEXAnalysisCodeFilter loads the row for the new key. For example, moving
                // from key 5 to 7 clears the cache, while assigning 5 again leaves it in place.
                if ((value != _QUAVONEXAnalysisCodeFilter.GetDbKey())) {
                    _QUAVONEXAnalysisCodeFilterObject.Value = null;
                }
                _QUAVONEXAnalysisCodeFilter.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_QUAVONEXAnalysisCodeFilterObject", DbType=DbType.Object, IsNullable=true, IsTransient=true, LinkedFieldName="QUAVONEXAnalysisCodeFilterDbKey")]
        public virtual PersistentQUAVONEXAnalysisCodeFilter QUAVONEXAnalysisCodeFilter {
            get {
                // The parent is loaded lazily: GetForeignObject is called with a fresh prototype
                // and the stored key only when nothing is cached. The result is stored through
                // ValueRaw, so later reads return it without another lookup.
                if (_QUAVONEXAnalysisCodeFilterObject.IsNull) {
                    _QUAVONEXAnalysisCodeFilterObject.ValueRaw = GetForeignObject(new PersistentQUAVONEXAnalysisCodeFilter(), _QUAVONEXAnalysisCodeFilter.GetDbKey());
                }
                return (PersistentQUAVONEXAnalysisCodeFilter)_QUAVONEXAnalysisCodeFilterObject.Value;
            }
            set {
                // The object is stored first because the non-null branch reads it back through the
                // getter to take its primary key. Writing _QUAVONEXAnalysisCodeFilter directly,
                // rather than through QUAVONEXAnalysisCodeFilterDbKey, avoids clearing the cache
                // that was just filled.
                _QUAVONEXAnalysisCodeFilterObject.Value = value;
                if ((value == null)) {
                    // Assigning null clears both the cached object and the stored key.
                    _QUAVONEXAnalysisCodeFilter.Value = null;
                    return;
                }
                _QUAVONEXAnalysisCodeFilter.Value = this.QUAVONEXAnalysisCodeFilter.PrimaryKey.Value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String)]
        public virtual string Value {
            get {
                return _Value.GetString();
            }
            set {
                _Value.Value = value;
            }
        }
    }

    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXAnalysisCodeInFilters : PersistentObjectCollection {
        public PersistentQUAVONEXAnalysisCodeInFilters() 
            : base() {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual new PersistentQUAVONEXAnalysisCodeInFilter this[int index] {
            get {
                return ((PersistentQUAVONEXAnalysisCodeInFilter)(base[index]));
            }
            set {
                base[index] = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                // The query owner is created on first access as an empty
                // PersistentQUAVONEXAnalysisCodeInFilter and stored on the query, so later reads
                // return that same instance.
                if ((Query.Owner == null)) {
                    Query.Owner = new PersistentQUAVONEXAnalysisCodeInFilter();
                }
                return Query.Owner;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual PersistentQUAVONEXAnalysisCodeInFilter First {
            get {
                return ((PersistentQUAVONEXAnalysisCodeInFilter)(base.First));
            }
        }
    }
}
