/*
 * Maps rows of the QUAVONEXAnalysisCodeValueLink table, each pairing an AnalysisCodeValueKey with
 * a ParentAnalysisCodeValueKey and an ExtendedDescription string, and provides a typed collection
 * of those rows. The two keys are plain long columns: no relationship is declared and no object is
 * cached, so setting them neither loads nor checks the referenced rows. Every property reads and
 * writes through a protected Field that the class never assigns, so those fields must be populated
 * before use, since the accessors dereference them without checks.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Draroro.Sage200 {
    [PersistentObject(TableName="QUAVONEXAnalysisCodeValueLink",Name="QUAVONEXAnalysisCodeValueLink")]
    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXAnalysisCodeValueLink : PersistentObject {
        public const string FIELD_TLTDANALYSISCODEVALUELINK = "QUAVONEXAnalysisCodeValueLink";
        protected Field _QUAVONEXAnalysisCodeValueLink;
        public const string FIELD_ANALYSISCODEVALUEKEY = "AnalysisCodeValueKey";
        protected Field _AnalysisCodeValueKey;
        public const string FIELD_PARENTANALYSISCODEVALUEKEY = "ParentAnalysisCodeValueKey";
        protected Field _ParentAnalysisCodeValueKey;
        public const string FIELD_EXTENDEDDESCRIPTION = "ExtendedDescription";
        protected Field _ExtendedDescription;

        public PersistentQUAVONEXAnalysisCodeValueLink() {
        }

        public PersistentQUAVONEXAnalysisCodeValueLink(ConnectionData connectionData, System.Type metaDataType) : 
                base(connectionData, metaDataType) {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXAnalysisCodeValueLinkID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.DontAllowOverwrite, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=DbType.Int64, Precision=11)]
        public virtual Sage.Common.Data.DbKey QUAVONEXAnalysisCodeValueLink {
            get {
                return _QUAVONEXAnalysisCodeValueLink.GetDbKey();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="AnalysisCodeValueID", DbType=DbType.Int64, Precision=15, FormatMask="-9999.99")]
        public virtual long AnalysisCodeValueKey {
            get {
                return _AnalysisCodeValueKey.GetInt64();
            }
            set {
                _AnalysisCodeValueKey.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="ParentAnalysisCodeValueID", DbType=DbType.Int64, Precision=15, FormatMask="-9999.99")]
        public virtual long ParentAnalysisCodeValueKey {
            get {
                return _ParentAnalysisCodeValueKey.GetInt64();
            }
            set {
                _ParentAnalysisCodeValueKey.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String, Precision=255)]
        public virtual string ExtendedDescription {
            get {
                return _ExtendedDescription.GetString();
            }
            set {
                _ExtendedDescription.Value = value;
            }
        }
    }

    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXAnalysisCodeValueLinks : PersistentObjectCollection {
        public PersistentQUAVONEXAnalysisCodeValueLinks() 
            : base() {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual new PersistentQUAVONEXAnalysisCodeValueLink this[int index] {
            get {
                return ((PersistentQUAVONEXAnalysisCodeValueLink)(base[index]));
            }
            set {
                base[index] = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                // The owner is created lazily as an empty value link and stored on the query, so
                // each later read returns that same instance.
                if ((Query.Owner == null)) {
                    Query.Owner = new PersistentQUAVONEXAnalysisCodeValueLink();
                }
                return Query.Owner;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual PersistentQUAVONEXAnalysisCodeValueLink First {
            get {
                return ((PersistentQUAVONEXAnalysisCodeValueLink)(base.First));
            }
        }
    }
}
