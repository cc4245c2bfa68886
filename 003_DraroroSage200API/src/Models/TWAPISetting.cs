/*
 * Maps the API's settings table onto Sage's ObjectStore and fetches the company's single settings
 * record, creating and writing one the first time none is found.
 */
using System.ComponentModel;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.API.Models
{
    /// <summary>
    /// The API's settings: one record per company.
    /// </summary>
    [PersistentObject(TableName = "TWAPISetting", Name = "TWAPISetting")]
    public class TWAPISetting : PersistentObject
    {
        protected Field _TWAPISetting;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(FieldPropertyName = "_TWAPISetting", ColumnName = "TWAPISettingID", IsReadOnly = true, IsPrimaryKey = true, DbType = System.Data.DbType.Int64)]
        public virtual Sage.Common.Data.DbKey TWAPISettingDbKey { get { return _TWAPISetting.GetDbKey(); } }
    }

    public class TWAPISettings : PersistentObjectCollection
    {
        /// <summary>
        /// The company's settings record, created on first use
        /// </summary>
        public static TWAPISetting Fetch()
        {
            TWAPISettings Settings = new TWAPISettings();
            // Only one row is wanted, so the query stops after the first match.
            Settings.Query.Max = 1;
            Settings.Find();
            if (Settings.First != null)
                return (TWAPISetting)Settings.First;

            // No row exists yet, so a new record is written at once with Update; later calls then
            // find it instead of creating another.
            TWAPISetting Setting = new TWAPISetting();
            Setting.Update();
            return Setting;
        }

        public override PersistentObject Owner
        {
            get
            {
                // The owner object is created the first time it is read and reused by the
                // collection's query after that.
                if (Query.Owner == null)
                    Query.Owner = new TWAPISetting();
                return Query.Owner;
            }
        }
    }
}
