/*
 * Maps the QUAVONEXJobBag table to a persistent object with a read-only key, a name, an e-mail
 * address string and an always-send flag, and wraps lists of such rows in a typed collection. Each
 * column lives in a protected Field described by the MetaDataField attribute beside it, and the
 * public properties only convert to and from those fields. Child QUAVONEXJobBagItem rows hang off
 * the QUAVONEXJobBagID column. The item list is fetched on first read and cached in a transient
 * field that has no column of its own.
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
    /// The ChildRelationship matches this table's QUAVONEXJobBagID to the item column of the same
    /// name, and sets CascadeAll so inserts and deletes of a bag are declared to carry its items
    /// along.
    /// </summary>
    [PersistentObject(TableName = "QUAVONEXJobBag", Name = "QUAVONEXJobBag")]
    [System.Runtime.Serialization.DataContractAttribute (IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    [ChildRelationship(
        ParentKey = "QUAVONEXJobBagID",
        ChildObject = "QUAVONEXJobBagItem",
        ChildKey = "QUAVONEXJobBagID",
        InsertOperation = InsertOperation.CascadeAll,
        DeleteOperation = DeleteOperation.CascadeAll)]
    public class PersistentQUAVONEXJobBag : PersistentObject
    {
        #region Metadata
        /// <summary>
        /// Each FIELD_ constant holds the property name as text, not the column name: here
        /// QUAVONEXJobBag, while the column is QUAVONEXJobBagID.
        /// </summary>
        public const String FIELD_TLTDJOBBAG = "QUAVONEXJobBag";
        protected Field    _QUAVONEXJobBag;
        /// <summary>
        /// Read-only, unique primary key; the property below has only a getter, so code using this
        /// class cannot assign the key through it.
        /// </summary>
        [MetaDataField(
            ColumnName = "QUAVONEXJobBagID"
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
        public virtual DbKey QUAVONEXJobBag
        {
            get
            {
                return _QUAVONEXJobBag.GetDbKey() ;
            }
        }
        public const String FIELD_NAME = "Name";
        protected Field    _Name;
        /// <summary>
        /// For string columns Precision gives the width, so Name holds at most 64 characters.
        /// </summary>
        [MetaDataField(
            DbType = System.Data.DbType.String
            ,Precision=64
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string Name
        {
            get
            {
                return _Name.GetString() ;
            }
            set
            {
                _Name.Value = value ;
            }
        }
        public const String FIELD_EMAILADDRESSES = "EmailAddresses";
        protected Field    _EmailAddresses;
        /// <summary>
        /// Held as one 512-character string; nothing in this class splits or checks the addresses.
        /// </summary>
        [MetaDataField(
            DbType = System.Data.DbType.String
            ,Precision=512
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string EmailAddresses
        {
            get
            {
                return _EmailAddresses.GetString() ;
            }
            set
            {
                _EmailAddresses.Value = value ;
            }
        }
        public const String FIELD_ALWAYSSENDEMAIL = "AlwaysSendEmail";
        protected Field    _AlwaysSendEmail;
        [MetaDataField(
            DbType = System.Data.DbType.Boolean
            )]
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool AlwaysSendEmail
        {
            get
            {
                return _AlwaysSendEmail.GetBoolean() ;
            }
            set
            {
                _AlwaysSendEmail.Value = value ;
            }
        }
        public const String FIELD_TLTDJOBBAGITEM_TLTDJOBBAGOBJECT = "QUAVONEXJobBagItems";
        protected Sage.ObjectStore.Field                   _QUAVONEXJobBagItem_QUAVONEXJobBagObject;
        /// <summary>
        /// Transient Object field with no column: it only caches the loaded item collection, which
        /// is why it is nullable and the getter can find it empty.
        /// </summary>
        [MetaDataField(
            FieldPropertyName = "_QUAVONEXJobBagItem_QUAVONEXJobBagObject"
            ,DbType = System.Data.DbType.Object
                        ,IsNullable = true
                        ,IsTransient = true
                        )]
        #endregion Metadata
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXJobBagItems QUAVONEXJobBagItems
        {
            get
            {
                // Loads on first read only; after that this instance keeps returning the same
                // collection.
                if (_QUAVONEXJobBagItem_QUAVONEXJobBagObject.IsNull )
                {
                    // Both key names are QUAVONEXJobBagID, pairing this bag's key with the item
                    // column; the empty PersistentQUAVONEXJobBagItems passed in fixes the type of
                    // collection that is filled.
                    _QUAVONEXJobBagItem_QUAVONEXJobBagObject.ValueRaw =  GetForeignObjects(new PersistentQUAVONEXJobBagItems(), "QUAVONEXJobBagID", "QUAVONEXJobBagID") ;
                }
                // In this class only the line above fills the field, so the cast to the collection
                // type holds.
                return (PersistentQUAVONEXJobBagItems)_QUAVONEXJobBagItem_QUAVONEXJobBagObject.Value ;
            }
        }

        #region Constructors
        /// <summary>
        /// Parameterless constructor, used for the blank owner above and for the empty bag the item
        /// class passes to GetForeignObject.
        /// </summary>
        public PersistentQUAVONEXJobBag() : base()
        {
        }
        public PersistentQUAVONEXJobBag(Sage.ObjectStore.ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType)
        {
        }
        #endregion Constructors
    }

      #region PersistentQUAVONEXJobBags implementation

      [System.Runtime.Serialization.DataContractAttribute (IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXJobBags : PersistentObjectCollection
    {
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXJobBag this[int index]
        {
            get
            {
                return (PersistentQUAVONEXJobBag) base [index] ;
            }
            set
            {
                base [index] = value ;
            }
        }
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public override Sage.ObjectStore.PersistentObject Owner
        {
            get
            {
                // Creates a blank bag as the query owner on first read, so this getter does not
                // hand back null when no owner was set; later reads reuse that instance.
                if ( Query.Owner == null )
                {
                    Query.Owner = new PersistentQUAVONEXJobBag() ;
                }
                return Query.Owner ;
            }
        }
        [DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXJobBag  First
        {
            get
            {
                // Casts the base's first element; if the base yields null, the cast passes the
                // null through.
                return (PersistentQUAVONEXJobBag)base.First ;
            }
        }
    }

    #endregion
}
