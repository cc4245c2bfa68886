using System;
using System.ComponentModel;
using System.Data;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Dynamic;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;
using Sage.Common.Controls;
using Sage.Common.Data.Helpers;
using Sage.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore.Client;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore.Matching;
using Sage.Accounting.Exceptions;
using Sage.Accounting.PersistentObjects;
using Sage.Accounting.Commercials;
using Sage.MMS.Scheme.Stock;
using CSLib = Sage.Common.Library;
using Sage.Accounting.Common.Profiling;
using Sage.Common.KnowledgeBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Manufacturing.BusinessObjects;
using Sage.Common;
using System.Runtime.Serialization;
using Sage.Common.Utilities;


namespace Draroro.Sage200
{
    [PersistentObject(TableName = "QUAVONEXEntityLog", Name = "QUAVONEXEntityLog")]
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXEntityLog : PersistentObject
    {
        public const string FIELD_TLTDENTITYLOG = "QUAVONEXEntityLog";
        protected Field _QUAVONEXEntityLog;

        public const string FIELD_CREATEDDATETIME = "CreatedDateTime";
        protected Field _CreatedDateTime;

        public const string FIELD_MODULE = "Module";
        protected Field _Module;

        public const string FIELD_ENTITY = "Entity";
        protected Field _Entity;

        public const string FIELD_ENTITYKEY = "EntityKey";
        protected Field _EntityKey;

        public const string FIELD_MESSAGE = "Message";
        protected Field _Message;

        public PersistentQUAVONEXEntityLog()
            : base() { }

        public PersistentQUAVONEXEntityLog(ConnectionData connectionData, Type metaDataType)
            : base(connectionData, metaDataType) { }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXEntityLogID",IsReadOnly=true,AllowOverwrite=AllowOverwriteType.Always,IsPrimaryKey=true,IsIndexed=true,IsUnique=true,DbType=System.Data.DbType.Int64,Precision=11,FormatMask="-9999.99")]
        public virtual Sage.Common.Data.DbKey QUAVONEXEntityLog { get {return _QUAVONEXEntityLog.GetDbKey();} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(IsNullable=true,DbType=System.Data.DbType.DateTime)]
        public virtual DateTime CreatedDateTime { get {return _CreatedDateTime.GetDateTime();} set {_CreatedDateTime.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=20)]
        public virtual string Module { get {return _Module.GetString();} set {_Module.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=30)]
        public virtual string Entity { get {return _Entity.GetString();} set {_Entity.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int64,Precision=15,FormatMask="-9999.99")]
        public virtual long EntityKey { get {return _EntityKey.GetInt64();} set {_EntityKey.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string Message { get {return _Message.GetString();} set {_Message.Value=value;} }
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXEntityLogs : PersistentObjectCollection
    {
        public PersistentQUAVONEXEntityLogs()
            : base() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXEntityLog this[int index] { get { return (PersistentQUAVONEXEntityLog)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new PersistentQUAVONEXEntityLog();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXEntityLog First { get { return (PersistentQUAVONEXEntityLog)base.First; } }
    }
    [PersistentObject(TableName = "QUAVONEXKey", Name = "QUAVONEXKey")]
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXKey : PersistentObject
    {
        public const string FIELD_TLTDKEY = "QUAVONEXKey";
        protected Field _QUAVONEXKey;

        public const string FIELD_KEYVALUE = "KeyValue";
        protected Field _KeyValue;

        public PersistentQUAVONEXKey()
            : base() { }

        public PersistentQUAVONEXKey(ConnectionData connectionData, Type metaDataType)
            : base(connectionData, metaDataType) { }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXKeyID",IsReadOnly=true,AllowOverwrite=AllowOverwriteType.Always,IsPrimaryKey=true,IsIndexed=true,IsUnique=true,DbType=System.Data.DbType.Int64,Precision=11,Scale=0,FormatScale=0)]
        public virtual Sage.Common.Data.DbKey QUAVONEXKey { get {return _QUAVONEXKey.GetDbKey();} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,FormatMask="-9999.99")]
        public virtual long KeyValue { get {return _KeyValue.GetInt64();} set {_KeyValue.Value=value;} }
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXKeys : PersistentObjectCollection
    {
        public PersistentQUAVONEXKeys()
            : base() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXKey this[int index] { get { return (PersistentQUAVONEXKey)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new PersistentQUAVONEXKey();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXKey First { get { return (PersistentQUAVONEXKey)base.First; } }
    }
    [PersistentObject(TableName = "QUAVONEXLicense", Name = "QUAVONEXLicense")]
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXLicense : PersistentObject
    {
        public const string FIELD_TLTDLICENSE = "QUAVONEXLicense";
        protected Field _QUAVONEXLicense;

        public const string FIELD_LICENSE = "License";
        protected Field _License;

        public const string FIELD_UTILTIES = "Utilties";
        protected Field _Utilties;

        public const string FIELD_INSTRUMENTURNPOPUPS = "InstrumentURNPopups";
        protected Field _InstrumentURNPopups;

        public const string FIELD_LASTREFRESHATTEMPT = "LastRefreshAttempt";
        protected Field _LastRefreshAttempt;

        public const string FIELD_LASTREFRESHSUCCESS = "LastRefreshSuccess";
        protected Field _LastRefreshSuccess;

        public const string FIELD_LASTREFRESHRESPONSE = "LastRefreshResponse";
        protected Field _LastRefreshResponse;

        public PersistentQUAVONEXLicense()
            : base() { }

        public PersistentQUAVONEXLicense(ConnectionData connectionData, Type metaDataType)
            : base(connectionData, metaDataType) { }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXLicenseID",IsReadOnly=true,AllowOverwrite=AllowOverwriteType.Always,IsPrimaryKey=true,IsIndexed=true,IsUnique=true,DbType=System.Data.DbType.Int64,Precision=11,FormatMask="-9999.99")]
        public virtual Sage.Common.Data.DbKey QUAVONEXLicense { get {return _QUAVONEXLicense.GetDbKey();} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=512)]
        public virtual string License { get {return _License.GetString();} set {_License.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,FormatMask="-9999.99")]
        public virtual long Utilties { get {return _Utilties.GetInt64();} set {_Utilties.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,FormatMask="-9999.99")]
        public virtual long InstrumentURNPopups { get {return _InstrumentURNPopups.GetInt64();} set {_InstrumentURNPopups.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(IsNullable=true,DbType=System.Data.DbType.DateTime)]
        public virtual DateTime LastRefreshAttempt { get {return _LastRefreshAttempt.GetDateTime();} set {_LastRefreshAttempt.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(IsNullable=true,DbType=System.Data.DbType.DateTime)]
        public virtual DateTime LastRefreshSuccess { get {return _LastRefreshSuccess.GetDateTime();} set {_LastRefreshSuccess.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=256)]
        public virtual string LastRefreshResponse { get {return _LastRefreshResponse.GetString();} set {_LastRefreshResponse.Value=value;} }
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXLicenses : PersistentObjectCollection
    {
        public PersistentQUAVONEXLicenses()
            : base() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXLicense this[int index] { get { return (PersistentQUAVONEXLicense)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new PersistentQUAVONEXLicense();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual PersistentQUAVONEXLicense First { get { return (PersistentQUAVONEXLicense)base.First; } }
    }
}
