/*
 * Hooks the purchase ledger credit note form into ShowURNAfterPosting with the
 * PurchaseLedgerCreditNote option.
 */
using Draroro.Sage200.Customisations.Trading;

namespace Draroro.Sage200.Customisations.PurchaseLedger
{
    public class CreditNote : ShowURNAfterPosting
    {
        public CreditNote(Sage.Common.Amendability.AmendableForm Form) : base(Form, ShowURNsEnum.PurchaseLedgerCreditNote)
        {

        }
    }
}
