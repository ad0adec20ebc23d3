/*
 * Renders the form view named by id after checking menu access, loading insert, update and delete
 * permissions, restoring render parameters from session and collecting per-object states into
 * ViewBag. If id is empty, or is a configured menu absent from the cached menu list, the action
 * falls back to the Index view. Otherwise it sets ViewBag flags from the database permissions and
 * from a ParametrosRender that a session entry may replace. Finally it returns the view whose name
 * equals id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;


namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {
        #region RenderFormulario

        public ActionResult RenderFormulario(string id, ParametrosRender parametrosRender)
        {
            var listaMenusConfig = MvcApplication.Configuracao.MenuAplicacao;
            var listaMenusBanco = ServiceCache.GetMenus();
            // Both flags start false and become true only on the first match, because each loop
            // breaks as soon as its check succeeds.
            var existeMenu = false;
            var existeMenuUsuario = false;

            ViewBag.DireitosUsuario = true;

            foreach (var menuConfig in listaMenusConfig)
            {
                existeMenu = VerificaMenuExiste(id, menuConfig);

                if (existeMenu)
                    break;
            }

            foreach (var menuBanco in listaMenusBanco)
            {
                existeMenuUsuario = VerificaMenuUsuarioExiste(id, menuBanco);

                if (existeMenuUsuario)
                    break;
            }

            // This check comes after the menu loops, so those loops also run for a null or empty
            // id.
            if (string.IsNullOrEmpty(id))
                return View("Index");

            // Access is refused only when id is a configured menu but is missing from the cached
            // list; an id found in neither list is still rendered.
            if (existeMenu && !existeMenuUsuario)
            {
                ViewBag.DireitosUsuario = false;
                return View("Index");
            }

            // These defaults stay true unless a program type is found for id and its permission
            // row holds exactly three values.
            ViewBag.PermissaoInsert = true;
            ViewBag.PermissaoUpdate = true;
            ViewBag.PermissaoDelete = true;

            var prog = AcessoPrograma.GetPrograma(typeof(AcessoPrograma), id);

            if (prog != null)
            {
                //Instanciando o programa passado no parametro da tela.
                var instancePrograma = (AcessoPrograma)Activator.CreateInstance(prog);

                //Recuperando as permissões do banco
                var direitos = instancePrograma.GetValoresBancoCrudFormulario(ConfigurationApplication.UsuarioAtual.GrupoAcesso, id);

                //Verificando se retornou registros e se a lista contém 3 parametros
                if (direitos.Count > 0 && direitos[0].ListaMultipla.Count == 3)
                {
                    //AMBIENTE INSERT
                    ViewBag.PermissaoInsert = direitos[0].ListaMultipla[0] == "1";
                    //AMBIENTE UPDATE
                    ViewBag.PermissaoUpdate = direitos[0].ListaMultipla[1] == "1";
                    //AMBIENTE DELETE
                    ViewBag.PermissaoDelete = direitos[0].ListaMultipla[2] == "1";
                }
            }

            // The "tempParametrosRender_" entry takes priority over the incoming parameters and is
            // cleared once read, so it applies to a single render only.
            if (System.Web.HttpContext.Current.Session["tempParametrosRender_" + id] != null)
            {
                var serializerJson = new System.Web.Script.Serialization.JavaScriptSerializer();

                parametrosRender = (ParametrosRender)serializerJson.Deserialize(Convert.ToString(System.Web.HttpContext.Current.Session["tempParametrosRender_" + id]), typeof(ParametrosRender));

                Session["tempParametrosRender_" + id] = null;
            }
            else if (System.Web.HttpContext.Current.Session["parametrosRender_" + id] != null)
            {
                // When the incoming parameters are not a detail render, the stored entry replaces
                // them and is kept for later requests. When they are null or Detail is true, the
                // entry is cleared and the incoming value is used.
                if (parametrosRender != null && !parametrosRender.Detail)
                {
                    var serializerJson = new System.Web.Script.Serialization.JavaScriptSerializer();

                    parametrosRender = (ParametrosRender)serializerJson.Deserialize(Convert.ToString(System.Web.HttpContext.Current.Session["parametrosRender_" + id]), typeof(ParametrosRender));
                }
                else
                    Session["parametrosRender_" + id] = null;
            }

            // Defaults to the session menu text and is extended below when a parent form id is
            // present.
            ViewBag.BreadCrumb = Convert.ToString(HttpContext.Session["menu"]);

            if (parametrosRender != null)
            {
                if (!string.IsNullOrEmpty(parametrosRender.IdFormularioPai))
                {
                    var formularioPai = ServiceCache.GetFormulario(parametrosRender.IdFormularioPai, true);

                    ViewBag.IdFormularioPai = parametrosRender.IdFormularioPai;

                    // If the parent form is not found, the raw parent id is shown instead; for
                    // example, menu "A" and a parent titled "B" give "A | B".
                    if (formularioPai != null)
                    {
                        ViewBag.BreadCrumb = Convert.ToString(HttpContext.Session["menu"]) + " | " + formularioPai.Titulo;
                    }
                    else
                    {
                        ViewBag.BreadCrumb = Convert.ToString(HttpContext.Session["menu"]) + " | " + parametrosRender.IdFormularioPai;
                    }
                }
            }

            // With null parameters every flag below is false, the key and parameter lists are null
            // and the title is empty.
            ViewBag.ModoEdicao = parametrosRender != null && parametrosRender.ModoEdicao;
            // NovoRegistro is true only when parameters exist and EditarRegistro returns false, so
            // null parameters yield false.
            ViewBag.NovoRegistro = parametrosRender != null && !parametrosRender.EditarRegistro();
            ViewBag.Detail = parametrosRender != null && parametrosRender.Detail;
            ViewBag.EdicaoPopUp = parametrosRender != null && parametrosRender.EdicaoPopUp;
            ViewBag.ListaChave = parametrosRender != null ? parametrosRender.ListaChave : null;
            ViewBag.ListaParametros = parametrosRender != null ? parametrosRender.ListaParametros : null;
            ViewBag.ReadOnly = parametrosRender != null && parametrosRender.ReadOnly;
            ViewBag.RemoverTitulo = parametrosRender != null && parametrosRender.RemoverTitulo;
            ViewBag.Titulo = parametrosRender != null ? parametrosRender.Titulo : String.Empty;
            ViewBag.FecharAoGravarCancelar = parametrosRender != null && parametrosRender.FecharAoGravarCancelar;
            ViewBag.AtualizarGridChamada = parametrosRender != null && parametrosRender.AtualizarGridChamada;


            var repoConfiguracao = new RepoConfiguracao();

            // Each returned row must provide the IdObjeto and Estado columns read below.
            var dados = repoConfiguracao.GetEstadoObjetosFormulario(id);

            var estadosObjetos = new List<EstadoObjeto>();

            foreach (DataRow row in dados.Rows)
            {
                var estado = new EstadoObjeto
                {
                    IdFormulario = id,
                    IdObjeto = Convert.ToString(row["IdObjeto"]),
                    Estado = Convert.ToString(row["Estado"])
                };

                estadosObjetos.Add(estado);
            }

            ViewBag.EstadosObjetos = estadosObjetos;

            // The view name equals id, so a form view must exist under that name.
            return View(id);
        }
        

        #endregion
    }
}
