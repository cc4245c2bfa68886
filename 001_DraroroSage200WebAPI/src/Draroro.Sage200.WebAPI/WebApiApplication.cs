/*
 * Runs the application's start-up and shutdown. Start-up initialises the plugin host, configures
 * logging, and sweeps plugin assemblies before registering Web API, MVC filters, routes and
 * bundles. It then preloads the Sage services unless the plugin host owns that step.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Optimization;
using System.Web.Http;
using Draroro.Sage200.WebAPI;
using Sage.Web.Services.AutoStartProvider;
using Draroro.Sage200.WebAPI.Models;


namespace Draroro.Sage200.WebAPI {
	public class WebApiApplication : System.Web.HttpApplication {
		protected void Application_Start() {
			PluginHost.Initialise();

			LoggingConfig.Register();

			// The sweep runs before Web API registration, so later assembly lookups reuse its
			// result without sweeping again.
			AssembliesResolver.EnsureSwept();

			AreaRegistration.RegisterAllAreas();
			GlobalConfiguration.Configure(WebApiConfig.Register);
			FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
			RouteConfig.RegisterRoutes(RouteTable.Routes);
			BundleConfig.RegisterBundles(BundleTable.Bundles);

			if (!PluginHost.OwnsSageSync) {
				SagePreLoad();
			}
		}

		protected void Application_End() {
			PluginHost.Shutdown();
		}

		private void SagePreLoad() {
			new ServiceAutoStart().Preload(new string[] { });
		}
	}
}
