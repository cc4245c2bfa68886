/*
 * Maps the ObbezoCRMPerson table for the Sage ObjectStore, exposing only its ObbezoCRMPersonID
 * key.
 */
using System.Data;
using Sage.Common.Data;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views {
    [PersistentObject(TableName = "ObbezoCRMPerson")]
    public class ObbezoCRMPersonView : PersistentObject {
        public const string FIELD_SICONCRMPERSONID = "ObbezoCRMPersonID";
        protected Field _ObbezoCRMPersonID;

        /// <summary>
        /// FieldPropertyName binds this column to the protected field by name, so both must change
        /// together.
        /// </summary>
        [MetaDataField(TableName = "ObbezoCRMPerson", ColumnName = "ObbezoCRMPersonID", FieldPropertyName = "_ObbezoCRMPersonID", DbType = DbType.Int64)]
        public DbKey ObbezoCRMPersonID {
            get { return _ObbezoCRMPersonID.GetDbKey(); }
        }
    }
}
