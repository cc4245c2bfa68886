using System;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using System.Data;
using Sage.Accounting.Common;
namespace Draroro.Sage200.Views
{
    [PersistentObjectAttribute(TableName = "SiBespokeType")]
    public class ObbezoBespokeTypeView : PersistentObject
    {
        #region Fields
        public const string FIELD_SIBESPOKETYPEID = "SiBespokeTypeID";
        protected Field _SiBespokeTypeID;
        public const string FIELD_TYPEKEY = "TypeKey";
        protected Field _TypeKey;
        public const string FIELD_DESCRIPTION = "Description";
        protected Field _Description;
        public const string FIELD_SPARETEXT1 = "SpareText1";
        protected Field _SpareText1;
        #endregion

        #region Properties
        [MetaDataFieldAttribute(TableName = "SiBespokeType", ColumnName = "SiBespokeTypeID", FieldPropertyName = "_SiBespokeTypeID", DbType = DbType.Int64)]
        public DbKey SiBespokeTypeID
        {
            get
            {
                return _SiBespokeTypeID.GetDbKey();
            }
        }

        [MetaDataFieldAttribute(TableName = "SiBespokeType", ColumnName = "TypeKey", FieldPropertyName = "_TypeKey", DbType = DbType.String)]
        public string TypeKey
        {
            get
            {
                return _TypeKey.GetString();
            }
        }

        [MetaDataFieldAttribute(TableName = "SiBespokeType", ColumnName = "Description", FieldPropertyName = "_Description", DbType = DbType.String)]
        public string Description
        {
            get
            {
                return _Description.GetString();
            }
        }

        [MetaDataFieldAttribute(TableName = "SiBespokeType", ColumnName = "SpareText1", FieldPropertyName = "_SpareText1", DbType = DbType.String)]
        public string SpareText1
        {
            get
            {
                return _SpareText1.GetString();
            }
        }

        #endregion

    }
}
