using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Base dos controllers assíncronos (atualização do sistema), usados antes do login.
    /// </summary>
    public class AsyncBaseController : AsyncController
    {
    }
}
