/*
 * Enumerates eight targets for an analysis code mapping, with All first at value 0, each carrying
 * a readable Description string.
 */
namespace Draroro.Sage200
{
    #region Using Directives

    using System.ComponentModel;

    #endregion

    public enum AnalysisCodeMappingFriendlyClassNameEnum
    {
        [Description("All")]
        All,

        [Description("Customer")]
        Customer,

        [Description("Supplier")]
        Supplier,

        /// <summary>
        /// Description text can differ from the member name, so SOPDocument displays as "SOP
        /// Document".
        /// </summary>
        [Description("SOP Document")]
        SOPDocument,

        [Description("POP Document")]
        POPDocument,

        [Description("Stock Tran")]
        StockTran,

        [Description("Stock Item")]
        StockItem,

        [Description("Nominal Account")]
        NominalAccount
    }
}
