/*
 * Hooks the purchase ledger invoice form into ShowURNAfterPosting with the PurchaseLedgerInvoice
 * option.
 */
using Draroro.Sage200.Customisations.Trading;

namespace Draroro.Sage200.Customisations.PurchaseLedger
{
    public class Invoice : ShowURNAfterPosting
    {
        public Invoice(Sage.Common.Amendability.AmendableForm Form) : base(Form, ShowURNsEnum.PurchaseLedgerInvoice)
        {

        }
    }
}
