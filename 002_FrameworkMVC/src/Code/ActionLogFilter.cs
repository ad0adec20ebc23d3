/*
 * Declares an MVC action filter attribute that adds nothing to ActionFilterAttribute's defaults.
 */
using System.Web.Mvc;

namespace FrameworkMVC.Code
{
    public class ActionLogFilter : ActionFilterAttribute, IActionFilter
    {
        public ActionLogFilter()
        {
        }
    }
}
