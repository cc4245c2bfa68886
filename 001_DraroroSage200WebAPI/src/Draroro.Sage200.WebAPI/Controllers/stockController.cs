using System.Web.Http;
using Draroro.Sage200.API.Coordinators;
using Draroro.Sage200.API.Models.Stock;

namespace Draroro.Sage200.WebAPI.Controllers {
	/// <summary>A stock item's levels and adjustments (StockCoordinator) on the route v1/{company}/stock/{id}, id the item code.</summary>
	public class stockController : CompanyApiController {
		public IHttpActionResult Get(string company, string id) {
			return Answer(() => StockCoordinator.Levels(Resolve.StockItem(id)));
		}

		public IHttpActionResult Post(string company, string id, AdjustmentRequest request) {
			return Answer(() => StockCoordinator.Adjust(Resolve.StockItem(id), request ?? new AdjustmentRequest()));
		}
	}
}
