// Stands in for Sage 200's user sessions (Sage.Accounting.Security): each program's connection to a company is a row
// of the company's UserLogin table, added when the session picks the company and removed when it leaves it. A session
// whose program has stopped without leaving (same machine, process gone) is Disconnected.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    public enum UserLoginStatusEnum { Connected, Disconnected }

    [PersistentObject(TableName = "UserLogin")]
    public class PersistentUserLogin : BusinessObject
    {
        protected Field _UserLogin;
        protected Field _UserName;
        protected Field _MachineName;
        protected Field _ProcessID;
        protected Field _LoginTime;

        [MetaDataField(FieldPropertyName = "_UserLogin", ColumnName = "UserLoginID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey UserLogin => _UserLogin.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string UserName { get { return _UserName.GetString(); } set { _UserName.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string MachineName { get { return _MachineName.GetString(); } set { _MachineName.Value = value; } }

        [MetaDataField(DbType = DbType.Int32)]
        public virtual int ProcessID { get { return _ProcessID.GetInt32(); } set { _ProcessID.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime LoginTime { get { return _LoginTime.GetDateTime(); } set { _LoginTime.Value = value; } }
    }
}

namespace Sage.Accounting.Security
{
    public class UserLogin : PersistentUserLogin
    {
        private static UserLogin _current;

        /// <summary>Connected while its program runs; a session of another machine cannot be checked from here and counts as connected.</summary>
        public UserLoginStatusEnum LoginStatus
        {
            get
            {
                if (MachineName != Environment.MachineName) return UserLoginStatusEnum.Connected;
                try
                {
                    return Process.GetProcessById(ProcessID).HasExited ? UserLoginStatusEnum.Disconnected : UserLoginStatusEnum.Connected;
                }
                catch (ArgumentException)
                {
                    return UserLoginStatusEnum.Disconnected;
                }
            }
        }

        /// <summary>Records this program's session in the company just picked.</summary>
        internal static void Open()
        {
            _current = new UserLogin { UserName = Application.ActiveUserName, MachineName = Environment.MachineName, ProcessID = Process.GetCurrentProcess().Id, LoginTime = DateTime.Now };
            _current.Update();
        }

        /// <summary>Removes this program's session from the company it leaves.</summary>
        internal static void Close()
        {
            _current?.Delete();
            _current = null;
        }
    }

    public class UserLogins : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new UserLogin());
        public new UserLogin First => (UserLogin)base.First;
    }

    public class UserLoginStatus
    {
        public DbKey UserLoginID { get; set; }
        public UserLoginStatusEnum LoginStatus { get; set; }
    }

    public class UserLoginDetails
    {
        public List<UserLoginStatus> SessionStatuses { get; } = new List<UserLoginStatus>();
    }

    public class UserLoginDetailsCoordinator
    {
        public UserLoginDetails LoginDetails { get; } = new UserLoginDetails();

        /// <summary>Reads the company's sessions and the status of each.</summary>
        public void Refresh()
        {
            LoginDetails.SessionStatuses.Clear();
            UserLogins logins = new UserLogins();
            logins.Find();
            foreach (UserLogin login in logins)
                LoginDetails.SessionStatuses.Add(new UserLoginStatus { UserLoginID = login.UserLogin, LoginStatus = login.LoginStatus });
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

        /// <summary>The session of this key, or null when it has gone.</summary>
        public UserLogin Fetch(DbKey UserLoginID, UserLoginStatus Status)
        {
            UserLogins logins = new UserLogins();
            logins.Query.Filters.Add(new Filter("UserLogin", UserLoginID));
            logins.Find();
            return logins.First;
        }
    }

    public static class LoginCoordinator
    {
        /// <summary>Ends the session: its row goes.</summary>
        public static void LogoutUser(UserLogin Login) => Login.Delete();
    }
}
