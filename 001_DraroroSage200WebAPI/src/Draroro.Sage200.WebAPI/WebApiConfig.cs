/*
 * Replaces Web API's assembly and controller-type resolvers so plugin controllers are found. It
 * also wraps every filter provider for authorisation, adds bearer-token handling, and maps
 * attribute routes and then the default "v1/{company}/{controller}/{id}" route.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using Draroro.Sage200.WebAPI.Models;

namespace Draroro.Sage200.WebAPI {
	public static class WebApiConfig {
		public static void Register(HttpConfiguration config) {
			config.Services.Replace(typeof(IAssembliesResolver), new AssembliesResolver());
			config.Services.Replace(typeof(IHttpControllerTypeResolver), new ControllerTypeResolver());

			// Every registered filter provider is wrapped in an AuthorizationFilterProvider.
			var filterProviders = config.Services.GetFilterProviders()
				.Select(p => (object)new AuthorizationFilterProvider(p))
				.ToArray();

			// ReplaceRange removes the original providers, so each filter is supplied only through
			// its wrapper rather than twice.
			config.Services.ReplaceRange(typeof(IFilterProvider), filterProviders);

			// Bearer tokens from /oauth/token.
			config.MessageHandlers.Add(new BearerTokenHandler());

			// Web API 2 attribute routing.
			config.MapHttpAttributeRoutes();

			config.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "v1/{company}/{controller}/{id}",
				defaults: new { id = RouteParameter.Optional }
			);
		}
	}
}
