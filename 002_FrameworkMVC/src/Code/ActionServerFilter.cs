/*
 * Action filter that runs after each action executes, reads the string form of the request's
 * matched route, and then hands off to the base filter behaviour.
 */
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC.Code
{
    public class ActionServerFilter : ActionFilterAttribute, IActionFilter
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            SetarTipoRequest(filterContext);

            base.OnActionExecuted(filterContext);
        }


        private void SetarTipoRequest(ActionExecutedContext filterContext)
        {
            //Obtém os dados para uma URL criada pelo método MapRoute
            string stringRouteData = filterContext.RequestContext.RouteData.Route.ToString();            
        }
    }
}
