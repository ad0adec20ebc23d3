using System.Web.Http;

namespace FrameworkMVC
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Rota padrão da Web API: api/{controller}/{id} (o prefixo "api" é o que MvcApplication usa para ligar a sessão).
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
