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

    public class StockLevelBelowZeroException : Exception
    {
        public StockLevelBelowZeroException() : base("The stock level would fall below zero.") { }
    }

    public class InsufficientFreeStockException : Exception
    {
        public InsufficientFreeStockException() : base("There is not enough free stock.") { }
    }

    public class StockItemHoldingInsufficientDUPEException : Exception
    {
        public StockItemHoldingInsufficientDUPEException() : base("The stock item holding is insufficient.") { }
    }

    public class IdenticalCreditDebitCodesException : Exception
    {
        public IdenticalCreditDebitCodesException() : base("The credit and debit nominal codes are the same.") { }
    }
}
