/*
 * Licensed modules as a ulong flag set, where each member after SiteSpecific owns one bit, so a
 * licence can hold any mix of them, tested with bitwise AND; the Description text gives each
 * module's display name.
 */
namespace Draroro.Sage200
{
    #region Using Directives

    using System;
    using System.ComponentModel;

    #endregion

    /// <summary>
    /// Draroro.Sage200.LicenseTypeEnum
    /// </summary>
    [Flags]
    public enum LicenseTypeEnum
        : ulong
    {
        /// <summary>
        /// SiteSpecific is 0, so it means no module bits are set: x &amp; SiteSpecific is always 0,
        /// HasFlag(SiteSpecific) is true for every value, and only x == SiteSpecific detects it.
        /// </summary>
        [Description("Site Specific")]
        SiteSpecific = ulong.MinValue,

        [Description("Royalties")]
        Royalties = 1UL << 1,

        [Description("Carriers")]
        Carriers = 1UL << 2,

        [Description("Elane")]
        Elane = 1UL << 3,

        [Description("Maxoptra")]
        Maxoptra = 1UL << 4,

        [Description("Docusign")]
        DocuSign = 1UL << 6,

        [Description("Creditsafe")]
        CreditSafe = 1UL << 7,

        [Description("API")]
        API = 1UL << 8,

        [Description("Transport Manager")]
        Transport = 1UL << 10,

        [Description("Third Party Logistics")]
        ThirdPartyLogistics = 1UL << 11,

        [Description("Channels")]
        Channels = 1UL << 13,

        [Description("Zencargo")]
        Zencargo = 1UL << 14,

        [Description("EU VAT Contra Invoicing")]
        EUVATContraInvoicing = 1UL << 15,
        /// <summary>
        /// The blank line that follows does not detach this attribute; it still applies to
        /// PackBench.
        /// </summary>
        [Description("Pack Bench")]

        PackBench = 1UL << 16,

        [Description("Customer Stock Item")]
        CustomerStockItems = 1UL << 17,

        [Description("Debit Notes")]
        DebitNotes = 1UL << 19,

        [Description("Stock Forecasting")]
        StockForecasting = 1UL << 20,

        [Description("Batch Stock Transfer")]
        BatchStockTransfer = 1UL << 21,

        [Description("Report Automation")]
        ReportAutomation = 1UL << 23,

        [Description("Archiving")]
        Archiving = 1UL << 24,

        [Description("CIN7")]
        CIN7 = 1UL << 25,

        [Description("Retail")]
        Retail = 1UL << 26,

        [Description("Obbezo CRM Extensions")]
        ObbezoCRMExtensions = 1UL << 27,

        [Description("Head Office Allocations")]
        HeadOfficeAllocations = 1UL << 28,

        [Description("Bank of England Exchange Rates")]
        BankOfEnglandExchangeRates = 1UL << 29,

        [Description("ElneTia")]
        ElneTia = 1UL << 30,

        /// <summary>
        /// 1UL &lt;&lt; 31 = 2147483648 is one past int.MaxValue, which the ulong base holds, and
        /// bits up to 63 remain available for new members.
        /// </summary>
        [Description("Direct Debit")]
        DirectDebit = 1UL << 31,
    }
}
