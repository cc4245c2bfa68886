/*
 * Maps rows of the QUAVONEXAnalysisCodeLink table, each pairing an AnalysisCodeKey with a
 * ParentAnalysisCodeKey, and provides a typed collection of those rows. Both keys are plain long
 * columns with no declared relationship and no cached object, so nothing here checks that they
 * refer to existing rows or that a code is not its own parent. The properties go straight through
 * protected Field members that the class never assigns, so those members must be populated before
 * any property is read or written.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Draroro.Sage200 {
    [PersistentObject(TableName="QUAVONEXAnalysisCodeLink",Name="QUAVONEXAnalysisCodeLink")]
    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXAnalysisCodeLink : PersistentObject {
        public const string FIELD_TLTDANALYSISCODELINK = "QUAVONEXAnalysisCodeLink";
        protected Field _QUAVONEXAnalysisCodeLink;
        public const string FIELD_ANALYSISCODEKEY = "AnalysisCodeKey";
        protected Field _AnalysisCodeKey;
        public const string FIELD_PARENTANALYSISCODEKEY = "ParentAnalysisCodeKey";
        protected Field _ParentAnalysisCodeKey;

        public PersistentQUAVONEXAnalysisCodeLink() {
        }

        public PersistentQUAVONEXAnalysisCodeLink(ConnectionData connectionData, System.Type metaDataType) : 
                base(connectionData, metaDataType) {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXAnalysisCodeLinkID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.DontAllowOverwrite, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=DbType.Int64, Precision=11)]
        public virtual Sage.Common.Data.DbKey QUAVONEXAnalysisCodeLink {
            get {
                return _QUAVONEXAnalysisCodeLink.GetDbKey();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="AnalysisCodeID", DbType=DbType.Int64, Precision=15, FormatMask="-9999.99")]
        public virtual long AnalysisCodeKey {
            get {
                return _AnalysisCodeKey.GetInt64();
            }
            set {
                _AnalysisCodeKey.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="ParentAnalysisCodeID", DbType=DbType.Int64, Precision=15, FormatMask="-9999.99")]
        public virtual long ParentAnalysisCodeKey {
            get {
                return _ParentAnalysisCodeKey.GetInt64();
            }
            set {
                _ParentAnalysisCodeKey.Value = value;
            }
        }
    }

    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXAnalysisCodeLinks : PersistentObjectCollection {
        public PersistentQUAVONEXAnalysisCodeLinks() 
            : base() {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual new PersistentQUAVONEXAnalysisCodeLink this[int index] {
            get {
                return ((PersistentQUAVONEXAnalysisCodeLink)(base[index]));
            }
            set {
                base[index] = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                // The owner is created once, on first access, as an empty link; it is kept on the
                // query so later reads reuse it.
                if ((Query.Owner == null)) {
                    Query.Owner = new PersistentQUAVONEXAnalysisCodeLink();
                }
                return Query.Owner;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual PersistentQUAVONEXAnalysisCodeLink First {
            get {
                return ((PersistentQUAVONEXAnalysisCodeLink)(base.First));
            }
        }
    }
}
