using System.Web;
using Griffin.MvcContrib;
using System.Web.Security;

namespace FrameworkMVC.Controllers
{
    public enum TipoExportacao
    {
        Formulario,
        Consulta,
        Menu,
        ComandoServer,
        Todos
    }
}
