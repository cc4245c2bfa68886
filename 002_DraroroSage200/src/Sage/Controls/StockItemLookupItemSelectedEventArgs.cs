/*
 * Event data that carries one AnalysisCodeValue, set by whoever raises the event and read by its
 * handlers.
 */
namespace Draroro.Sage200.Controls
{
    using System;
    using Sage.Accounting.Common;
    using Sage.Accounting.Stock;
    using Sage.Common.Controls;
    using Sage.ObjectStore.Builder;
    using Sage.ObjectStore.Controls;

    /// <summary>
    /// Provides data for the AnalysisCodeValue Selected event.
    /// </summary>
    public class AnalysisCodeValueLookupItemSelectedEventArgs : System.EventArgs
    {
        /// <summary>
        /// This is null until assigned, because no constructor sets it.
        /// </summary>
        public AnalysisCodeValue AnalysisCodeValue
        {
            get;
            set;
        }
    }
}
