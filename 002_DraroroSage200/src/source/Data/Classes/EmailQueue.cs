/*
 * Queues emails as persisted rows. Push serializes an Email to XML and saves a new row stamped
 * with the time and user, and Pop claims a row by setting its Processed time and user inside a
 * transaction. A row with no Processed value counts as waiting; once Pop stamps it, the
 * parameterless Pop no longer sees it. The collection members give typed access to query results.
 */
using System;
using Sage.ObjectStore;
using Sage.Accounting;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Draroro.Sage200
{
    /// <summary>
    /// Persistent class that holds Sage 200 email queue
    /// </summary>
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXEmailQueues : PersistentQUAVONEXEmailQueues
    {
        #region Constructors        
        public QUAVONEXEmailQueues()
        {
        }
        #endregion

        #region Methods


         
        /// <summary>
        /// The Email is kept only as XML text in EmailObject, so readers must deserialize it.
        /// Update writes the row at once, outside any transaction.
        /// </summary>
        public static QUAVONEXEmailQueue Push(Email Email)
        {
            var EmailQueue = new QUAVONEXEmailQueue()
            {
                Created = DateTime.Now,
                CreatedBy = Sage.Accounting.Application.ActiveUserName,
                EmailObject = Draroro.XML.Serialisation.XmlSerializeToString(Email)
            };
                EmailQueue.Update();
            return EmailQueue;
        }

        /// <summary>
        /// Returns null when no row is waiting.
        /// </summary>
        public static QUAVONEXEmailQueue Pop()
        {
            QUAVONEXEmailQueue Queue = null;
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                var EQ = new QUAVONEXEmailQueues();
                // Only rows whose Processed is null qualify, and Max = 1 with the sort on Created
                // returns a single row, so each call claims at most one email.
                EQ.Query.Filters.Add(new Filter("Processed", (object)null));
                EQ.Query.Sorts.Add(new Sort("Created", true));
                EQ.Query.Max = 1;
                EQ.Find();
                Queue = EQ.First;
                if (Queue != null)
                {
                    Queue.Processed = DateTime.Now;
                    Queue.ProcessedBy = Sage.Accounting.Application.ActiveUserName;
                    Queue.Update();
                }
                // The lookup, the stamp and the save share this transaction and are committed
                // together.
                Transaction.Commit();


            }
            return Queue;

        }
        /// <summary>
        /// Email must not be null. The row is found by its key and stamped even if it was already
        /// processed, which overwrites the earlier time and user. Null comes back only when the key
        /// matches no row.
        /// </summary>
        public static QUAVONEXEmailQueue Pop(QUAVONEXEmailQueue Email)
        {
            QUAVONEXEmailQueue Queue = null;
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                var EQ = new QUAVONEXEmailQueues();
                EQ.Query.Filters.Add(new Filter("QUAVONEXEmailQueue", Email.QUAVONEXEmailQueue));
                EQ.Find();
                Queue = EQ.First;
                if (Queue != null)
                {
                    Queue.Processed = DateTime.Now;
                    Queue.ProcessedBy = Sage.Accounting.Application.ActiveUserName;
                    Queue.Update();
                }
                Transaction.Commit();


            }
            return Queue;

        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXEmailQueue First
        {
            get
            {
                return (QUAVONEXEmailQueue)base.First;
            }
        }
        /// <summary>
        /// Creates a blank row object as the query owner on first access and reuses it after that.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner
        {
            get
            {
                if (Query.Owner == null)
                {
                    Query.Owner = new QUAVONEXEmailQueue();
                }
                return Query.Owner;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXEmailQueue this[int index]
        {
            get
            {
                return (QUAVONEXEmailQueue)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}
