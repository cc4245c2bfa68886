/*
 * Hooks the purchase ledger payment form into ShowURNAfterPosting with the PurchaseLedgerPayment
 * option.
 */
using Draroro.Sage200.Customisations.Trading;

namespace Draroro.Sage200.Customisations.PurchaseLedger
{
    public class Payment : ShowURNAfterPosting
    {
        public Payment(Sage.Common.Amendability.AmendableForm Form) : base(Form, ShowURNsEnum.PurchaseLedgerPayment)
        {

        }
    }
}
