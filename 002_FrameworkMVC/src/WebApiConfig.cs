using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace FrameworkMVC
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Rota padrão da Web API: api/{controller}/{id} (o prefixo "api" é o que MvcApplication usa para ligar a sessão).
        /// O handler da rota pede a sessão (IRequiresSessionState): o módulo de sessão do Mono só olha o handler, não o
        /// SetSessionStateBehavior de MvcApplication.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            ).RouteHandler = new RotaComSessao();
        }

        class HandlerComSessao : HttpControllerHandler, IRequiresSessionState
        {
            public HandlerComSessao(RouteData routeData) : base(routeData) { }
        }

        class RotaComSessao : HttpControllerRouteHandler
        {
            protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new HandlerComSessao(requestContext.RouteData);
            }
        }
    }
}
