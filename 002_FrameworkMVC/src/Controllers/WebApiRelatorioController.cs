/*
 * Reads the current ASP.NET session for Web API callers: the parameterless Get returns a report
 * layout stored in session state, and Get(id) returns the session ID itself.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using FrameworkMVC.Relatorios.Models;

namespace FrameworkMVC.Controllers
{
    public class WebApiRelatorioController : ApiController
    {
        [AllowAnonymous]
        public ParametrosLayoutRelatorio Get() {
            // The key is "Relatorio_" plus the session ID; a missing entry or one of another type
            // makes the as cast yield null, which is then returned.
            ParametrosLayoutRelatorio layout = HttpContext.Current.Session["Relatorio_" + HttpContext.Current.Session.SessionID] as ParametrosLayoutRelatorio;
            return layout;
        }

        [AllowAnonymous]
        public string Get(int id) {
            var temp = HttpContext.Current.Session;
            return temp.SessionID;
        }

        [AllowAnonymous]
        public void Post([FromBody]string value) {
        }

        [AllowAnonymous]
        public void Put(int id, [FromBody]string value) {
        }

        [AllowAnonymous]
        public void Delete(int id) {
        }
    }
}
