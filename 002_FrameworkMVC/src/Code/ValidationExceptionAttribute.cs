/*
 * Handles an exception thrown by an action it decorates, marks it handled and answers with status
 * 500. A validation exception on an AJAX request becomes a JSON object holding the message and the
 * details from GetDetailsAsJson. Any other exception goes into an ExceptionModel with message and
 * stack trace, and the framework's own exception types add their type name and method. AJAX
 * requests receive that model as JSON, the session exception redirects to the root, and everything
 * else renders the Error view.
 */
using FrameworkMVC.Models;
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC.Code
{
    public sealed class ValidationExceptionAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            if (filterContext.Exception is IxviniaWebValidationException && filterContext.HttpContext.Request.IsAjaxRequest())
            {
                // Clearing the response and the server error and setting ExceptionHandled keeps
                // ASP.NET from running its own error handling. TrySkipIisCustomErrors stops IIS
                // from replacing the 500 body with its custom error page.
                filterContext.HttpContext.Response.Clear();
                filterContext.HttpContext.Server.ClearError();
                filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
                filterContext.ExceptionHandled = true;
                var data = new JsonResult();
                data.JsonRequestBehavior = JsonRequestBehavior.AllowGet;

                // An anonymous object is used here so the extra Detalhes field can be sent
                // alongside the label and message.
                data.Data = new
                {
                    Exception = "IxviniaWebValidation",
                    Mensagem = filterContext.Exception.Message,
                    Detalhes = (filterContext.Exception as IxviniaWebValidationException).GetDetailsAsJson()
                };

                filterContext.HttpContext.Response.StatusCode = 500;
                filterContext.Result = data;
            }
            else
            {
                filterContext.HttpContext.Response.Clear();
                filterContext.HttpContext.Server.ClearError();
                filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
                filterContext.ExceptionHandled = true;
                var exceptionModel = new ExceptionModel();

                // If no exception is present, the model is sent without a message or stack trace.
                if (filterContext.Exception != null)
                {
                    exceptionModel.Exception = "Exception";
                    exceptionModel.Mensagem = filterContext.Exception.Message;
                    exceptionModel.StackTrace = filterContext.Exception.StackTrace;
                    if (filterContext.Exception is IxviniaWebException)
                    {
                        // For the framework exception types, the concrete class name replaces the
                        // generic label. The method name comes from the exception's captured stack
                        // frame, but only when one was recorded.
                        exceptionModel.Exception = filterContext.Exception.GetType().Name;
                        var st = ((IxviniaWebException)filterContext.Exception).StackFrame;
                        if (st != null)
                            exceptionModel.Metodo = st.GetMethod().Name;
                    }
                }

                filterContext.HttpContext.Response.StatusCode = 500;
                if (filterContext.RequestContext.HttpContext.Request.IsAjaxRequest())
                {
                    var result = new JsonResult();

                    result.Data = exceptionModel;
                    result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                    filterContext.Result = result;
                }
                else
                {
                    if (filterContext.Exception is IxviniaWebSessionException)
                    {
                        // RedirectResult sets its own redirect status, replacing the 500 set
                        // above.
                        var redirecionar = new RedirectResult(VirtualPathUtility.ToAbsolute("~/"));
                        filterContext.Result = redirecionar;
                    }
                    else
                    {
                        var result = new ViewResult();
                        result.ViewName = "Error";
                        // The Error view reads the original exception from ViewBag.Exception.
                        result.ViewBag.Exception = filterContext.Exception;
                        filterContext.Result = result;
                    }
                }
            }
        }
    }
}
