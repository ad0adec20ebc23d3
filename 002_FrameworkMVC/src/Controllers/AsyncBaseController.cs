using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Base dos controllers assíncronos (atualização do sistema), usados antes do login.
    /// </summary>
    public class AsyncBaseController : AsyncController
    {
        /// <summary>
        /// Sob o Mono não há contexto de sincronização do ASP.NET: uma ação assíncrona (XxxAsync/XxxCompleted) termina
        /// numa thread do pool sem HttpContext.Current, que o resto do pedido (filtros, resultado, EndRequest) usa.
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (System.Web.HttpContext.Current == null)
                System.Web.HttpContext.Current = HttpContext.ApplicationInstance.Context;
            base.OnActionExecuted(filterContext);
        }
    }
}
