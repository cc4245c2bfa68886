/*
 * Five linked transaction kinds, numbered 0 to 4 in declaration order, each with a spaced
 * Description for display.
 */
namespace Draroro.Sage200
{
    using System.ComponentModel;

    public enum LinkedTransactionTypeEnum
    {
        [Description("Receipt")]
        Receipt,

        [Description("Payment")]
        Payment,

        [Description("Receipt Variance")]
        ReceiptVariance,

        [Description("Payment Variance")]
        PaymentVariance,

        [Description("Exchange Variance")]
        ExchangeVariance
    }
}
