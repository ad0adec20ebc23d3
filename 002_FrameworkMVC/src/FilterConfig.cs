/*
 * Registers HandleErrorAttribute globally so every MVC action gets its error handling.
 */
using System.Web.Mvc;

namespace FrameworkMVC {
    public class FilterConfig {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters) {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
