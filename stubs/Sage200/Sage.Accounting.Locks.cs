// Stands in for Sage 200's record locks: the active locks (Sage.Accounting.Common.ActiveLock, held in the company's
// "Active LocksSys" table as Sage holds them) that Application.Lock takes on a record until the lock is disposed.
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "Active LocksSys")]
    public class PersistentActiveLock : BusinessObject
    {
        protected Field _ActiveLock;
        protected Field _TableName;
        protected Field _RecordID;
        protected Field _UserName;
        protected Field _LockTime;

        [MetaDataField(FieldPropertyName = "_ActiveLock", ColumnName = "ActiveLockID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey ActiveLock => _ActiveLock.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string TableName { get { return _TableName.GetString(); } set { _TableName.Value = value; } }

        [MetaDataField(DbType = DbType.Int64)]
        public virtual long RecordID { get { return _RecordID.GetInt64(); } set { _RecordID.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string UserName { get { return _UserName.GetString(); } set { _UserName.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime LockTime { get { return _LockTime.GetDateTime(); } set { _LockTime.Value = value; } }
    }

    public partial class Application
    {
        /// <summary>Locks the record for the active user until the returned lock is disposed.</summary>
        public static Common.ActiveLock Lock(PersistentObject record)
        {
            var activeLock = new Common.ActiveLock { TableName = record.Map.Table, RecordID = record.PrimaryKey.GetInt64(), UserName = ActiveUserName, LockTime = DateTime.Now };
            activeLock.Update();
            return activeLock;
        }
    }
}

namespace Sage.Accounting.Common
{
    /// <summary>A lock on a record; disposing it releases the lock.</summary>
    public class ActiveLock : PersistentActiveLock, IDisposable
    {
        public void Dispose() => Delete();
    }

    public class ActiveLocks : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new ActiveLock());
    }
}
