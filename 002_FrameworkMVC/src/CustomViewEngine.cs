/*
 * A Razor view engine that looks up views and partial views only in the Formularios and
 * ConsultaSimples folders, for both .cshtml and .vbhtml files.
 */
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC
{
    public class CustomViewEngine : RazorViewEngine
    {
        public CustomViewEngine()
        {
            string[] locations = { "~/Views/Formularios/{0}.cshtml", "~/Views/Formularios/{0}.vbhtml", 
                                   "~/Views/ConsultaSimples/{0}.cshtml", "~/Views/ConsultaSimples/{0}.vbhtml" 
                                 };
            // Locations are tried in order, so a Formularios view wins over a ConsultaSimples view
            // with the same name.
            base.PartialViewLocationFormats = locations;
            base.ViewLocationFormats = locations;
        }
    }
}
