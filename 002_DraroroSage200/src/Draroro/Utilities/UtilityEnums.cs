/*
 * Lists utility features, each given its own bit so that any set of them can be combined into one
 * int mask with bitwise OR and tested with AND.
 */
namespace Draroro.Sage200.Models
{
    #region "Using Directives"


    using Sage.Accounting;
    using Sage.Accounting.Nominal;
    using Sage.ObjectStore.Controls;

    #endregion

    /// <summary>
    /// Twenty-three members use bits 0 to 22, one bit each, so no two share a bit.
    /// </summary>
    public enum UtilityEnum
    {
        CreateStockItemsInWarehouse = 1 << 0,
        AddItemAndBinToStockTake = 1 << 1,

        ViewRequestedDeliveryDateForSopStockItems = 1 << 2,
        ViewRequestedDeliveryDateForPopStockItems = 1 << 3,

        SetDefaultSopWarehouse = 1 << 4,
        SetDefaultPopWarehouse = 1 << 5,

        CopySopDeliveryDatesToLines = 1 << 6,
        CopyPopDeliveryDatesToLines = 1 << 7,

        /// <summary>
        /// The four SOP save steps each go one stage further, acknowledge, despatch, invoice, post,
        /// on bits 8 to 11.
        /// </summary>
        SopSaveAndAcknowledge = 1 << 8,
        SopSaveAndDespatch = 1 << 9,
        SopSaveDespatchAndInvoice = 1 << 10,
        SopSaveDespatchInvoiceAndPost = 1 << 11,

        PopSaveAndPrint = 1 << 12,
        PopSaveAndReceive = 1 << 13,
        PopSaveReceiveAndMatchInvoice = 1 << 14,
        PopSaveReceiveMatchInvoiceAndPost = 1 << 15,

        SopSaveReturnAndReceive = 1 << 16,
        SopSaveReturnReceiveAndCredit = 1 << 17,
        SopSaveReturnReceiveCreditAndPost = 1 << 18,

        PopSaveReturnAndDespatch = 1 << 19,
        PopSaveReturnDespatchAndMatchCredit = 1 << 20,
        PopSaveReturnDespatchMatchCreditAndPost = 1 << 21,

        /// <summary>
        /// Highest bit used, 1 &lt;&lt; 22 = 4194304, so every combination stays well inside int
        /// range.
        /// </summary>
        ShowUrnAfterPostingLedgerInstrument = 1 << 22
    }
}
