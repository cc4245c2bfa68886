/*
 * Declares a delegate type for handlers taking a sender and
 * AnalysisCodeValueLookupItemSelectedEventArgs, in the usual .NET event pattern.
 */
namespace Draroro.Sage200.Controls
{
    #region Using Directives

    using Sage.Accounting.Analysis;

    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;

    using System.Windows.Forms;

    #endregion

    public delegate void AnalysisCodeValueSelectedEventHandler(object sender, AnalysisCodeValueLookupItemSelectedEventArgs args);
}
