/*
 * Serves the forms page, a partial view with the dynamic menu built from cached menus, and an
 * anonymous login page that first signs the user out. Two private recursive helpers search a menu
 * tree for a given id.
 */
#region

using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using FrameworkMVC.Classes;
using FrameworkMVC.Configs;
using FrameworkMVC.Models;
using FrameworkMVC.Services;
using Newtonsoft.Json;

#endregion

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {
        public ActionResult Index()
        {
            return this.View();
        }

        public PartialViewResult MenuFormularios()
        {
            var menus = ServiceCache.GetMenus();
            // When the cache returns null, no ViewBag entries are set, but the partial view is
            // still rendered.
            if (menus != null)
            {
                this.ViewBag.Menus = menus.Select(MenuDto.GetDto).ToList();
                // Reads the DTO list set just above, so this line and the next must stay after it.
                this.ViewBag.MenuJson = JsonConvert.SerializeObject(this.ViewBag.Menus);
                this.ViewBag.Comandos = ServiceMenu.MontaAtalhos(this.ViewBag.Menus);
            }
            
            return this.PartialView("_menuDinamico");
        }

        [AllowAnonymous]
        public ActionResult RenderLogin()
        {
            // Clears the forms-authentication ticket before the configured login view is returned.
            FormsAuthentication.SignOut();
            Configuracao.AtualizarMenu();
            return this.View(MvcApplication.Configuracao.ParametrosSistema.PaginaLogin);
        }

        /// <summary>
        /// Depth-first search that returns true at the first match. For a tree a→[b,c] searched for
        /// "b", the search checks a, recurses into b, breaks, and never visits c.
        /// </summary>
        private bool VerificaMenuExiste(string id, MenuConfig menu)
        {
            bool res = menu.Id == id;
            if (res)
                return true;
            foreach (var item in menu.Items)
            {
                res = VerificaMenuExiste(id, item);
                if (res)
                    break;
            }
            return res;
        }

        /// <summary>
        /// Same search as VerificaMenuExiste, walking MenusFilho instead of Items.
        /// </summary>
        private bool VerificaMenuUsuarioExiste(string id, Menu menu)
        {
            bool res = menu.Id == id;
            if (res)
                return true;
            foreach (var item in menu.MenusFilho)
            {
                res = VerificaMenuUsuarioExiste(id, item);
                if (res)
                    break;
            }
            return res;
        }
    }
}
