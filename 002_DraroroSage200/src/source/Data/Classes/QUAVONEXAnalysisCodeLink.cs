/*
 * A collection of analysis code link rows with two lookups: FetchAll loads every row, and
 * FetchForCode returns the row for one analysis code key, or null when none exists. The overridden
 * properties cast base results to QUAVONEXAnalysisCodeLink.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXAnalysisCodeLinks : PersistentQUAVONEXAnalysisCodeLinks
    {
        #region Constructors
        public QUAVONEXAnalysisCodeLinks()
        {
        }
        #endregion

        #region Methods


        /// <summary>
        /// Fetch all the linked items
        /// </summary>
        /// <returns></returns>
        public static QUAVONEXAnalysisCodeLinks FetchAll()
        {
            // Paging is turned off for this query so Find returns the whole table at once rather
            // than one page.
            var Links = new QUAVONEXAnalysisCodeLinks() { Query = { AllowPaging = AllowPagingType.NotForQuery } };
            Links.Find();
            return Links;

        }


        /// <summary>
        /// Return the chosen QUAVONEXAnalysisCodeLink for a given AnalysisCodeKey
        /// </summary>
        /// <param name="AnalysisCodeKey"></param>
        /// <returns></returns>
        public static QUAVONEXAnalysisCodeLink FetchForCode(long AnalysisCodeKey)
        {
            var Links = new QUAVONEXAnalysisCodeLinks();
            Links.Query.Filters.Add(new Filter("AnalysisCodeKey", AnalysisCodeKey));
            // Max = 1 with no sort means that if several rows share the key, this query does not
            // fix which one comes back.
            Links.Query.Max = 1;
            Links.Find();
            // First is null when no row matched.
            return Links.First;

        }

        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeLink First
        {
            get
            {
                return (QUAVONEXAnalysisCodeLink)base.First;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner
        {
            get
            {
                // The owner row is created on first access and kept on the query.
                if (Query.Owner == null)
                {
                    Query.Owner = new QUAVONEXAnalysisCodeLink();
                }
                return Query.Owner;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeLink this[int index]
        {
            get
            {
                return (QUAVONEXAnalysisCodeLink)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}
