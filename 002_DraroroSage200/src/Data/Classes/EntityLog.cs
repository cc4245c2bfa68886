/*
 * Records and reads log entries that tie a message to a module, an entity and a numeric key. The
 * static CreateEntry turns loose object arguments into strings and a long, then builds one
 * QUAVONEXEntityLog and calls Update on it. The collection's First, indexer and Owner members hand
 * back QUAVONEXEntityLog-typed items rather than base persistent objects.
 */
using System;
using Sage.ObjectStore;
using Sage.Accounting;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Draroro.Sage200
{
    /// <summary>
    /// Persistent class that holds Sage 200 entity log
    /// </summary>
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXEntityLogs : PersistentQUAVONEXEntityLogs
    {
        #region Constructors        
        public QUAVONEXEntityLogs()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Create an Entity log for a module, entity and key
        /// </summary>
        /// <param name="Module"></param>
        /// <param name="Entity"></param>
        /// <param name="Key"></param>
        /// <param name="Message"></param>
        public static void CreateEntry(Object Module, Object Entity, Object Key, string Message)
        {
            // Defaults stand when inputs are missing: an empty module name and key 0.
            var ModuleName = "";
            long entityKey = 0;
            if (Module != null)
            {
                ModuleName = Module.ToString();
            }
            if (Key != null)
            {
                // When parsing fails, TryParse leaves entityKey at 0; Key 42 gives 42, while Key
                // "ABC" gives 0.
                long.TryParse(Key.ToString(), out entityKey);
            }

            // A null Entity means no entry is created at all, even when Module and Key are
            // supplied.
            if (Entity != null)
            {
                var entry = new QUAVONEXEntityLog()
                {
                    CreatedDateTime = Sage.Common.Clock.Now,
                    Module = ModuleName,
                    Entity = Entity.ToString(),
                    EntityKey = entityKey,
                    Message = Message
                };
                entry.Update();
            }


        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXEntityLog First
        {
            get
            {
                return (QUAVONEXEntityLog)base.First;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner
        {
            get
            {
                // The owner prototype is created on first access only and then reused by the
                // query.
                if (Query.Owner == null)
                {
                    Query.Owner = new QUAVONEXEntityLog();
                }
                return Query.Owner;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXEntityLog this[int index]
        {
            get
            {
                // The cast expects every stored item to be a QUAVONEXEntityLog.
                return (QUAVONEXEntityLog)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}
