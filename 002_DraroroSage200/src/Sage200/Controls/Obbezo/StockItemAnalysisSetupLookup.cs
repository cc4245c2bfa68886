/*
 * Declares a delegate type for handlers taking a sender and StockItemAnalysisSetupLookupEventArgs,
 * in the usual .NET event pattern.
 */
namespace Draroro.Sage200.Controls.Obbezo
{
    #region Using Directives

    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;

    using System.Windows.Forms;

    using Draroro.Sage200.Controls;

    #endregion

    public delegate void StockItemAnalysisSetupLookupEventHandler(object sender, StockItemAnalysisSetupLookupEventArgs e);
}
