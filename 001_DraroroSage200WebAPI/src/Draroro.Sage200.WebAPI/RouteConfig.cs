/*
 * Registers the MVC routes. Requests for .axd handlers bypass routing, and every other URL starts
 * with a company segment; "/" maps to company 0, HomeController, Index.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Draroro.Sage200.WebAPI
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{company}/{controller}/{action}/{id}",
                defaults: new { company = 0, controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
