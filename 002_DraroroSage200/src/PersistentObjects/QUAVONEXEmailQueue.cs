/*
 * Maps rows of the QUAVONEXEmailQueue table and provides a typed collection over them. Each row
 * holds an EmailObject string, a creation time and creator, optional processing time and
 * processor, and a Message string. Only Processed and ProcessedBy are declared nullable, so a row
 * can be written with those two left empty and completed later. All properties read and write
 * through protected Field members that the class never assigns, so those members must be set
 * before any property is used.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Draroro.Sage200 {
    [PersistentObject(TableName="QUAVONEXEmailQueue",Name="QUAVONEXEmailQueue")]
    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXEmailQueue : PersistentObject {
        public const string FIELD_TLTDEMAILQUEUE = "QUAVONEXEmailQueue";
        protected Field _QUAVONEXEmailQueue;
        public const string FIELD_EMAILOBJECT = "EmailObject";
        protected Field _EmailObject;
        public const string FIELD_CREATED = "Created";
        protected Field _Created;
        public const string FIELD_CREATEDBY = "CreatedBy";
        protected Field _CreatedBy;
        public const string FIELD_PROCESSED = "Processed";
        protected Field _Processed;
        public const string FIELD_PROCESSEDBY = "ProcessedBy";
        protected Field _ProcessedBy;
        public const string FIELD_MESSAGE = "Message";
        protected Field _Message;

        public PersistentQUAVONEXEmailQueue() {
        }

        public PersistentQUAVONEXEmailQueue(ConnectionData connectionData, System.Type metaDataType) : 
                base(connectionData, metaDataType) {
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXEmailQueueID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.DontAllowOverwrite, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=DbType.Int64, Precision=15, FormatMask="-9999.99")]
        public virtual Sage.Common.Data.DbKey QUAVONEXEmailQueue {
            get {
                return _QUAVONEXEmailQueue.GetDbKey();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String, Precision=16777215)]
        public virtual string EmailObject {
            get {
                return _EmailObject.GetString();
            }
            set {
                _EmailObject.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.DateTime)]
        public virtual System.DateTime Created {
            get {
                return _Created.GetDateTime();
            }
            set {
                _Created.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String)]
        public virtual string CreatedBy {
            get {
                return _CreatedBy.GetString();
            }
            set {
                _CreatedBy.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(IsNullable=true, DbType=DbType.DateTime)]
        public virtual System.DateTime Processed {
            get {
                return _Processed.GetDateTime();
            }
            set {
                _Processed.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(IsNullable=true, DbType=DbType.String)]
        public virtual string ProcessedBy {
            get {
                return _ProcessedBy.GetString();
            }
            set {
                _ProcessedBy.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String, Precision=1024)]
        public virtual string Message {
            get {
                return _Message.GetString();
            }
            set {
                _Message.Value = value;
            }
        }
    }

    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXEmailQueues : PersistentObjectCollection {
        public PersistentQUAVONEXEmailQueues() 
            : base() {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual new PersistentQUAVONEXEmailQueue this[int index] {
            get {
                return ((PersistentQUAVONEXEmailQueue)(base[index]));
            }
            set {
                base[index] = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                // The owner is created on first access as an empty queue entry and kept on the
                // query, so later reads return that same instance.
                if ((Query.Owner == null)) {
                    Query.Owner = new PersistentQUAVONEXEmailQueue();
                }
                return Query.Owner;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual PersistentQUAVONEXEmailQueue First {
            get {
                return ((PersistentQUAVONEXEmailQueue)(base.First));
            }
        }
    }
}
