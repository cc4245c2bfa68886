/*
 * Maps the QUAVONEXJobBagItem table: each row belongs to one job bag through QUAVONEXJobBagID and
 * carries a sequence number, an assembly file name, a class name, a parameter string and an
 * enabled flag. The bag link is kept twice, as the raw key in _QUAVONEXJobBag and as a cached bag
 * object in the transient _QUAVONEXJobBagObject. The two setters keep these in step: changing the
 * key drops the cached object, and assigning an object copies its primary key. The bag object is
 * loaded from the key on first read.
 */
using System;
using System.ComponentModel;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.PersistentObjects;
using Sage.Accounting.Common.Forms;
using Sage.Common.Data;

namespace Draroro.Sage200
{
    /// <summary>
    /// Mirrors the bag's ChildRelationship from the child side, with the same key columns and
    /// cascade settings.
    /// </summary>
    [PersistentObject(TableName = "QUAVONEXJobBagItem", Name = "QUAVONEXJobBagItem")]
    [System.Runtime.Serialization.DataContractAttribute (IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    [ParentRelationship(
        ParentObject = "QUAVONEXJobBag",
        ParentKey = "QUAVONEXJobBagID",
        ChildKey = "QUAVONEXJobBagID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll)]
    public class PersistentQUAVONEXJobBagItem : PersistentObject
    {
        #region Metadata
        public const String FIELD_TLTDJOBBAGITEM = "QUAVONEXJobBagItem";
        protected Field    _QUAVONEXJobBagItem;
        /// <summary>
        /// Item primary key, read-only and unique, exposed by a getter alone.
        /// </summary>
        [MetaDataField(
            ColumnName = "QUAVONEXJobBagItemID"
            ,IsReadOnly = true
            ,AllowOverwrite = AllowOverwriteType.AdminOnly
            ,IsPrimaryKey = true
            ,IsIndexed = true
            ,IsUnique = true
            ,DbType = System.Data.DbType.Int64
                        ,Precision = 11
                        ,FormatMask = "-9999.99"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey QUAVONEXJobBagItem
        {
            get
            {
                return _QUAVONEXJobBagItem.GetDbKey() ;
            }
        }
        /// <summary>
        /// The constant's text is the property name QUAVONEXJobBagDbKey, whereas the backing field
        /// is _QUAVONEXJobBag and the column QUAVONEXJobBagID.
        /// </summary>
        public const String FIELD_TLTDJOBBAGDBKEY = "QUAVONEXJobBagDbKey";
        protected Field    _QUAVONEXJobBag;
        /// <summary>
        /// Foreign key to the bag, declared with default 0; LinkedFieldName pairs it with the
        /// QUAVONEXJobBag object property whose cache the setter below clears.
        /// </summary>
        [MetaDataField(
            FieldPropertyName = "_QUAVONEXJobBag"
            ,ColumnName = "QUAVONEXJobBagID"
            ,DbType = System.Data.DbType.Int64
                        ,Precision=15
                        ,DefaultValue=0
                        ,FormatMask="-9999.99"
                        ,LinkedFieldName="QUAVONEXJobBag"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual DbKey QUAVONEXJobBagDbKey
        {
            get
            {
                return _QUAVONEXJobBag.GetDbKey() ;
            }
            set
            {
                // If the new key differs from the stored one, say 7 replacing 5, the cached bag
                // for row 5 is dropped so the next read of QUAVONEXJobBag loads row 7 instead of
                // returning the old bag.
                if( value != _QUAVONEXJobBag.GetDbKey() )
                {
                    _QUAVONEXJobBagObject.Value = null ;
                }
                _QUAVONEXJobBag.Value = value ;
            }
        }
        public const String FIELD_TLTDJOBBAGOBJECT = "QUAVONEXJobBag";
        protected Sage.ObjectStore.Field                   _QUAVONEXJobBagObject;
        [MetaDataField(
            FieldPropertyName = "_QUAVONEXJobBagObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        ,LinkedFieldName = "QUAVONEXJobBagDbKey"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXJobBag QUAVONEXJobBag
        {
            get
            {
                if( _QUAVONEXJobBagObject.IsNull )
                {
                    // Loads the bag whose primary key equals the stored QUAVONEXJobBagID into the
                    // blank instance passed in, and caches it for later reads.
                    _QUAVONEXJobBagObject.ValueRaw = GetForeignObject(new PersistentQUAVONEXJobBag(), _QUAVONEXJobBag.GetDbKey()) ;
                }
                return (PersistentQUAVONEXJobBag)_QUAVONEXJobBagObject.Value ;
            }
            set
            {
                // The object is stored first so that the getter used further down returns this bag
                // instead of loading one from the old key.
                _QUAVONEXJobBagObject.Value = value ;
                // Null detaches the item: the key is cleared too, and the return skips reading a
                // primary key from null.
                if( value == null )
                {
                    _QUAVONEXJobBag.Value = null ;
                    return ;
                }
                // Copies the bag's primary key into the key column, which, unlike the transient
                // object field, is persisted.
                _QUAVONEXJobBag.Value = this.QUAVONEXJobBag.PrimaryKey.Value ;
            }
        }
        public const String FIELD_SEQUENCE = "Sequence";
        protected Field    _Sequence;
        /// <summary>
        /// Int32 with default 0; the class stores any number given, so duplicate or negative
        /// sequences are not rejected here.
        /// </summary>
        [MetaDataField(
            DbType = System.Data.DbType.Int32
                        ,Precision=15
                        ,DefaultValue=0
                        ,FormatMask="-9999.99"
                        )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int Sequence
        {
            get
            {
                return _Sequence.GetInt32() ;
            }
            set
            {
                _Sequence.Value = value ;
            }
        }
        public const String FIELD_ASSEMBLYFILE = "AssemblyFile";
        protected Field    _AssemblyFile;
        /// <summary>
        /// AssemblyFile and ClassName are plain strings of up to 512 characters each; this class
        /// neither loads nor checks what they name.
        /// </summary>
        [MetaDataField(
            DbType = System.Data.DbType.String
            ,Precision=512
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string AssemblyFile
        {
            get
            {
                return _AssemblyFile.GetString() ;
            }
            set
            {
                _AssemblyFile.Value = value ;
            }
        }
        public const String FIELD_CLASSNAME = "ClassName";
        protected Field    _ClassName;
        [MetaDataField(
            DbType = System.Data.DbType.String
            ,Precision=512
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string ClassName
        {
            get
            {
                return _ClassName.GetString() ;
            }
            set
            {
                _ClassName.Value = value ;
            }
        }
        public const String FIELD_PARAMETERS = "Parameters";
        protected Field    _Parameters;
        /// <summary>
        /// Parameters is kept as one string of up to 1024 characters, with no parsing in this
        /// class.
        /// </summary>
        [MetaDataField(
            DbType = System.Data.DbType.String
            ,Precision=1024
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string Parameters
        {
            get
            {
                return _Parameters.GetString() ;
            }
            set
            {
                _Parameters.Value = value ;
            }
        }
        public const String FIELD_ENABLED = "Enabled";
        protected Field    _Enabled;
        [MetaDataField(
            DbType = System.Data.DbType.Boolean
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        #endregion Metadata
        public virtual bool Enabled
        {
            get
            {
                return _Enabled.GetBoolean() ;
            }
            set
            {
                _Enabled.Value = value ;
            }
        }

        #region Constructors
        public PersistentQUAVONEXJobBagItem() : base()
        {
        }
        public PersistentQUAVONEXJobBagItem(Sage.ObjectStore.ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType)
        {
        }
        #endregion Constructors
    }
}
