/*
 * Registers the script and style bundles that MVC views render by their virtual paths. These are
 * jQuery from its version-numbered file, every modernizr script, Bootstrap's script, and one CSS
 * bundle joining the Bootstrap and site stylesheets.
 */
using System.Web;
using System.Web.Optimization;

namespace Draroro.Sage200.WebAPI
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The {version} token matches the version number in the file name, so a jQuery upgrade
            // needs no change here.
            bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                        "~/Scripts/jquery-{version}.js"));

            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                      "~/Scripts/bootstrap.js"));

            bundles.Add(new StyleBundle("~/Content/css").Include(
                      "~/Content/bootstrap.css",
                      "~/Content/site.css"));
        }
    }
}
