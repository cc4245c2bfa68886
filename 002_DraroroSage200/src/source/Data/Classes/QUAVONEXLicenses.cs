/*
 * Reads the company's single license record and inserts an empty one when there is none. The typed
 * indexer and First cast the base collection's objects to QUAVONEXLicense, and Owner gives the
 * query a blank license as its prototype.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXLicenses : PersistentQUAVONEXLicenses
    {
        /// <summary>
        /// The company's license record, created (empty) on first use
        /// </summary>
        public static QUAVONEXLicense Fetch()
        {
            QUAVONEXLicenses Licenses = new QUAVONEXLicenses();
            // Only one row is read; any further license rows are never looked at.
            Licenses.Query.Max = 1;
            Licenses.Find();
            if (Licenses.First != null)
                return Licenses.First;

            QUAVONEXLicense License = new QUAVONEXLicense();
            // Update on the new, unsaved object writes it, so the next Fetch finds this record and
            // does not insert another.
            License.Update();
            return License;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXLicense this[int index] { get { return (QUAVONEXLicense)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new QUAVONEXLicense();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXLicense First { get { return (QUAVONEXLicense)base.First; } }
    }
}
