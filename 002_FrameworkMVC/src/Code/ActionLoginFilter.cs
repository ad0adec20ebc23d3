/*
 * Runs before each action it decorates and blocks the request when the user is not authenticated
 * or no current database connection is set on ConfigurationApplication. Actions marked
 * NaoUtilizarLogin or AllowAnonymous pass through. Actions whose name starts with Impressao also
 * pass when the user agent contains WCPP/. A blocked AJAX call gets a 500 status with a JSON
 * ExceptionModel, and any other blocked request is redirected to the application root.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC.Code
{
    public class ActionLoginFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // With inherit set to false, only attributes declared on the action itself count.
            if (!filterContext.ActionDescriptor.GetCustomAttributes(typeof(NaoUtilizarLogin), false).Any())
            {
                if (filterContext.HttpContext.User.Identity.IsAuthenticated == false ||
                     ConfigurationApplication.ConexaoBancoAtual == null)
                {
                    var userAgent = filterContext.HttpContext.Request.UserAgent;
                    if (userAgent != null && userAgent.Contains("WCPP/") &&
                        filterContext.ActionDescriptor.ActionName.StartsWith("Impressao"))
                        return;
                    var attributes = filterContext.ActionDescriptor.GetCustomAttributes(false);

                    // The if below has no braces, so its whole if/else is the single statement
                    // this check guards.
                    if (!attributes.Any(x => x is AllowAnonymousAttribute))
                        //testa se a ação possui decorator pra se abster desse filtro

                        if (filterContext.RequestContext.HttpContext.Request.IsAjaxRequest())
                        {
                            var ex = new ExceptionModel();
                            ex.Exception = "IxviniaWebSessionException";
                            ex.Mensagem = "Conexão atual está nula, realize o logon novamente";
                            // With status 500, the AJAX caller receives the JSON as an error
                            // response. AllowGet is needed because JsonResult otherwise refuses
                            // GET requests.
                            filterContext.HttpContext.Response.StatusCode = 500;
                            var data = new JsonResult
                            {
                                Data = ex,
                                JsonRequestBehavior = JsonRequestBehavior.AllowGet
                            };
                            filterContext.Result = data;
                        }
                        else
                        {
                            var redirecionar = new RedirectResult(VirtualPathUtility.ToAbsolute("~/"));
                            filterContext.Result = redirecionar;
                        }
                }
            }

            // Setting filterContext.Result above stops the action from running; the base call
            // happens on every path.
            base.OnActionExecuting(filterContext);
        }
    }
}
