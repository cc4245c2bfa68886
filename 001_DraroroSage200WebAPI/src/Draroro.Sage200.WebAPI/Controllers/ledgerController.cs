/*
 * Posts ledger entries straight to a customer's or supplier's account. Each action resolves the
 * {account} from the route to a Sage customer or supplier, swaps a missing body for an empty
 * request, and hands both to the matching LedgerCoordinator method inside Answer. The company
 * parameter is unused in the bodies; the CompanySession filter reads it from the action arguments
 * and connects before the action runs. Resolution sits inside the job given to Answer, so an
 * ApiException it raises is answered with its status, just like one from the coordinator.
 */
using System.Web.Http;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Models.Ledger;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>Invoices, credit notes, receipts and payments posted to a customer's or supplier's account (LedgerCoordinator).</summary>
	[RoutePrefix("Companies/{company}")]
	public class ledgerController : CompanyApiController {
		[HttpPost, Route("Customers/{account}/Invoices")]
		public IHttpActionResult SalesInvoice(string company, string account, InstrumentRequest request) {
			// The null-coalesce means a POST with no body reaches the coordinator as a request
			// with default values rather than null.
			return Answer(() => LedgerCoordinator.SalesInvoice(Resolve.Customer(account), request ?? new InstrumentRequest()));
		}

		[HttpPost, Route("Customers/{account}/CreditNotes")]
		public IHttpActionResult SalesCreditNote(string company, string account, InstrumentRequest request) {
			return Answer(() => LedgerCoordinator.SalesCreditNote(Resolve.Customer(account), request ?? new InstrumentRequest()));
		}

		[HttpPost, Route("Customers/{account}/Receipts")]
		public IHttpActionResult SalesReceipt(string company, string account, BankInstrumentRequest request) {
			// Receipts and payments take a BankInstrumentRequest, while invoices and credit notes
			// take an InstrumentRequest.
			return Answer(() => LedgerCoordinator.SalesReceipt(Resolve.Customer(account), request ?? new BankInstrumentRequest()));
		}

		[HttpPost, Route("Customers/{account}/Payments")]
		public IHttpActionResult SalesPayment(string company, string account, BankInstrumentRequest request) {
			return Answer(() => LedgerCoordinator.SalesPayment(Resolve.Customer(account), request ?? new BankInstrumentRequest()));
		}

		[HttpPost, Route("Suppliers/{account}/Invoices")]
		public IHttpActionResult PurchaseInvoice(string company, string account, InstrumentRequest request) {
			return Answer(() => LedgerCoordinator.PurchaseInvoice(Resolve.Supplier(account), request ?? new InstrumentRequest()));
		}

		[HttpPost, Route("Suppliers/{account}/CreditNotes")]
		public IHttpActionResult PurchaseCreditNote(string company, string account, InstrumentRequest request) {
			return Answer(() => LedgerCoordinator.PurchaseCreditNote(Resolve.Supplier(account), request ?? new InstrumentRequest()));
		}

		[HttpPost, Route("Suppliers/{account}/Payments")]
		public IHttpActionResult PurchasePayment(string company, string account, BankInstrumentRequest request) {
			return Answer(() => LedgerCoordinator.PurchasePayment(Resolve.Supplier(account), request ?? new BankInstrumentRequest()));
		}

		[HttpPost, Route("Suppliers/{account}/Receipts")]
		public IHttpActionResult PurchaseReceipt(string company, string account, BankInstrumentRequest request) {
			return Answer(() => LedgerCoordinator.PurchaseReceipt(Resolve.Supplier(account), request ?? new BankInstrumentRequest()));
		}
	}
}
