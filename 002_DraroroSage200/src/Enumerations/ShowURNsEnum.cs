/*
 * Ledger entry flags, sales in bits 0 to 3 and purchase in bits 4 to 7, so SalesLedgerInvoice |
 * PurchaseLedgerInvoice = 17.
 */
namespace Draroro.Sage200
{
    #region Using Directives

    using System;

    #endregion

    [Flags]
    public enum ShowURNsEnum
    {
        SalesLedgerInvoice = 1 << 0,
        SalesLedgerCreditNote = 1 << 1,
        SalesLedgerReceipt = 1 << 2,
        SalesLedgerPayment = 1 << 3,

        PurchaseLedgerInvoice = 1 << 4,
        PurchaseLedgerCreditNote = 1 << 5,
        PurchaseLedgerReceipt = 1 << 6,
        PurchaseLedgerPayment = 1 << 7
    }
}
