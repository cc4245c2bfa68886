/*
 * Gives job bags their database behaviour. A bag reads its items by its own key, sorted by
 * sequence, and deletes them with itself in one transaction. The collection class fetches all bags
 * sorted by name or one bag by name, and exposes typed indexer, First and Owner members over the
 * persistent base collection.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    /// <summary>
    /// A named queue of automation functions run in sequence
    /// </summary>
    public class QUAVONEXJobBag : PersistentQUAVONEXJobBag
    {
        #region Constructors
        public QUAVONEXJobBag() : base() { }

        public QUAVONEXJobBag(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }
        #endregion

        #region Methods
        /// <summary>
        /// The bag's items in sequence order
        /// </summary>
        public QUAVONEXJobBagItems FetchItems()
        {
            QUAVONEXJobBagItems Items = new QUAVONEXJobBagItems();
            // Items are matched on the bag's own key property, so a bag that has never been saved
            // gets no items back.
            Items.Query.Filters.Add(new Filter(PersistentQUAVONEXJobBagItem.FIELD_TLTDJOBBAGDBKEY, this.QUAVONEXJobBag));
            Items.Query.Sorts.Add(new Sort(PersistentQUAVONEXJobBagItem.FIELD_SEQUENCE, true));
            Items.Find();
            return Items;
        }

        public void DeleteWithChildren()
        {
            // Each item and the bag are deleted inside one transaction, and Commit is reached only
            // when every delete has succeeded.
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                // The items are deleted before the bag that they point to.
                foreach (QUAVONEXJobBagItem Item in FetchItems())
                {
                    Item.Delete();
                }
                Delete();
                Transaction.Commit();
            }

            // This runs only after the commit, outside the transaction, so if it throws, the bag
            // and its items are already deleted.
            Forms.Automation.JobBagScheduledTask.Delete(this);
        }
        #endregion
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXJobBags : PersistentQUAVONEXJobBags
    {
        #region Methods
        public static QUAVONEXJobBags FetchAll()
        {
            QUAVONEXJobBags Bags = new QUAVONEXJobBags();
            Bags.Query.Sorts.Add(new Sort(PersistentQUAVONEXJobBag.FIELD_NAME, true));
            Bags.Find();
            return Bags;
        }

        /// <summary>
        /// The job bag of this name, or null
        /// </summary>
        public static QUAVONEXJobBag FetchByName(string Name)
        {
            QUAVONEXJobBags Bags = new QUAVONEXJobBags();
            Bags.Query.Filters.Add(new Filter(PersistentQUAVONEXJobBag.FIELD_NAME, Name));
            Bags.Find();
            // No sort is set, so if two bags share a name, which one First returns is not fixed by
            // this code.
            return Bags.First;
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXJobBag this[int index] { get { return (QUAVONEXJobBag)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                // Creates a blank bag to act as the query's owner the first time it is asked for,
                // and reuses it afterwards.
                if (Query.Owner == null)
                    Query.Owner = new QUAVONEXJobBag();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXJobBag First { get { return (QUAVONEXJobBag)base.First; } }
        #endregion
    }
}
