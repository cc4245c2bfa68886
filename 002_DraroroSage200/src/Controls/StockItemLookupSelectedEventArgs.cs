/*
 * Event data that carries one StockItem, set by whoever raises the event.
 */
namespace Draroro.Sage200.Controls
{
    using Sage.Accounting.Stock;
    using System;

    public class StockItemLookupSelectedEventArgs : EventArgs
    {
        public StockItem StockItem { get; set; }
    }
}
