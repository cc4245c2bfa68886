// Stands in for Sage 200's record locks and user logins: the active locks (Sage.Accounting.Common.ActiveLock, held in
// the "Active LocksSys" table as Sage holds them) that Application.Lock takes on a record, and the users' login
// sessions (Sage.Accounting.Security, in the UserLogin table) that System Manager lists and logs out.
using System;
using System.Collections.Generic;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    public enum UserLoginStatusEnum { Connected, Disconnected }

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

    [PersistentObject(TableName = "UserLogin")]
    public class PersistentUserLogin : BusinessObject
    {
        protected Field _UserLogin;
        protected Field _UserName;
        protected Field _LoginStatus;
        protected Field _LoginTime;

        [MetaDataField(FieldPropertyName = "_UserLogin", ColumnName = "UserLoginID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey UserLoginID => _UserLogin.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string UserName { get { return _UserName.GetString(); } set { _UserName.Value = value; } }

        [MetaDataField(DbType = DbType.Int32)]
        public virtual UserLoginStatusEnum LoginStatus { get { return (UserLoginStatusEnum)_LoginStatus.GetInt32(); } set { _LoginStatus.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime LoginTime { get { return _LoginTime.GetDateTime(); } set { _LoginTime.Value = value; } }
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

namespace Sage.Accounting.Security
{
    public class UserLogin : PersistentUserLogin { }

    /// <summary>A login session as the login details list it.</summary>
    public class UserLoginStatus : PersistentUserLogin { }

    public class UserLoginStatuses : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new UserLoginStatus());
    }

    public class UserLoginDetails
    {
        public UserLoginStatuses SessionStatuses { get; } = new UserLoginStatuses();
    }

    /// <summary>Reads the login sessions of the company.</summary>
    public class UserLoginDetailsCoordinator
    {
        public UserLoginDetails LoginDetails { get; private set; } = new UserLoginDetails();

        public void Refresh()
        {
            LoginDetails = new UserLoginDetails();
            LoginDetails.SessionStatuses.Find();
        }
    }

    public class UserLoginDetailsCoordinatorFactory
    {
        public static UserLoginDetailsCoordinatorFactory Factory { get; } = new UserLoginDetailsCoordinatorFactory();
        public UserLoginDetailsCoordinator CreateNew() => new UserLoginDetailsCoordinator();
    }

    public class UserLoginFactory
    {
        public static UserLoginFactory Factory { get; } = new UserLoginFactory();

        /// <summary>The login of this session, or null when it has ended.</summary>
        public UserLogin Fetch(DbKey userLoginID, UserLoginStatus status)
        {
            UserLogin login = new UserLogin();
            return login.Read(userLoginID) ? login : null;
        }
    }

    public static class LoginCoordinator
    {
        /// <summary>Ends the user's login session.</summary>
        public static void LogoutUser(UserLogin login) => login.Delete();
    }
}
