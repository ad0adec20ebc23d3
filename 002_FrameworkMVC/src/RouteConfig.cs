/*
 * Registers the application's routes: .axd resource requests bypass MVC, and other URLs map as
 * controller/action/id.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace FrameworkMVC
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // An empty URL resolves to Home/Index with no id.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );

        }
    }
}
