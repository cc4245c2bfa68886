/*
 * Declares a delegate type for handlers taking a sender and StockItemLookupSelectedEventArgs, in
 * the usual .NET event pattern.
 */
namespace Draroro.Sage200.Controls
{
    #region Using Directives

    using Sage.Accounting.Stock;

    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;

    using System.Windows.Forms;

    #endregion

    public delegate void StockItemSelectedEventHandler(object sender, StockItemLookupSelectedEventArgs args);
}
