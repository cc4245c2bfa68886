using System;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    /// <summary>
    /// One analysis code condition of an entity's filter: the slot must hold Value, or one of its IN values when Value is empty
    /// </summary>
    public class QUAVONEXAnalysisCodeFilter : PersistentQUAVONEXAnalysisCodeFilter
    {
        #region Constructors
        public QUAVONEXAnalysisCodeFilter() : base() { }

        public QUAVONEXAnalysisCodeFilter(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }
        #endregion
    }
}
