// Stands in for Sage 200's Sage.Accounting.TradeLedger: the types of trading account (ledger) entries, whose values
// are the SYSTraderTranTypeID of posted ledger transactions.
namespace Sage.Accounting.TradeLedger
{
    public enum TradingAccountEntryTypeEnum
    {
        tatInvoice = 1,
        tatCreditNote = 2,
        tatReceipt = 3,
        tatPayment = 4,
        DebitCreditAdjustment = 5,
        CreditDebitAdjustment = 6,
        SalesInvoice = tatInvoice,
        SalesCredit = tatCreditNote
    }
}
