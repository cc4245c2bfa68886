/*
 * Creates and moves sales orders and returns through SalesDocumentCoordinator. After creation,
 * each action resolves {documentNo} as an order or a return according to its route and runs the
 * coordinator call inside Answer, which answers an ApiException with its status. Orders go through
 * acknowledge, allocate, despatch, invoice and post; returns go through receive, credit and post,
 * as the sales test suite drives them. The company parameter is used only by the CompanySession
 * filter.
 */
using System;
using System.Web.Http;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Models.SOP;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>Sales orders and returns (SalesDocumentCoordinator), by document number.</summary>
	[RoutePrefix("Companies/{company}")]
	public class salesController : CompanyApiController {
		[HttpPost, Route("SalesOrders")]
		public IHttpActionResult CreateOrder(string company, SalesDocumentRequest request) {
			return Answer(() => SalesDocumentCoordinator.CreateOrder(request ?? new SalesDocumentRequest()));
		}

		[HttpPost, Route("SalesReturns")]
		public IHttpActionResult CreateReturn(string company, SalesDocumentRequest request) {
			return Answer(() => SalesDocumentCoordinator.CreateReturn(request ?? new SalesDocumentRequest()));
		}

		[HttpPut, Route("SalesOrders/{documentNo}")]
		public IHttpActionResult UpdateOrder(string company, string documentNo, SalesDocumentHeaderUpdate update) {
			return Answer(() => SalesDocumentCoordinator.UpdateHeader(Resolve.SalesOrder(documentNo), update ?? new SalesDocumentHeaderUpdate()));
		}

		[HttpPut, Route("SalesReturns/{documentNo}")]
		public IHttpActionResult UpdateReturn(string company, string documentNo, SalesDocumentHeaderUpdate update) {
			return Answer(() => SalesDocumentCoordinator.UpdateHeader(Resolve.SalesReturn(documentNo), update ?? new SalesDocumentHeaderUpdate()));
		}

		[HttpPut, Route("SalesOrders/{documentNo}/DeliveryAddress")]
		public IHttpActionResult UpdateDeliveryAddress(string company, string documentNo, DeliveryAddressUpdate address) {
			// Delivery addresses can be changed on orders only; there is no matching route for
			// returns.
			return Answer(() => SalesDocumentCoordinator.UpdateDeliveryAddress(Resolve.SalesOrder(documentNo), address ?? new DeliveryAddressUpdate()));
		}

		[HttpPost, Route("SalesOrders/{documentNo}/Acknowledge")]
		public IHttpActionResult Acknowledge(string company, string documentNo) {
			// Acknowledge takes no body at all, only the resolved order.
			return Answer(() => SalesDocumentCoordinator.Acknowledge(Resolve.SalesOrder(documentNo)));
		}

		[HttpPost, Route("SalesOrders/{documentNo}/Allocate")]
		public IHttpActionResult Allocate(string company, string documentNo, LineQuantitiesRequest request) {
			// Allocate, Despatch and Receive pass the body unchanged, so a POST without one, as
			// the sales suite sends, gives the coordinator a null request.
			return Answer(() => SalesDocumentCoordinator.Allocate(Resolve.SalesOrder(documentNo), request));
		}

		[HttpPost, Route("SalesOrders/{documentNo}/Despatch")]
		public IHttpActionResult Despatch(string company, string documentNo, LineQuantitiesRequest request) {
			return Answer(() => SalesDocumentCoordinator.Despatch(Resolve.SalesOrder(documentNo), request));
		}

		[HttpPost, Route("SalesReturns/{documentNo}/Receive")]
		public IHttpActionResult Receive(string company, string documentNo, LineQuantitiesRequest request) {
			return Answer(() => SalesDocumentCoordinator.Receive(Resolve.SalesReturn(documentNo), request));
		}

		[HttpPost, Route("SalesOrders/{documentNo}/Invoice")]
		public IHttpActionResult Invoice(string company, string documentNo, DateTime? date = null) {
			// date is a simple type, so Web API binds it from the query string; when it is left
			// out, the coordinator receives null.
			return Answer(() => SalesDocumentCoordinator.Invoice(Resolve.SalesOrder(documentNo), date));
		}

		[HttpPost, Route("SalesReturns/{documentNo}/Credit")]
		public IHttpActionResult Credit(string company, string documentNo, DateTime? date = null) {
			return Answer(() => SalesDocumentCoordinator.Credit(Resolve.SalesReturn(documentNo), date));
		}

		[HttpPost, Route("SalesOrders/{documentNo}/Post")]
		public IHttpActionResult PostOrder(string company, string documentNo) {
			// Orders and returns share one Post method, and the resolver decides which document it
			// posts.
			return Answer(() => SalesDocumentCoordinator.Post(Resolve.SalesOrder(documentNo)));
		}

		[HttpPost, Route("SalesReturns/{documentNo}/Post")]
		public IHttpActionResult PostReturn(string company, string documentNo) {
			return Answer(() => SalesDocumentCoordinator.Post(Resolve.SalesReturn(documentNo)));
		}
	}
}
