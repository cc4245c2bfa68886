// Stands in for Sage 200's Sage.Accounting.Exceptions: the business warnings the add-on catches or allows.
using System;

namespace Sage.Accounting.Exceptions
{
    public class StockItemHoldingBelowMinimumLevelException : Exception
    {
        public StockItemHoldingBelowMinimumLevelException() : base("The stock item holding would fall below its minimum level.") { }
    }

    public class StockItemHoldingBelowReorderLevelException : Exception
    {
        public StockItemHoldingBelowReorderLevelException() : base("The stock item holding would fall below its re-order level.") { }
    }

    public class StockItemHoldingExceedsMaximumException : Exception
    {
        public StockItemHoldingExceedsMaximumException() : base("The stock item holding would exceed its maximum level.") { }
    }
}
