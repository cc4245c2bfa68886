/*
 * Adds HandleErrorAttribute as a global MVC filter, so unhandled action exceptions show the error
 * view when custom errors are on.
 */
using System.Web;
using System.Web.Mvc;

namespace Draroro.Sage200.WebAPI
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
