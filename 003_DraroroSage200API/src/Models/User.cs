using System.ComponentModel;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.API.Models
{
    /// <summary>
    /// A user of the API: the name and password hash it signs in with.
    /// </summary>
    [PersistentObject(TableName = "TWAPIUser", Name = "TWAPIUser")]
    public class User : PersistentObject
    {
        protected Field _TWAPIUser;
        protected Field _Username;
        protected Field _PasswordHash;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName = "TWAPIUserID", IsReadOnly = true, IsPrimaryKey = true, DbType = System.Data.DbType.Int64)]
        public virtual Sage.Common.Data.DbKey TWAPIUser { get { return _TWAPIUser.GetDbKey(); } }

        [MetaDataField(DbType = System.Data.DbType.String, Precision = 256)]
        public virtual string Username { get { return _Username.GetString(); } set { _Username.Value = value; } }

        [MetaDataField(DbType = System.Data.DbType.String, Precision = 512)]
        public virtual string PasswordHash { get { return _PasswordHash.GetString(); } set { _PasswordHash.Value = value; } }

        /// <summary>Setting the password keeps only its hash, in ASP.NET Identity's format as the site checks it.</summary>
        public string Password { set { PasswordHash = IdentityPasswordHasher.Hash(value); } }
    }
}
