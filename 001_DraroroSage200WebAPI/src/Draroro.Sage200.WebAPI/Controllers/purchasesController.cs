/*
 * Creates and moves purchase orders and returns. Creation takes the whole request; every later
 * action first resolves {documentNo} to the existing order or return and passes it with the body
 * to PurchaseDocumentCoordinator inside Answer, which answers an ApiException with its status. A
 * return's goods go back through ReturnGoods and its credit through Credit, mirroring Receive and
 * Invoice on orders.
 */
using System.Web.Http;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Models.POP;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>Purchase orders and returns (PurchaseDocumentCoordinator), by document number.</summary>
	[RoutePrefix("Companies/{company}")]
	public class purchasesController : CompanyApiController {
		[HttpPost, Route("PurchaseOrders")]
		public IHttpActionResult CreateOrder(string company, PurchaseDocumentRequest request) {
			return Answer(() => PurchaseDocumentCoordinator.CreateOrder(request ?? new PurchaseDocumentRequest()));
		}

		[HttpPost, Route("PurchaseReturns")]
		public IHttpActionResult CreateReturn(string company, PurchaseDocumentRequest request) {
			return Answer(() => PurchaseDocumentCoordinator.CreateReturn(request ?? new PurchaseDocumentRequest()));
		}

		[HttpPut, Route("PurchaseOrders/{documentNo}")]
		public IHttpActionResult UpdateOrder(string company, string documentNo, PurchaseDocumentHeaderUpdate update) {
			// The same header update serves orders and returns and only the resolver differs, so a
			// return number sent on the order route is looked up as an order.
			return Answer(() => PurchaseDocumentCoordinator.UpdateHeader(Resolve.PurchaseOrder(documentNo), update ?? new PurchaseDocumentHeaderUpdate()));
		}

		[HttpPut, Route("PurchaseReturns/{documentNo}")]
		public IHttpActionResult UpdateReturn(string company, string documentNo, PurchaseDocumentHeaderUpdate update) {
			return Answer(() => PurchaseDocumentCoordinator.UpdateHeader(Resolve.PurchaseReturn(documentNo), update ?? new PurchaseDocumentHeaderUpdate()));
		}

		[HttpPost, Route("PurchaseOrders/{documentNo}/Receive")]
		public IHttpActionResult Receive(string company, string documentNo, ReceiveRequest request) {
			// Unlike the other actions, Receive and ReturnGoods pass the body unchanged, so a call
			// with no body gives the coordinator null.
			return Answer(() => PurchaseDocumentCoordinator.Receive(Resolve.PurchaseOrder(documentNo), request));
		}

		[HttpPost, Route("PurchaseReturns/{documentNo}/Return")]
		public IHttpActionResult ReturnGoods(string company, string documentNo, ReceiveRequest request) {
			return Answer(() => PurchaseDocumentCoordinator.ReturnGoods(Resolve.PurchaseReturn(documentNo), request));
		}

		[HttpPost, Route("PurchaseOrders/{documentNo}/Invoice")]
		public IHttpActionResult Invoice(string company, string documentNo, InvoiceRequest request) {
			return Answer(() => PurchaseDocumentCoordinator.Invoice(Resolve.PurchaseOrder(documentNo), request ?? new InvoiceRequest()));
		}

		[HttpPost, Route("PurchaseReturns/{documentNo}/Credit")]
		public IHttpActionResult Credit(string company, string documentNo, InvoiceRequest request) {
			return Answer(() => PurchaseDocumentCoordinator.Credit(Resolve.PurchaseReturn(documentNo), request ?? new InvoiceRequest()));
		}
	}
}
