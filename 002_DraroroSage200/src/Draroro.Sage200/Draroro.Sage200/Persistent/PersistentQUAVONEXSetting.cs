using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200
{
    [PersistentObject(TableName = "QUAVONEXSetting", Name = "QUAVONEXSetting")]
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXSetting : PersistentObject
    {
        public const string FIELD_TLTDSETTING = "QUAVONEXSetting";
        protected Field _QUAVONEXSetting;
        public const string FIELD_LOGGINGFOLDER = "LoggingFolder";
        protected Field _LoggingFolder;
        public const string FIELD_TRACINGENABLED = "TracingEnabled";
        protected Field _TracingEnabled;
        public const string FIELD_AUTOMATIONPATH = "AutomationPath";
        protected Field _AutomationPath;
        public const string FIELD_AUTOMATIONERROREMAILS = "AutomationErrorEmails";
        protected Field _AutomationErrorEmails;
        public const string FIELD_EMAILQUEUEING = "EmailQueueing";
        protected Field _EmailQueueing;
        public const string FIELD_EMAILSERVER = "EmailServer";
        protected Field _EmailServer;
        public const string FIELD_EMAILPORT = "EmailPort";
        protected Field _EmailPort;
        public const string FIELD_EMAILSSL = "EmailSSL";
        protected Field _EmailSSL;
        public const string FIELD_EMAILSENDER = "EmailSender";
        protected Field _EmailSender;
        public const string FIELD_EMAILUSERNAME = "EmailUsername";
        protected Field _EmailUsername;
        public const string FIELD_EMAILPASSWORD = "EmailPassword";
        protected Field _EmailPassword;
        public const string FIELD_EMAILOAUTH = "EmailOAuth";
        protected Field _EmailOAuth;
        public const string FIELD_EMAILOAUTHTENANTID = "EmailOAuthTenantID";
        protected Field _EmailOAuthTenantID;
        public const string FIELD_EMAILOAUTHCLIENTID = "EmailOAuthClientID";
        protected Field _EmailOAuthClientID;
        public const string FIELD_AMAZONSPAPISECURITY = "AmazonSPAPISecurity";
        protected Field _AmazonSPAPISecurity;
        public const string FIELD_EBAYSECURITY = "EbaySecurity";
        protected Field _EbaySecurity;
        public const string FIELD_EMAILOAUTHSECURITY = "EmailOAuthSecurity";
        protected Field _EmailOAuthSecurity;
        public const string FIELD_TEMUSECURITY = "TemuSecurity";
        protected Field _TemuSecurity;
        public const string FIELD_UPSSECURITY = "UPSSecurity";
        protected Field _UPSSecurity;
        public const string FIELD_WIXSECURITY = "WixSecurity";
        protected Field _WixSecurity;
        public const string FIELD_CREATETRANSFERBINSONTHEFLY = "CreateTransferBinsOnTheFly";
        protected Field _CreateTransferBinsOnTheFly;
        public const string FIELD_USETRANSFERLOCATION = "UseTransferLocation";
        protected Field _UseTransferLocation;
        public const string FIELD_NEXTTRANSFERNUMBER = "NextTransferNumber";
        protected Field _NextTransferNumber;
        public const string FIELD_POPENABLELANDEDCOSTS = "POPEnableLandedCosts";
        protected Field _POPEnableLandedCosts;
        public const string FIELD_ENABLEANALYSISCODEHIERARCHY = "EnableAnalysisCodeHierarchy";
        protected Field _EnableAnalysisCodeHierarchy;
        public const string FIELD_LINKEDTRANSTYPESUPDATED = "LinkedTransTypesUpdated";
        protected Field _LinkedTransTypesUpdated;
        public const string FIELD_SHOWURNSAFTERPOSTINGVALUE = "ShowUrnsAfterPostingValue";
        protected Field _ShowUrnsAfterPostingValue;
        public const string FIELD_TRANSFERLOCATIONDBKEY = "TransferLocationDbKey";
        protected Field _TransferLocation;
        public const string FIELD_TRANSFERLOCATIONOBJECT = "TransferLocation";
        protected Field _TransferLocationObject;
        public const string FIELD_POPDEFAULTWAREHOUSEDBKEY = "POPDefaultWarehouseDbKey";
        protected Field _POPDefaultWarehouse;
        public const string FIELD_POPDEFAULTWAREHOUSEOBJECT = "POPDefaultWarehouse";
        protected Field _POPDefaultWarehouseObject;
        public const string FIELD_SOPDEFAULTWAREHOUSEDBKEY = "SOPDefaultWarehouseDbKey";
        protected Field _SOPDefaultWarehouse;
        public const string FIELD_SOPDEFAULTWAREHOUSEOBJECT = "SOPDefaultWarehouse";
        protected Field _SOPDefaultWarehouseObject;
        public PersistentQUAVONEXSetting()
            : base() { }

        public PersistentQUAVONEXSetting(ConnectionData connectionData, Type metaDataType)
            : base(connectionData, metaDataType) { }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXSettingID",IsReadOnly=true,AllowOverwrite=AllowOverwriteType.Always,IsPrimaryKey=true,IsIndexed=true,IsUnique=true,DbType=System.Data.DbType.Int64,Precision=11,FormatMask="-9999.99")]
        public virtual Sage.Common.Data.DbKey QUAVONEXSetting { get {return _QUAVONEXSetting.GetDbKey();} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=512)]
        public virtual string LoggingFolder { get {return _LoggingFolder.GetString();} set {_LoggingFolder.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool TracingEnabled { get {return _TracingEnabled.GetBoolean();} set {_TracingEnabled.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=512)]
        public virtual string AutomationPath { get {return _AutomationPath.GetString();} set {_AutomationPath.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=512)]
        public virtual string AutomationErrorEmails { get {return _AutomationErrorEmails.GetString();} set {_AutomationErrorEmails.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool EmailQueueing { get {return _EmailQueueing.GetBoolean();} set {_EmailQueueing.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=256)]
        public virtual string EmailServer { get {return _EmailServer.GetString();} set {_EmailServer.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int32,DefaultValue=0)]
        public virtual int EmailPort { get {return _EmailPort.GetInt32();} set {_EmailPort.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool EmailSSL { get {return _EmailSSL.GetBoolean();} set {_EmailSSL.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=256)]
        public virtual string EmailSender { get {return _EmailSender.GetString();} set {_EmailSender.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=256)]
        public virtual string EmailUsername { get {return _EmailUsername.GetString();} set {_EmailUsername.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=256)]
        public virtual string EmailPassword { get {return _EmailPassword.GetString();} set {_EmailPassword.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool EmailOAuth { get {return _EmailOAuth.GetBoolean();} set {_EmailOAuth.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=128)]
        public virtual string EmailOAuthTenantID { get {return _EmailOAuthTenantID.GetString();} set {_EmailOAuthTenantID.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=128)]
        public virtual string EmailOAuthClientID { get {return _EmailOAuthClientID.GetString();} set {_EmailOAuthClientID.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string AmazonSPAPISecurity { get {return _AmazonSPAPISecurity.GetString();} set {_AmazonSPAPISecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string EbaySecurity { get {return _EbaySecurity.GetString();} set {_EbaySecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string EmailOAuthSecurity { get {return _EmailOAuthSecurity.GetString();} set {_EmailOAuthSecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string TemuSecurity { get {return _TemuSecurity.GetString();} set {_TemuSecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string UPSSecurity { get {return _UPSSecurity.GetString();} set {_UPSSecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.String,Precision=2048)]
        public virtual string WixSecurity { get {return _WixSecurity.GetString();} set {_WixSecurity.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool CreateTransferBinsOnTheFly { get {return _CreateTransferBinsOnTheFly.GetBoolean();} set {_CreateTransferBinsOnTheFly.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool UseTransferLocation { get {return _UseTransferLocation.GetBoolean();} set {_UseTransferLocation.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int32,DefaultValue=0)]
        public virtual int NextTransferNumber { get {return _NextTransferNumber.GetInt32();} set {_NextTransferNumber.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool POPEnableLandedCosts { get {return _POPEnableLandedCosts.GetBoolean();} set {_POPEnableLandedCosts.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool EnableAnalysisCodeHierarchy { get {return _EnableAnalysisCodeHierarchy.GetBoolean();} set {_EnableAnalysisCodeHierarchy.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Boolean,DefaultValue=false)]
        public virtual bool LinkedTransTypesUpdated { get {return _LinkedTransTypesUpdated.GetBoolean();} set {_LinkedTransTypesUpdated.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=System.Data.DbType.Int32,DefaultValue=0)]
        public virtual int ShowUrnsAfterPostingValue { get {return _ShowUrnsAfterPostingValue.GetInt32();} set {_ShowUrnsAfterPostingValue.Value=value;} }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_TransferLocation",ColumnName="TransferLocationID",DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,LinkedFieldName="TransferLocation")]
        public virtual Sage.Common.Data.DbKey TransferLocationDbKey { get {return _TransferLocation.GetDbKey();} set {if (value != _TransferLocation.GetDbKey()) _TransferLocationObject.Value=null; _TransferLocation.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_TransferLocationObject",DbType=System.Data.DbType.Object,IsNullable=true,IsTransient=true,LinkedFieldName="TransferLocationDbKey")]
        public virtual Sage.Accounting.Stock.Warehouse TransferLocation
        {
            get { if (_TransferLocationObject.IsNull) _TransferLocationObject.ValueRaw = GetForeignObject(new Sage.Accounting.Stock.Warehouse(), _TransferLocation.GetDbKey()); return (Sage.Accounting.Stock.Warehouse)_TransferLocationObject.Value; }
            set { _TransferLocationObject.Value = value; _TransferLocation.Value = value == null ? null : value.PrimaryKey.Value; }
        }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_POPDefaultWarehouse",ColumnName="POPDefaultWarehouseID",DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,LinkedFieldName="POPDefaultWarehouse")]
        public virtual Sage.Common.Data.DbKey POPDefaultWarehouseDbKey { get {return _POPDefaultWarehouse.GetDbKey();} set {if (value != _POPDefaultWarehouse.GetDbKey()) _POPDefaultWarehouseObject.Value=null; _POPDefaultWarehouse.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_POPDefaultWarehouseObject",DbType=System.Data.DbType.Object,IsNullable=true,IsTransient=true,LinkedFieldName="POPDefaultWarehouseDbKey")]
        public virtual Sage.Accounting.Stock.Warehouse POPDefaultWarehouse
        {
            get { if (_POPDefaultWarehouseObject.IsNull) _POPDefaultWarehouseObject.ValueRaw = GetForeignObject(new Sage.Accounting.Stock.Warehouse(), _POPDefaultWarehouse.GetDbKey()); return (Sage.Accounting.Stock.Warehouse)_POPDefaultWarehouseObject.Value; }
            set { _POPDefaultWarehouseObject.Value = value; _POPDefaultWarehouse.Value = value == null ? null : value.PrimaryKey.Value; }
        }
        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_SOPDefaultWarehouse",ColumnName="SOPDefaultWarehouseID",DbType=System.Data.DbType.Int64,Precision=15,DefaultValue=0,LinkedFieldName="SOPDefaultWarehouse")]
        public virtual Sage.Common.Data.DbKey SOPDefaultWarehouseDbKey { get {return _SOPDefaultWarehouse.GetDbKey();} set {if (value != _SOPDefaultWarehouse.GetDbKey()) _SOPDefaultWarehouseObject.Value=null; _SOPDefaultWarehouse.Value=value;} }

        //Auto generated--do not edit this field
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName="_SOPDefaultWarehouseObject",DbType=System.Data.DbType.Object,IsNullable=true,IsTransient=true,LinkedFieldName="SOPDefaultWarehouseDbKey")]
        public virtual Sage.Accounting.Stock.Warehouse SOPDefaultWarehouse
        {
            get { if (_SOPDefaultWarehouseObject.IsNull) _SOPDefaultWarehouseObject.ValueRaw = GetForeignObject(new Sage.Accounting.Stock.Warehouse(), _SOPDefaultWarehouse.GetDbKey()); return (Sage.Accounting.Stock.Warehouse)_SOPDefaultWarehouseObject.Value; }
            set { _SOPDefaultWarehouseObject.Value = value; _SOPDefaultWarehouse.Value = value == null ? null : value.PrimaryKey.Value; }
        }
    }
}
