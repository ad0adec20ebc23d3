/*
 * Subclasses ControllerBase with an empty ExecuteCore, so executing it does nothing.
 */
using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    class FakeController : ControllerBase
    {
        protected override void ExecuteCore()
        {
        }
    }
}
