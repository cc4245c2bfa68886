/*
 * Hooks the purchase ledger receipt form into ShowURNAfterPosting with the PurchaseLedgerReceipt
 * option.
 */
using Draroro.Sage200.Customisations.Trading;

namespace Draroro.Sage200.Customisations.PurchaseLedger
{
    public class Receipt : ShowURNAfterPosting
    {
        public Receipt(Sage.Common.Amendability.AmendableForm Form) : base(Form, ShowURNsEnum.PurchaseLedgerReceipt)
        {

        }
    }
}
