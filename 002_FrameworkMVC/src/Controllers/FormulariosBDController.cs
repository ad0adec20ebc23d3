/*
 * Serves forms whose fields, SQL commands and triggers are defined as configuration. It renders
 * those forms, returns their records as JSON, and saves or deletes records. Each action first
 * fetches the form definition from ServiceCache by id. It wraps the definition and its incoming
 * values in a FormularioValues and hands that to an executor built by ExecutorFactory, which runs
 * the SQL. Writes follow a fixed order: Before triggers, then the insert, update or delete
 * (usually inside the executor's transaction), then After triggers. A trigger failing with an Erro
 * message stops the flow and rolls back any open transaction. Master-detail saves, inline grid
 * saves and deletes of detail rows reuse one executor, re-pointing it at each set of values with
 * SetFormularioValues. Helper methods at the end build lookup lists and descriptions for search
 * fields.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using FrameworkMVC.ServiceLog.Modelo;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Controllers
{
    /// <summary>
    /// Every action that takes a form id resolves it through ServiceCache. When a form or
    /// consultation is missing, the action throws through IxviniaWebException.LancarSeNulo with an
    /// HTML-formatted message naming the id.
    /// </summary>
    public class FormulariosBDController : BaseController
    {

        #region Actions

        /// <summary>
        /// Plain entry page: returns the default view with no model.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the dynamic menu partial from the cached menu list.
        /// </summary>
        public PartialViewResult MenuFormularios()
        {
            var menus = ServiceCache.GetMenus();

            // When the cache returns null, no ViewBag entries are set, so the _menuDinamico
            // partial has to cope with Menus, MenuJson and Comandos being absent.
            if (menus != null)
            {
                // Each menu becomes a DTO. The same DTO list goes to the view as objects, as a
                // JSON string for client script, and into MontaAtalhos to build the keyboard
                // shortcut commands.
                ViewBag.Menus = menus.Select(MenuDto.GetDto).ToList();
                ViewBag.MenuJson = JsonConvert.SerializeObject(ViewBag.Menus);

                ViewBag.Comandos = ServiceMenu.MontaAtalhos(ViewBag.Menus);
            }

            return PartialView("_menuDinamico");
        }

        /// <summary>
        /// Anonymous access is allowed so the login page is reachable before authentication. The
        /// view name comes from the system parameters, and the id argument is not used.
        /// </summary>
        [AllowAnonymous]
        public ActionResult RenderLogin(string id)
        {
            return View(MvcApplication.Configuracao.ParametrosSistema.PaginaLogin);
        }

        /// <summary>
        /// Renders the view named by id inside the ViewGenerica shell, which receives the inner
        /// view name through NomeView.
        /// </summary>
        public ActionResult RenderFormularioCs(string id)
        {
            return View("ViewGenerica", new ViewGenericaModel { NomeView = id });
        }

        /// <summary>
        /// Renders a database-defined form. The render parameters come from up to four sources, and
        /// each later source replaces the earlier one: the bound argument, then TempData from a
        /// consultation, then the one-shot session entry "tempParametrosRender_" + id, then the
        /// persistent session entry "parametrosRender_" + id. For example, if both session entries
        /// exist for id "Cliente", the persistent one wins.
        /// </summary>
        public ActionResult RenderFormularioParametros(string id, ParametrosRender parametrosRender)
        {
            // A missing id falls back to the Index view instead of failing.
            if (string.IsNullOrEmpty(id))
                return View("Index");

            bool isConsultaOrigem = false;
            // TempData carries parameters when the page is opened from a consultation. Those
            // parameters replace the bound argument, the page is marked as opened from a
            // consultation, and the description and key-field data are passed through ViewBag.
            if (TempData["ParametroControllerConsulta"] != null)
            {
                parametrosRender = (ParametrosRender)TempData["ParametroControllerConsulta"];
                isConsultaOrigem = true;

                ViewBag.CampoDescricao = TempData["CampoDescricao"];
                ViewBag.ListaCamposChave = TempData["ListaCamposChave"];
                ViewBag.IdParam = TempData["IdParam"];
                ViewBag.formularioConsultaOrigem = TempData["formularioConsultaOrigem"];
            }

            //verifica se existe parametros do render na sessão
            if (Session["tempParametrosRender_" + id] != null)
            {
                // The session holds the parameters as a JSON string, so they are deserialized into
                // ParametrosRender with JavaScriptSerializer.
                var serializer = new JavaScriptSerializer();
                parametrosRender =
                    (ParametrosRender)serializer.Deserialize(Convert.ToString(Session["tempParametrosRender_" + id]),
                        typeof(ParametrosRender));
                // Clearing the entry makes these temporary parameters apply to this render only;
                // the next render of the same id will not see them.
                Session["tempParametrosRender_" + id] = null;
            }

            // This entry is never cleared here. Because it is read last, it overrides the
            // argument, TempData and the temporary session entry on every render of this id.
            if (Session["parametrosRender_" + id] != null)
            {
                var serializer = new JavaScriptSerializer();
                parametrosRender =
                    (ParametrosRender)serializer.Deserialize(Convert.ToString(Session["parametrosRender_" + id]),
                        typeof(ParametrosRender));
            }

            // TempData is cleared so a later request does not treat itself as opened from a
            // consultation.
            TempData["ParametroControllerConsulta"] = null;

            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, id, null);
            // When a compiled view exists under the form id, that form is handled by the
            // Formularios controller's RenderFormulario action, and the resolved parameters are
            // passed along in the route values.
            var findView = result.View;

            if (findView != null)
            {
                return RedirectToAction("RenderFormulario", "Formularios",
                    new RouteValueDictionary {
                        { "id", id },
                        { "parametrosRender", parametrosRender }
                    }
                );
            }

            // Configured form path: load the definition, throw with a message if it is absent, and
            // force the common search mode before building the DTO.
            var formulario = ServiceCache.GetFormulario(id);
            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", id), formulario);
            formulario.FormaPesquisa = Formulario.EFormaPesquisa.Comum;

            var serviceFormulario = new ServiceFormulario();
            var dictionary = new Dictionary<string, string>();
            // SetCamposGeraisFormulario fills the dictionary keyed by table column name. Those
            // values are then copied onto DTO fields whose CampoTabela matches exactly; keys with
            // no matching field are ignored.
            SetModelFormulario.SetCamposGeraisFormulario(formulario, dictionary);

            var formularioDto = serviceFormulario.ObterFormularioParaRenderizar(formulario);

            foreach (var valorCampo in dictionary)
            {
                var campo = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == valorCampo.Key);
                if (campo != null)
                    campo.Valor = valorCampo.Value;
            }

            // Consultation mode needs parameters that do not allow editing. Without parameters
            // this is false.
            ViewBag.EmModoConsulta = parametrosRender != null && !parametrosRender.EditarRegistro();

            // Explicit parameters are matched by field Id, not by column name, with an exact
            // comparison. If the list holds the same key twice, the later value wins because the
            // inner loop keeps overwriting.
            if (parametrosRender != null && parametrosRender.Parametros())
            {
                //percorre os campos e valores do array enviado do Dictionary Parametros
                //se o id do campo corresponder ao campo da lista de campos, seta o valor passado
                foreach (var campo in formularioDto.ListaCampos)
                {
                    foreach (var parametro in parametrosRender.ListaParametros)
                    {
                        if (parametro.Key == campo.Id)
                            campo.Valor = parametro.Value;
                    }
                }
            }

            // The breadcrumb is the session menu label and the form title, for example "Cadastros
            // | Cliente".
            ViewBag.BreadCrumb = Convert.ToString(HttpContext.Session["menu"]) + " | " + Convert.ToString(formulario.Titulo);

            if (parametrosRender != null)
            {
                // A child form opened from a parent must be registered in the parent's
                // ListaDependencias; otherwise an ApplicationException is thrown. The breadcrumb
                // then gains the parent title, as in "Cadastros | Pedido | Itens".
                if (parametrosRender.IdFormularioPai != null)
                {
                    var formularioPai = ServiceCache.GetFormulario(parametrosRender.IdFormularioPai);
                    IxviniaWebException.LancarSeNulo(formularioPai,
                        string.Format("O formulário Pai: <b>{0}</b> não foi encontrado", parametrosRender.IdFormularioPai),
                        formularioPai);

                    //verifica se o formulario pai possui dependencia com o formulario atual
                    if (formularioPai.ListaDependencias.All(x => x.FormularioDependente.Id != id))
                        throw new ApplicationException(string.Format("Atenção. Não existe dependência cadastrada entre os formulários Filho: {0} e Pai: {1}", id, formularioPai.Id));

                    ViewBag.BreadCrumb = Convert.ToString(HttpContext.Session["menu"]) + " | " + Convert.ToString(formularioPai.Titulo) +
                                         " | " + Convert.ToString(formulario.Titulo);

                }

                // Key values are applied after the explicit parameters. For fields they share, the
                // key values win, and here the match ignores case.
                VerificaParametrosCampos(parametrosRender.ListaChave, formularioDto);
            }

            // Every flag defaults to false, and the key list and title default to null or an empty
            // string, when no parameters were resolved.
            ViewBag.ModoEdicao = parametrosRender != null && parametrosRender.ModoEdicao;
            ViewBag.Detail = parametrosRender != null && parametrosRender.Detail;
            ViewBag.EdicaoPopUp = parametrosRender != null && parametrosRender.EdicaoPopUp;
            ViewBag.Formulario = formularioDto;
            // The client gets the same DTO as JSON, so any value set above is visible to script as
            // well.
            ViewBag.FormularioJson = JsonConvert.SerializeObject(formularioDto);
            ViewBag.ListaChave = parametrosRender != null ? parametrosRender.ListaChave : null;
            ViewBag.ReadOnly = parametrosRender != null && parametrosRender.ReadOnly;
            ViewBag.RemoverTitulo = parametrosRender != null && parametrosRender.RemoverTitulo;
            ViewBag.Titulo = parametrosRender != null ? parametrosRender.Titulo : string.Empty;
            ViewBag.FecharAoGravarCancelar = parametrosRender != null && parametrosRender.FecharAoGravarCancelar;
            ViewBag.FormularioConsulta = isConsultaOrigem;


            // Detail renders return the form view directly, without the ViewGenerica shell.
            // Offline forms share the FormularioDinamicoBD view with Cadastro forms, and any other
            // TipoFormulario throws ArgumentOutOfRangeException.
            if ((ViewBag.Detail))
            {
                switch (formulario.TipoFormulario)
                {
                    case TipoFormulario.Cadastro:
                        return View("FormularioDinamicoBD");
                    case TipoFormulario.Pesquisa:
                        return View("FormularioSimplesBD");
                    case TipoFormulario.Inline:
                        return View("FormularioDinamicoBDInline");
                    case TipoFormulario.Offline:
                        return View("FormularioDinamicoBD");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Same type-to-view mapping as above, but the view is wrapped in ViewGenerica through
            // NomeView.
            switch (formulario.TipoFormulario)
            {
                case TipoFormulario.Cadastro:
                    return View("ViewGenerica", new ViewGenericaModel { NomeView = "FormularioDinamicoBD" });
                case TipoFormulario.Pesquisa:
                    return View("ViewGenerica", new ViewGenericaModel { NomeView = "FormularioSimplesBD" });
                case TipoFormulario.Inline:
                    return View("ViewGenerica", new ViewGenericaModel { NomeView = "FormularioDinamicoBDInline" });
                case TipoFormulario.Offline:
                    return View("ViewGenerica", new ViewGenericaModel { NomeView = "FormularioDinamicoBD" });
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes each key value into the DTO's key filters, key fields and ordinary fields,
        /// matching ids without regard to case. For each ordinary field it matches, it also updates
        /// or creates a key filter holding that value.
        /// </summary>
        private static void VerificaParametrosCampos(Dictionary<string, string> listaChave, FormularioDto formularioDto)
        {
            // No keys leaves the DTO unchanged.
            if (listaChave == null)
                return;

            foreach (var valorCampo in listaChave)
            {
                foreach (var campoChave in formularioDto.ListaFiltrosCamposChave)
                {
                    // Lower-casing both sides makes "CODIGO" and "codigo" match.
                    if (campoChave.IdCampo.ToLower() == valorCampo.Key.ToLower())
                        campoChave.Valor = valorCampo.Value;
                }

                foreach (var campoChave in formularioDto.ListaCamposChave)
                {
                    if (campoChave.IdCampo.ToLower() == valorCampo.Key.ToLower())
                        campoChave.Valor = valorCampo.Value;
                }

                // The enumerator walks ListaCampos. Only ListaFiltrosCamposChave is changed during
                // the walk, so adding filters does not disturb the iteration.
                var enumerator = formularioDto.ListaCampos.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    var campo = enumerator.Current;
                    if (campo.Id.ToLower() == valorCampo.Key.ToLower())
                    {
                        campo.Valor = valorCampo.Value;

                        // This lookup compares IdCampo to the field Id exactly, unlike the
                        // case-insensitive match above. A key "codigo" matches field "Codigo", and
                        // the code then looks for a filter with IdCampo "Codigo".
                        var filtroPesquisa =
                            formularioDto.ListaFiltrosCamposChave.FirstOrDefault(x => x.IdCampo == campo.Id);

                        if (filtroPesquisa != null)
                        {
                            filtroPesquisa.Valor = campo.Valor;
                        }
                        else
                        {
                            filtroPesquisa = new CampoChaveDto
                            {
                                CampoTabela = campo.CampoTabela,
                                IdCampo = campo.Id,
                                Valor = campo.Valor
                            };

                            // When no filter exists, a new one is appended, so each matched field
                            // ends with exactly one filter carrying its value.
                            formularioDto.ListaFiltrosCamposChave.Add(filtroPesquisa);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the records of a form as JSON, filtered by the posted filters and an optional
        /// row limit.
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistrosFormulario(string formularioId, List<CampoValor> listaParametros, List<FiltrosFormulario> filtros, int? limit)
        {
            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formularioId, null);
            var findView = result.View;
            // An empty id yields a blank Formulario instead of a cache lookup. The lookup is also
            // told whether a compiled view with that name exists.
            var formulario = formularioId == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formularioId, findView != null);

            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario);

            var dataTable = new DataTable();

            var formularioValues = new FormularioValues(formulario);

            // A form without a SELECT command runs no query, so an empty DataTable is converted
            // and returned.
            if (!string.IsNullOrEmpty(formulario.ComandoSelect))
            {
                // Parameter values are loaded before the executor is created, because the executor
                // is built from this FormularioValues.
                formularioValues.SetValoresCampos(listaParametros);
                var executor = new ExecutorFactory().NewExecutor(ref formularioValues);
                dataTable = executor.Select(filtros, limit);
            }

            // Rows are converted using the form's metadata before being wrapped in a JsonResult.
            var json = ConvertToJson(dataTable, formulario);
            return Json(json, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Grid endpoint with paging and sorting. It returns the total number of matching rows
        /// together with one page of data.
        /// </summary>
        public JsonResult GetRegistrosFormularioGrid(FormCollection formCollection)
        {
            // These keys come from the grid's request. A missing key reads as null.
            var pagenum = formCollection["pagenum"];
            var pagesize = formCollection["pagesize"];
            var sortColumn = formCollection["sortdatafield"];
            var sortDirection = formCollection["sortorder"];
            int totalRows = 0;
            // Convert.ToBoolean turns a null value into false. It accepts "true" or "false" in any
            // case and throws FormatException for other text.
            var pesquisaUnificada = Convert.ToBoolean(formCollection["pesquisaUnificada"]);

            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formCollection["formularioId"], null);
            var findView = result.View;
            var formulario = formCollection["formularioId"] == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formCollection["formularioId"], findView != null);

            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formCollection["formularioId"]), formulario);

            var dataTable = new DataTable();

            var formularioValues = new FormularioValues(formulario);

            if (!string.IsNullOrEmpty(formulario.ComandoSelect))
            {
                // Parameters and filters are posted as JSON strings inside the form collection, so
                // they are deserialized here.
                var serializer = new JavaScriptSerializer();
                var listaParametros = serializer.Deserialize(formCollection["listaParametros"],
                    typeof(List<CampoValor>));

                formularioValues.SetValoresCampos((List<CampoValor>)listaParametros);
                var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

                var filtros = serializer.Deserialize(formCollection["filtros"], typeof(List<FiltrosFormulario>));
                // The total count uses the same filters as the page query, so Rows reflects all
                // matching records, not just the page returned.
                totalRows = executor.SelectTotalRows((List<FiltrosFormulario>)filtros, pesquisaUnificada);

                // The grid's sort is used only when the direction is "asc" or "desc" and the
                // column matches a field's CampoTabela or Id, ignoring case. For example, "nome"
                // with "DESC" passes when a field has CampoTabela "Nome"; "nome; drop" does not,
                // so the next fallback applies.
                var ordenacaoGrid = !string.IsNullOrEmpty(sortColumn) && !string.IsNullOrEmpty(sortDirection)
                    && (string.Equals(sortDirection, "asc", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(sortDirection, "desc", StringComparison.OrdinalIgnoreCase))
                    && formulario.CamposFormulario != null
                    && formulario.CamposFormulario.Any(x =>
                        string.Equals(x.CampoTabela, sortColumn, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(x.Id, sortColumn, StringComparison.OrdinalIgnoreCase));

                // Convert.ToInt16 turns a missing value into 0, throws FormatException for
                // non-numeric text, and throws OverflowException above 32767.
                if (ordenacaoGrid)
                    dataTable = executor.Select((List<FiltrosFormulario>)filtros,
                        Convert.ToInt16(formCollection["limit"]),
                        Convert.ToInt16(pagenum),
                        Convert.ToInt16(pagesize),
                        sortColumn + " " + sortDirection, pesquisaUnificada);
                else if (!string.IsNullOrEmpty(formulario.OrdemSelect))
                    dataTable = executor.Select((List<FiltrosFormulario>)filtros,
                        Convert.ToInt16(formCollection["limit"]),
                        Convert.ToInt16(pagenum),
                        Convert.ToInt16(pagesize),
                        formulario.OrdemSelect, pesquisaUnificada);
                else
                {
                    // Without a valid sort or a configured OrdemSelect, rows are ordered by the
                    // key columns joined with commas. Keys "Empresa" and "Codigo" give
                    // "Empresa,Codigo".
                    var camposChave = formulario.CamposChave.Aggregate("", (current, campoChave) => current == ""
                        ? campoChave.CampoFormulario.CampoTabela
                        : current + "," + campoChave.CampoFormulario.CampoTabela);

                    dataTable = executor.Select((List<FiltrosFormulario>)filtros,
                    Convert.ToInt16(formCollection["limit"]),
                    Convert.ToInt16(pagenum),
                    Convert.ToInt16(pagesize),
                    camposChave, pesquisaUnificada);
                }
            }

            // The response is { Rows, Data }: Rows is the total from SelectTotalRows, and it stays
            // 0 when the form has no SELECT command.
            var data = GetObjectFromDataTable(dataTable);
            var grid = new { Rows = totalRows, Data = data };

            return Json(grid, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Returns a blank DTO for a new record, pre-filled with general values and field defaults.
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistroFormularioNovo(string formularioId)
        {
            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formularioId, null);
            var findView = result.View;
            var formulario = formularioId == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formularioId, findView != null);

            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario);
            var serviceFormulario = new ServiceFormulario();
            var dictionary = new Dictionary<string, string>();
            SetModelFormulario.SetCamposGeraisFormulario(formulario, dictionary);

            // The DTO is built directly from the definition rather than through ServiceFormulario.
            var formularioDto = FormularioDto.GetDto(formulario);

            foreach (var valorCampo in dictionary)
            {
                var campo = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == valorCampo.Key);
                if (campo != null)
                    campo.Valor = valorCampo.Value;
            }

            // Verifica os campos que utilizam o valor inicial configurado no formulario
            var listaCampos = formularioDto.ListaCampos.Where(x => !string.IsNullOrEmpty(x.ValorInicial));

            // Initial values are applied after the general values, so a field with ValorInicial
            // "1" ends with "1" even if SetCamposGeraisFormulario set it too.
            foreach (var campo in listaCampos)
            {
                campo.Valor = campo.ValorInicial;
            }

            // The DTO is wrapped under Registros, the property name the client reads.
            var retorno = new { Registros = formularioDto };


            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads one record by the key values in listaParametros.
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistroFormulario(string formularioId, List<CampoValor> listaParametros)
        {
            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formularioId, null);
            var findView = result.View;
            var formulario = formularioId == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formularioId, findView != null);

            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario);

            var formularioValues = new FormularioValues(formulario);

            // The posted key values go into FormularioValues before the executor is built from it.
            formularioValues.SetValoresCampos(listaParametros);
            var executor = new ExecutorFactory().NewExecutor(ref formularioValues);
            // No filters and no limit: the record is selected only through the values loaded
            // above.
            var dataTable = executor.Select(null, null);

            var retorno =
                new
                {
                    Registros = ConvertToJson(dataTable, formulario)
                };

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Inserts or updates one record with triggers, a transaction and optional user logging.
        /// </summary>
        [HttpPost]
        public JsonResult SaveRegistroFormulario(FormularioDto formulario)
        {
            var confirm = new ConfirmResult();

            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formulario.Id, null);
            var findView = result.View;
            // The form is resolved from the posted DTO's Id. An empty Id yields a blank
            // definition.
            var formularioDb = formulario.Id == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formulario.Id, findView != null);

            var formularioValues = new FormularioValues(formularioDb);
            // The posted field values are copied into FormularioValues before the executor is
            // built from it.
            formularioValues.SetValoresCampos(formulario);

            IxviniaWebException.LancarSeNulo(formularioDb,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioDb);
            var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

            // The log handler is attached so the executor's log events reach
            // MvcApplication.ProcessarLogUsuario.
            executor.OnSalvarLog += executor_OnSalvarLog;

            try
            {
                // Only Insert takes the insert path; every other TipoOperacao is handled as an
                // update.
                var isInsert = formulario.TipoOperacao == TipoOperacaoEnum.Insert;

                JsonResult resultTrigger;

                if (isInsert)
                {
                    // Before triggers run in this order: the operation-specific trigger, then
                    // InsertUpdate. They run before the transaction opens, so a failure returns
                    // the trigger's JSON with nothing to roll back.
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out resultTrigger))
                        return resultTrigger;

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out resultTrigger))
                        return resultTrigger;

                    // The transaction covers the write and the After triggers.
                    executor.BeginTransaction();

                    int? idLog = null;

                    // A log sequence is reserved only when user logging is on and the posted form
                    // names a log table; otherwise idLog stays null.
                    if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario && !string.IsNullOrEmpty(formulario.TabelaLog))
                    {
                        var sqlCommand = executor.ProviderSql.GetCommand();
                        sqlCommand.Connection = executor.ProviderSql.GetConnection();
                        // A timeout of 0 means no time limit for ADO.NET commands, so reserving
                        // the sequence never times out.
                        sqlCommand.CommandTimeout = 0;

                        idLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(sqlCommand);
                    }

                    confirm.Sucesso = executor.Insert(idLog);

                    // After triggers run inside the transaction. A failure rolls back, which
                    // undoes the insert that just ran.
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out resultTrigger))
                    {
                        executor.RollbackTransaction();
                        return resultTrigger;
                    }

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out resultTrigger))
                    {
                        executor.RollbackTransaction();
                        return resultTrigger;
                    }
                }
                else
                {
                    // The update branch follows the same order as the insert branch: Update
                    // Before, InsertUpdate Before, open the transaction, write, Update After,
                    // InsertUpdate After.
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.Before,
                        formularioValues, out resultTrigger))
                        return resultTrigger;
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                       TriggerFormulario.ETipoAcao.Before, formularioValues, out resultTrigger))
                        return resultTrigger;

                    executor.BeginTransaction();

                    int? idLog = null;

                    if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario && !string.IsNullOrEmpty(formulario.TabelaLog))
                    {
                        var sqlCommand = executor.ProviderSql.GetCommand();
                        sqlCommand.Connection = executor.ProviderSql.GetConnection();
                        sqlCommand.CommandTimeout = 0;

                        idLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(sqlCommand);
                    }

                    confirm.Sucesso = executor.Update(idLog);

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.After,
                        formularioValues, out resultTrigger))
                    {
                        executor.RollbackTransaction();
                        return resultTrigger;
                    }
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                        TriggerFormulario.ETipoAcao.After, formularioValues, out resultTrigger))
                    {
                        executor.RollbackTransaction();
                        return resultTrigger;
                    }
                }

                // On success the response echoes the posted fields (id, column, value and HTML
                // name) rather than re-reading them from the database.
                if (confirm.Sucesso)
                {
                    confirm.Mensagem = string.Format("Registro gravado com sucesso");

                    var formularioDto = new FormularioTransacaoDto
                    {
                        Id = formulario.Id,
                        TipoOperacao = formulario.TipoOperacao
                    };

                    var listaCampos = new List<CampoFormularioTransacaoDto>();
                    foreach (var campo in formulario.ListaCampos)
                    {
                        listaCampos.Add(new CampoFormularioTransacaoDto
                        {
                            Id = campo.Id,
                            CampoTabela = campo.CampoTabela,
                            Valor = campo.Valor,
                            CampoHtml = campo.CampoHtml
                        });
                    }

                    formularioDto.ListaCampos = listaCampos;
                    confirm.FormularioTransacaoDto = formularioDto;
                }
                else confirm.Mensagem = "Erro ao gravar o registro";

                // The commit runs whether Sucesso is true or false; only an exception leads to a
                // rollback.
                executor.CommitTransaction();
                return Json(confirm, JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {
                // Any exception rolls back and is rethrown for the framework to handle.
                executor.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Saves a master record and its offline detail rows in one request, optionally in a single
        /// transaction.
        /// </summary>
        [HttpPost]
        public JsonResult SaveRegistroFormularioComDetails(FormularioTransacaoDto formulario, string dadosDetail)
        {
            var confirm = new ConfirmResult();
            var confirmAux = new ConfirmResult();

            // Sucesso starts true. The master result replaces it, and each detail result is
            // combined with it using AND.
            confirm.Sucesso = true;
            var flagTransacao = false;
            // The executor is declared outside the try block so the catch block can roll it back.
            var executor = (Executor)null;

            try
            {
                //Verifica se a Url possui view
                var result = ViewEngines.Engines.FindView(ControllerContext, formulario.Id, null);
                var findView = result.View;
                var formularioDb = formulario.Id == string.Empty
                    ? new Formulario()
                    : ServiceCache.GetFormulario(formulario.Id, findView != null);

                IxviniaWebException.LancarSeNulo(formularioDb,
                    string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioDb);

                var formularioValuesOrigem = new FormularioValues(formularioDb);
                formularioValuesOrigem.SetValoresCampos(formulario);

                // FlagUtilizaTransacao decides whether any Begin, Commit or Rollback call is made
                // for this save.
                flagTransacao = formularioDb.FlagUtilizaTransacao;

                executor = new ExecutorFactory().NewExecutor(ref formularioValuesOrigem);

                // The log sequence is reserved before the transaction starts. The same idLog is
                // shared by the master and every detail write.
                int? idLog = null;
                if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario && !string.IsNullOrEmpty(formularioDb.TabelaLog))
                {
                    var sqlCommand = executor.ProviderSql.GetCommand();
                    sqlCommand.Connection = executor.ProviderSql.GetConnection();
                    sqlCommand.CommandTimeout = 0;
                    idLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(sqlCommand);
                }

                // The executor is pointed at the master values. It is later re-pointed at each
                // detail row, so the master must be written first.
                executor.SetFormularioValues(ref formularioValuesOrigem);

                if (flagTransacao)
                    executor.BeginTransaction();

                // ExecutaTrigger returns null when every trigger passes, hence the null check.
                confirmAux = ExecutaTrigger(formularioValuesOrigem, formulario.TipoOperacao.ToString(), TriggerFormulario.ETipoAcao.Before);

                if (confirmAux != null && !confirmAux.Sucesso)
                {
                    if (flagTransacao)
                        executor.RollbackTransaction();
                    return Json(confirmAux, JsonRequestBehavior.AllowGet);
                }

                // SalvarFormulario catches exceptions and reports them in its result. A failed
                // master save therefore does not throw here, and the detail rows are still
                // processed before the final rollback.
                var confirmMaster = SalvarFormulario(executor, formularioValuesOrigem, formulario.TipoOperacao.ToString(), idLog);
                confirm.Mensagem = confirm.Mensagem + " " + confirmMaster.Mensagem;
                confirm.Sucesso = confirmMaster.Sucesso;

                var serializer = new JavaScriptSerializer();
                serializer.RegisterConverters(new[] { new DynamicJsonConverter() });

                // dadosDetail is a JSON array of objects. Each object maps a detail form id to an
                // array of row objects, as in [{"Itens":[{...},{...}]}].
                dynamic data = serializer.Deserialize(dadosDetail, typeof(object));

                // The master values captured after its save are handed to each detail row's
                // SetValoresCampos.
                var formularioDto = formularioValuesOrigem.SetValoresFormularioDto();

                foreach (var item in data)
                {
                    foreach (var x in ((DynamicJsonConverter.DynamicJsonObject)item).Dictionary)
                    {
                        var formularioId = x.Key;

                        result = ViewEngines.Engines.FindView(ControllerContext, formularioId, null);
                        findView = result.View;

                        formularioDb = formulario.Id == string.Empty
                            ? new Formulario()
                            : ServiceCache.GetFormulario(formularioId, findView != null);

                        IxviniaWebException.LancarSeNulo(formularioDb,
                            string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formularioDb);

                        // Only detail forms of type Offline are processed; rows of any other form
                        // type are skipped.
                        if (formularioDb.TipoFormulario == TipoFormulario.Offline)
                        {
                            var formularioValues = new FormularioValues(formularioDb);

                            // Each row is a dictionary of field values. Its operacaoCRUD entry
                            // picks the operation for that row.
                            foreach (Dictionary<string, object> valores in (ArrayList)x.Value)
                            {
                                var operacaoCrud = "";

                                foreach (var valor in valores)
                                {
                                    if (valor.Key == "operacaoCRUD")
                                        operacaoCrud = Convert.ToString(valor.Value);
                                }

                                formularioValues.SetValoresCampos(valores, formularioDto);
                                executor.SetFormularioValues(ref formularioValues);

                                ConfirmResult confirmOffline = null;

                                // A row without operacaoCRUD is loaded but runs no trigger and no
                                // SQL. confirmOffline then stays null, so the row does not affect
                                // the result.
                                if (operacaoCrud != "")
                                {
                                    confirmAux = ExecutaTrigger(formularioValues, operacaoCrud, TriggerFormulario.ETipoAcao.Before);

                                    if (confirmAux != null && !confirmAux.Sucesso)
                                    {
                                        if (flagTransacao)
                                            executor.RollbackTransaction();
                                        return Json(confirmAux, JsonRequestBehavior.AllowGet);
                                    }

                                    // "Delete" deletes the row. Any other value goes to
                                    // SalvarFormulario, which inserts only for "Insert" and
                                    // updates otherwise.
                                    if (operacaoCrud == "Delete")
                                        confirmOffline = DeleteFormulario(executor, formularioValues, idLog);
                                    else
                                        confirmOffline = SalvarFormulario(executor, formularioValues, operacaoCrud, idLog);

                                    confirmAux = ExecutaTrigger(formularioValues, operacaoCrud, TriggerFormulario.ETipoAcao.After);

                                    if (confirmAux != null && !confirmAux.Sucesso)
                                    {
                                        if (flagTransacao)
                                            executor.RollbackTransaction();
                                        return Json(confirmAux, JsonRequestBehavior.AllowGet);
                                    }

                                }

                                if (confirmOffline != null)
                                {
                                    // One failing row makes the overall result fail. Messages are
                                    // joined with spaces in processing order.
                                    confirm.Sucesso = confirm.Sucesso && confirmOffline.Sucesso;
                                    confirm.Mensagem = confirm.Mensagem + " " + confirmOffline.Mensagem;
                                }
                            }
                        }
                    }
                }
                // The master's After triggers run only when the master and every detail row
                // succeeded, and the commit follows them.
                if (confirm.Sucesso)
                {
                    confirmAux = ExecutaTrigger(formularioValuesOrigem, formulario.TipoOperacao.ToString(), TriggerFormulario.ETipoAcao.After);

                    if (confirmAux != null && !confirmAux.Sucesso)
                    {
                        if (flagTransacao)
                            executor.RollbackTransaction();
                        return Json(confirmAux, JsonRequestBehavior.AllowGet);
                    }

                    if (flagTransacao)
                        executor.CommitTransaction();

                    // On success the accumulated messages are replaced by a single confirmation.
                    confirm.Mensagem = "Registro gravado com sucesso !";

                    // The returned DTO comes from the master values captured after the save, not
                    // from the posted object.
                    var formularioDtoRetorno = new FormularioTransacaoDto
                    {
                        Id = formularioDto.Id,
                        TipoOperacao = formularioDto.TipoOperacao
                    };

                    var listaCampos = new List<CampoFormularioTransacaoDto>();
                    foreach (var campo in formularioDto.ListaCampos)
                    {
                        listaCampos.Add(new CampoFormularioTransacaoDto
                        {
                            Id = campo.Id,
                            CampoTabela = campo.CampoTabela,
                            Valor = campo.Valor,
                            CampoHtml = campo.CampoHtml
                        });
                    }

                    formularioDtoRetorno.ListaCampos = listaCampos;
                    confirm.FormularioTransacaoDto = formularioDtoRetorno;
                }
                else
                {
                    // On failure the transaction is rolled back, but the response still carries
                    // the accumulated messages with Sucesso false.
                    if (flagTransacao)
                        executor.RollbackTransaction();
                }
            }
            catch (Exception)
            {
                // An exception rolls back when a transaction was opened, then propagates.
                if (flagTransacao)
                    executor.RollbackTransaction();
                throw;
            }


            return Json(confirm, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes the record currently loaded in the executor and turns any exception into a
        /// failed result carrying the exception message.
        /// </summary>
        public ConfirmResult DeleteFormulario(Executor executor, FormularioValues formularioValues, int? idLog)
        {
            var confirm = new ConfirmResult();

            // Removing the handler before adding it keeps a single subscription, even when the
            // same executor passes through here once per detail row, so each delete is logged
            // once.
            executor.OnSalvarLog -= executor_OnSalvarLog;
            executor.OnSalvarLog += executor_OnSalvarLog;

            try
            {
                confirm.Sucesso = executor.Delete(idLog);
                confirm.Mensagem = confirm.Sucesso ? "Registro excluído com sucesso" : "Erro ao excluir o registro";

                return confirm;
            }
            catch (Exception e)
            {
                confirm.Sucesso = false;
                confirm.Mensagem = e.Message;

                return confirm;
            }
        }

        /// <summary>
        /// Maps an operation name to its trigger pair: "Insert" runs Insert and InsertUpdate,
        /// "Delete" runs Delete, and anything else runs Update and InsertUpdate. It returns null
        /// when all triggers pass, or the failing trigger's ConfirmResult.
        /// </summary>
        public ConfirmResult ExecutaTrigger(FormularioValues formularioValues, string operacaoCRUD, TriggerFormulario.ETipoAcao tipoAcao)
        {
            var confirm = new ConfirmResult();
            var isInsert = operacaoCRUD == "Insert";
            var isDelete = operacaoCRUD == "Delete";
            var retornoTrigger = new ConfirmResult();
            retornoTrigger.Sucesso = true;

            if (tipoAcao == TriggerFormulario.ETipoAcao.Before)
            {
                if (isInsert)
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoTrigger))
                                            return retornoTrigger;

                    // The InsertUpdate outcome is kept in retornoTrigger and returned at the end,
                    // so this branch needs no early return.
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoTrigger))
                    {
                    }
                }
                else if (isDelete)
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoTrigger))
                        return retornoTrigger;
                }
                else
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoTrigger))
                        return retornoTrigger;

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoTrigger))
                    {
                    }
                }
            }
            else
            {
                if (isInsert)
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out retornoTrigger))
                        return retornoTrigger;

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out retornoTrigger))
                    {
                    }
                }
                else if (isDelete)
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out retornoTrigger))
                        return retornoTrigger;
                }
                else
                {
                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out retornoTrigger))
                        return retornoTrigger;

                    if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                        TriggerFormulario.ETipoAcao.After, formularioValues, out retornoTrigger))
                    {
                    }
                }
            }

            // ExecutarTrigger sets its out value to null on success, so a full pass returns null
            // here.
            return retornoTrigger;
        }

        /// <summary>
        /// Inserts when operacaoCRUD is "Insert" and updates otherwise. On success it returns the
        /// refreshed DTO; any exception becomes a failed result carrying the exception message.
        /// </summary>
        public ConfirmResult SalvarFormulario(Executor executor, FormularioValues formularioValues, string operacaoCRUD, int? idLog)
        {
            var isInsert = operacaoCRUD == "Insert";
            var confirm = new ConfirmResult();

            try
            {
                // The unsubscribe-then-subscribe pair leaves exactly one log handler, however many
                // rows reuse this executor.
                executor.OnSalvarLog -= executor_OnSalvarLog;
                executor.OnSalvarLog += executor_OnSalvarLog;
                confirm.Sucesso = isInsert ? executor.Insert(idLog) : executor.Update(idLog);

                if (confirm.Sucesso)
                {
                    confirm.Mensagem = string.Format("Registro gravado com sucesso");
                    // The DTO is rebuilt from the values after the write, so the caller sees what
                    // was saved.
                    confirm.FormularioDto = formularioValues.SetValoresFormularioDto();
                }
                else confirm.Mensagem = "Erro ao gravar o registro";

                return confirm;
            }
            catch (Exception e)
            {
                confirm.Sucesso = false;
                confirm.Mensagem = e.Message;

                return confirm;
            }
        }

        /// <summary>
        /// Save endpoint for a regular multipart form post. It maps form fields and uploaded files
        /// onto the form's DTO and then delegates to SaveRegistroFormulario.
        /// </summary>
        [HttpPost]
        public JsonResult SaveRegistroFormularioSubmit(FormCollection formCollection)
        {
            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formCollection["idFormulario"], null);
            var findView = result.View;
            var formulario = formCollection["idFormulario"] == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formCollection["idFormulario"], findView != null);

            var formularioDto = FormularioDto.GetDto(formulario);
            // Enum.Parse throws when TipoOperacao is missing or does not name an enum member.
            formularioDto.TipoOperacao = (TipoOperacaoEnum)Enum.Parse(typeof(TipoOperacaoEnum), formCollection["TipoOperacao"]);

            // Form keys are matched to fields by table column name. Binary fields are skipped so
            // their values come only from uploaded files.
            foreach (var param in formCollection.AllKeys)
            {
                if (param != "idFormulario" || param != "TipoOperacao")
                {
                    var campo = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == param);
                    if (campo != null && campo.Tipo != CampoFormulario.TipoBanco.Binario)
                        campo.Valor = formCollection[param];
                }
            }

            // Each uploaded file whose input name matches a field's column name is stored in that
            // field as a Base64 string.
            HttpFileCollectionBase files = Request.Files;
            if (files != null)
            {
                foreach (var arquivo in files.AllKeys)
                {
                    var campo = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == arquivo);
                    if (campo != null)
                    {
                        var file = files[arquivo];
                        // The whole file stream is read into a byte array sized to its length
                        // before encoding.
                        var fileData = new byte[file.InputStream.Length];
                        file.InputStream.Read(fileData, 0, fileData.Length);
                        campo.Valor = Convert.ToBase64String(fileData);
                    }

                    //Verifica se existe campo de extensão
                    var nomeExtensao = string.Format("{0}_Extensao", arquivo);
                    // An upload named "Foto" also fills a "Foto_Extensao" field, if one exists,
                    // with the extension including the dot, for example ".jpg" for "perfil.jpg".
                    var campoExtensao =
                        formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == nomeExtensao);

                    if (campoExtensao != null)
                        campoExtensao.Valor = Path.GetExtension(files[arquivo].FileName);

                    //Verifica se existe campo de nome do arquivo
                    var nomeArquivo = string.Format("{0}_Nome", arquivo);
                    // A "Foto_Nome" field, if one exists, receives the uploaded file name.
                    var campoNomeArquivo =
                        formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == nomeArquivo);

                    if (campoNomeArquivo != null)
                        campoNomeArquivo.Valor = files[arquivo].FileName;
                }
            }

            // Delegating means the same triggers, transaction and logging apply as for JSON saves.
            return SaveRegistroFormulario(formularioDto);
        }
        /// <summary>
        /// Runs one trigger stage and copies its results into confirm. It returns false with the
        /// trigger's JSON when a trigger failed with an Erro message. On an Aviso it returns true
        /// and copies that message type into confirm.
        /// </summary>
        private bool ExecutarTrigger(
            ConfirmResult confirm, TriggerFormulario.EAcao acao,
            TriggerFormulario.ETipoAcao tipoAcao, FormularioValues formularioValues,
            out JsonResult retornoJsonTrigger)
        {
            var confirmTrigger = ExecuteTriggersFormulario(formularioValues, acao, tipoAcao);
            confirm.TriggerResultado.AddRange(confirmTrigger.TriggerResultado);

            // Only Erro failures stop the flow. ExecuteTriggersFormulario reports Aviso failures
            // with Sucesso false as well, so the message type decides.
            if (!confirmTrigger.Sucesso && ((TriggerFormulario.EMensagem)Enum.Parse(typeof(TriggerFormulario.EMensagem), confirmTrigger.TipoMensagem)) ==
                    TriggerFormulario.EMensagem.Erro)
            {
                retornoJsonTrigger = Json(confirmTrigger, JsonRequestBehavior.AllowGet);
                return false;
            }
            if (confirmTrigger.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
                confirm.TipoMensagem = confirmTrigger.TipoMensagem;

            retornoJsonTrigger = null;
            return true;

        }
        /// <summary>
        /// Same logic as the JsonResult overload, but the failing ConfirmResult is returned
        /// unwrapped for callers that build their own response.
        /// </summary>
        private bool ExecutarTrigger(
            ConfirmResult confirm, TriggerFormulario.EAcao acao,
            TriggerFormulario.ETipoAcao tipoAcao, FormularioValues formularioValues,
            out ConfirmResult retornoJsonTrigger)
        {
            var confirmTrigger = ExecuteTriggersFormulario(formularioValues, acao, tipoAcao);
            confirm.TriggerResultado.AddRange(confirmTrigger.TriggerResultado);

            if (!confirmTrigger.Sucesso && ((TriggerFormulario.EMensagem)Enum.Parse(typeof(TriggerFormulario.EMensagem), confirmTrigger.TipoMensagem)) ==
                    TriggerFormulario.EMensagem.Erro)
            {
                retornoJsonTrigger = confirmTrigger;
                return false;
            }
            if (confirmTrigger.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
                confirm.TipoMensagem = confirmTrigger.TipoMensagem;

            retornoJsonTrigger = null;
            return true;

        }
        /// <summary>
        /// Saves inline grid edits. Each row runs the form's raw insert, update or delete command
        /// inside one transaction, with triggers around each row.
        /// </summary>
        [HttpPost]
        public JsonResult SaveFormularioInline(string parametro, string idFormulario)
        {
            var confirm = new ConfirmResult();

            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, idFormulario, null);
            var findView = result.View;
            var formulario = idFormulario == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(idFormulario, findView != null);

            IxviniaWebException.LancarSeNulo(formulario,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", idFormulario), formulario);

            var serializer = new JavaScriptSerializer();

            serializer.RegisterConverters(new[] { new DynamicJsonConverter() });

            // parametro is a JSON array of row objects. The "status" member chooses the operation,
            // and the other members become command parameters.
            dynamic data = serializer.Deserialize(parametro, typeof(object));

            var formularioValues = new FormularioValues((formulario));
            var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

            executor.OnSalvarLog += executor_OnSalvarLog;

            try
            {
                // A single transaction covers every row, so any failure rolls back all rows in the
                // batch.
                executor.BeginTransaction();
                // One parameter dictionary is reused across rows.
                Dictionary<string, object> dictionary = new Dictionary<string, object>();

                foreach (DynamicJsonConverter.DynamicJsonObject item in data)
                {
                    var statusOperacao = "";

                    foreach (var dictItem in item.Dictionary)
                    {
                        // "status" is pulled out, and every other member becomes a parameter named
                        // after the JSON key.
                        if (dictItem.Key == "status")
                            statusOperacao = dictItem.Value as string;
                        else
                            dictionary.Add(dictItem.Key, dictItem.Value);
                    }

                    JsonResult retornoJsonTrigger;

                    if (statusOperacao == "insert")
                    {
                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                            TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                            TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        // The configured ComandoInsert runs with the row's parameters rather than
                        // through Insert.
                        executor.ComandoSql(formulario.ComandoInsert, dictionary);

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Insert,
                                            TriggerFormulario.ETipoAcao.After, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                            TriggerFormulario.ETipoAcao.After, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }
                    }
                    else if (statusOperacao == "update")
                    {
                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update,
                                            TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                            TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        // Updates use ComandoUpdate with the same parameter dictionary.
                        executor.ComandoSql(formulario.ComandoUpdate, dictionary);

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Update,
                                            TriggerFormulario.ETipoAcao.After, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.InsertUpdate,
                                            TriggerFormulario.ETipoAcao.After, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }
                    }
                    else if (statusOperacao == "delete")
                    {
                        // Deletes run Delete Before, the delete command and Delete After.
                        // InsertUpdate triggers are not involved.
                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                            TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }

                        // The handler is re-attached as a single subscription before the delete
                        // command runs.
                        executor.OnSalvarLog -= executor_OnSalvarLog;
                        executor.OnSalvarLog += executor_OnSalvarLog;
                        executor.ComandoSql(formulario.ComandoDelete, dictionary);

                        if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                            TriggerFormulario.ETipoAcao.After, formularioValues, out retornoJsonTrigger))
                        {
                            executor.RollbackTransaction();
                            return retornoJsonTrigger;
                        }
                    }

                    // Clearing the dictionary prevents duplicate-key errors when the next row adds
                    // the same member names. Rows with any other status run nothing.
                    dictionary.Clear();
                }

                confirm.Mensagem = confirm.Sucesso
                                   ? "Registros gravados com sucesso"
                                   : "Erro ao Gravar";

                // The commit happens only after every row and trigger finished without an Erro
                // failure or exception.
                executor.CommitTransaction();
            }
            catch (Exception)
            {
                executor.RollbackTransaction();
                throw;
            }



            return Json(confirm, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Forwards the executor's log events, with the values and log type, to the application's
        /// user log.
        /// </summary>
        private void executor_OnSalvarLog(FormularioValues formularioValues, LogUsuario.ETipoLog tipoLog)
        {
            MvcApplication.ProcessarLogUsuario(formularioValues, tipoLog);
        }

        /// <summary>
        /// Deletes a master record and then its detail rows' counterparts in order: detail rows
        /// first, then the master. All of it runs in one transaction, with Delete triggers around
        /// the master.
        /// </summary>
        [HttpPost]
        public JsonResult DeleteRegistroFormulario(FormularioDto formulario, string dadosDetailRemover)
        {
            var confirm = new ConfirmResult();

            //Verifica se a Url possui view
            var result = ViewEngines.Engines.FindView(ControllerContext, formulario.Id, null);
            var findView = result.View;
            var formularioDb = formulario.Id == string.Empty
                ? new Formulario()
                : ServiceCache.GetFormulario(formulario.Id, findView != null);

            IxviniaWebException.LancarSeNulo(formulario, string.Format("O objeto formulário não pode ser nulo"), formulario);
            IxviniaWebException.LancarSeNulo(formularioDb,
                string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioDb);

            var formularioValues = new FormularioValues(formularioDb);
            formularioValues.SetValoresCampos(formulario);

            var serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new[] { new DynamicJsonConverter() });

            // dadosDetailRemover has the same shape as dadosDetail: an array of objects mapping
            // detail form ids to arrays of row objects.
            dynamic data = serializer.Deserialize(dadosDetailRemover, typeof(object));

            JsonResult resultTrigger;
            // The master's Before Delete trigger runs before the executor and the transaction
            // exist, so a failure returns without rollback.
            if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                TriggerFormulario.ETipoAcao.Before, formularioValues, out resultTrigger))
                return resultTrigger;

            var executor = new ExecutorFactory().NewExecutor(ref formularioValues);
            executor.OnSalvarLog += executor_OnSalvarLog;
            try
            {
                executor.BeginTransaction();

                int? idLog = null;

                if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario && !string.IsNullOrEmpty(formulario.TabelaLog))
                {
                    var sqlCommand = executor.ProviderSql.GetCommand();
                    sqlCommand.Connection = executor.ProviderSql.GetConnection();
                    sqlCommand.CommandTimeout = 0;

                    idLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(sqlCommand);
                }

                // Detail rows are deleted before the master record.
                foreach (DynamicJsonConverter.DynamicJsonObject item in data)
                {
                    foreach (var x in item.Dictionary)
                    {
                        var formularioId = x.Key;

                        //Verifica se a Url possui view
                        result = ViewEngines.Engines.FindView(ControllerContext, formularioId, null);
                        findView = result.View;
                        var formularioDetail = formulario.Id == string.Empty
                            ? new Formulario()
                            : ServiceCache.GetFormulario(formularioId, findView != null);

                        IxviniaWebException.LancarSeNulo(formularioDetail,
                            string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formularioDetail);

                        var formularioValuesDetail = new FormularioValues(formularioDetail);

                        // Each row's values are loaded, with the master DTO passed alongside, and
                        // the executor is pointed at them before that row's delete.
                        foreach (Dictionary<string, object> valores in (ArrayList)x.Value)
                        {
                            formularioValuesDetail.SetValoresCampos(valores, formulario);
                            executor.SetFormularioValues(ref formularioValuesDetail);

                            ConfirmResult confirmOffline = null;
                            // The optional offline events wrap each detail delete and receive the
                            // shared executor, so their work runs in the same transaction.
                            if (formularioDetail.Eventos.OfflineBeforeDeleteRegistro != null)
                            {
                                formularioDetail.Eventos.OfflineBeforeDeleteRegistro(
                                    new EventoFormularioOfflineArgs
                                    {
                                        ExecutorBase = executor,
                                        FormularioValues = formularioValuesDetail,
                                        TipoOperacao = TipoOperacaoEnum.Delete
                                    });
                            }

                            confirmOffline = DeleteFormulario(executor, formularioValuesDetail, idLog);

                            if (formularioDetail.Eventos.OfflineAfterDeleteRegistro != null)
                            {
                                formularioDetail.Eventos.OfflineAfterDeleteRegistro(
                                    new EventoFormularioOfflineArgs
                                    {
                                        ExecutorBase = executor,
                                        FormularioValues = formularioValuesDetail,
                                        TipoOperacao = TipoOperacaoEnum.Delete
                                    });
                            }

                            if (confirmOffline != null)
                            {
                                // A failed detail delete throws. The catch block then rolls back
                                // everything and rethrows, so one bad row cancels the whole
                                // delete.
                                if (!confirmOffline.Sucesso)
                                {
                                    throw new Exception(confirmOffline.Mensagem);
                                }

                                confirm.Sucesso = confirmOffline.Sucesso;
                                confirm.Mensagem = confirm.Mensagem + " " + confirmOffline.Mensagem;
                            }
                        }
                    }
                }

                // The executor still points at the last detail row, so it must be re-pointed at
                // the master values before the master delete.
                executor.SetFormularioValues(ref formularioValues);
                confirm.Sucesso = executor.Delete(idLog);

                // A failing After Delete trigger rolls back the master delete and the detail
                // deletes alike.
                if (!ExecutarTrigger(confirm, TriggerFormulario.EAcao.Delete,
                                TriggerFormulario.ETipoAcao.After, formularioValues, out resultTrigger))
                {
                    executor.RollbackTransaction();
                    return resultTrigger;
                }

                confirm.Mensagem = confirm.Sucesso ? "Registro excluído com sucesso" : "Erro ao excluir o registro";

                // The commit runs even when Delete returned false; the message then reports the
                // failure.
                executor.CommitTransaction();
                return Json(confirm, JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {
                executor.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Executa os triggers caso o acao informado contenha
        /// </summary>
        /// <param name="formularioValues"></param>
        /// <param name="acao"></param>
        /// <param name="momentoAcao"></param>
        private ConfirmResult ExecuteTriggersFormulario(
            FormularioValues formularioValues, TriggerFormulario.EAcao acao, TriggerFormulario.ETipoAcao momentoAcao)
        {
            // Runs the cached triggers that match this action and moment, in ascending Ordem. It
            // stops at the first failure whose message type is Erro and returns that result; Aviso
            // failures are recorded and later triggers still run.
            var confirm = new ConfirmResult();
            confirm.Sucesso = true;

            // When no triggers are cached for the form, the method returns success without running
            // anything.
            var listaTrigger = ServiceCache.GetTriggersFormulario(formularioValues.Formulario.Id);
            if (listaTrigger != null)
                listaTrigger = listaTrigger.Where(x => (x.Acao == acao && x.MomentoAcao == momentoAcao)).ToList();

            // Triggers run on their own executor built from the same form values.
            var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

            if (listaTrigger != null)
            {
                foreach (var trigger in listaTrigger.OrderBy(x => x.Ordem))
                {
                    var resultado = executor.ExecutarTrigger(trigger);
                    if (!resultado.Sucesso)
                    {
                        resultado.TipoMensagem = trigger.TipoMensagem.ToString();
                        // An Erro failure is returned at once. An Aviso failure marks the result
                        // unsuccessful with type Aviso and keeps going. Failures with any other
                        // message type are not recorded.
                        if (resultado.TipoMensagem == TriggerFormulario.EMensagem.Erro.ToString())
                            return resultado;

                        else if (resultado.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
                        {
                            confirm.TipoMensagem = resultado.TipoMensagem;
                            confirm.Sucesso = resultado.Sucesso;
                            confirm.TriggerResultado.AddRange(resultado.TriggerResultado);
                        }
                    }
                }
            }

            return confirm;
        }

        [HttpPost]
        public ActionResult Download(string idFormulario, string idCampoFormulario)
        {
            var result = ViewEngines.Engines.FindView(ControllerContext, idFormulario, null);
            var findView = result.View;
            var formulario = ServiceCache.GetFormulario(idFormulario, findView != null);
            var campo = formulario.CamposFormulario.FirstOrDefault(x => x.Id == idCampoFormulario);
            return null;
        }

        /// <summary>
        /// Retorna os dados de pesquisa de um campo formulario
        ///     <param name="campoFormulario">Campo Formulario a ser obtido os dados de pesquisa</param>
        /// </summary>
        public string GetValoresPesquisaCampo(CampoFormularioPesquisa campoFormulario, FormularioDto formularioDto)
        {
            // The field's current DTO value is handed to the search field before its lookup query
            // is built.
            var campoFormularioDto = formularioDto.ListaCampos.FirstOrDefault(c => c.Id == campoFormulario.Id);

            campoFormulario.SetParametros(campoFormularioDto);

            //objeto para retornar *
            var lista = new Dictionary<string, string>();

            //Verifica se é formulario de pesquisa
            if (string.IsNullOrEmpty(campoFormulario.SelectPesquisa) && campoFormulario.FormularioPesquisa == null)
            {
                //Verifica se foi informado algum formulario de origem.
                //se não for informado tem que criar todo o select e recuperar os campos..
                if (string.IsNullOrEmpty(campoFormulario.IdFormularioPesquisa))
                    return string.Empty;

                // When the field has neither a lookup SELECT nor a consultation, the view named by
                // IdFormularioPesquisa is rendered and then the consultation is fetched from the
                // cache.
                var result = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.IdFormularioPesquisa, null);
                var findView = result.View;

                if (findView != null)
                {
                    using (var sw = new StringWriter()) //e preciso usar o texswriter para percorrer a pagina ASPX
                    {
                        var viewContext = new ViewContext(ControllerContext, findView, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                        // The rendered output is written to a throwaway StringWriter; only the
                        // effects of rendering the page matter here.
                        findView.Render(viewContext, sw);
                    }
                }

                var consultaSimples = ServiceCache.GetConsulta(campoFormulario.IdFormularioPesquisa);

                campoFormulario.FormularioPesquisa = consultaSimples;
            }


            //pega a execução
            var executorSql = new ExecutorFactory().NewExecutor(campoFormulario);

            //Retorna o valor do combo
            var dataTable = executorSql.SelectPesquisa(campoFormulario);

            //preenche o objeto para retorno
            foreach (DataRow registro in dataTable.Rows)
            {
                // Column 0 becomes the key and column 1 the text, for example {"1":"Ativo"}. A
                // repeated value in column 0 makes Dictionary.Add throw ArgumentException.
                lista.Add(Convert.ToString(registro[0]), Convert.ToString(registro[1]));
            }

            //serializa o objeto JSON
            return JsonConvert.SerializeObject(lista);
        }

        /// <summary>
        /// Retorna a descrição do campo usando o mesmo método do GetValoresPesquisaCampo
        ///     <param name="campoFormulario">Campo Formulario a ser obtido os dados de pesquisa</param>
        ///     <param name="formularioDto">Dados do formulário</param>
        /// </summary>
        public string GetRegistroConsulta(CampoFormularioPesquisa campoFormulario, FormularioDto formularioDto)
        {
            // Returns the description of the field's current value from the consultation. It
            // returns null when the field is not in the DTO or the consultation returns no rows.
            var result = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.FormularioPesquisa.Id, null);
            var findView = result.View;

            //Pega o valor do campo chave informado
            var campoFormularioDto = formularioDto
                .ListaCampos
                .FirstOrDefault(c => c.Id == campoFormulario.Id);

            if (findView != null)
            {
                using (var sw = new StringWriter()) //e preciso usar o texswriter para percorrer a pagina ASPX
                {
                    var viewContext = new ViewContext(ControllerContext, findView, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                    findView.Render(viewContext, sw);
                }
            }

            var consultaSimples = ServiceCache.GetConsulta(campoFormulario.FormularioPesquisa.Id);
            IxviniaWebException.LancarSeNulo(consultaSimples, string.Format("A consulta: <b>{0}</b> não foi encontrada", campoFormulario.FormularioPesquisa.Id), consultaSimples);

            var executorSql = new ExecutorFactory().NewExecutorConsulta(consultaSimples);

            string output = null;

            if (campoFormularioDto != null)
            {
                //mando o valor da consulta e recupero as descrições
                var datatable = executorSql.Select(Convert.ToString(campoFormularioDto.Valor));

                // Only the first returned row is used. Its column is named by the consultation's
                // CampoDescricao, and a missing CampoDescricao throws.
                if (datatable != null && datatable.Rows.Count > 0)
                {
                    IxviniaWebException.LancarSeNulo(consultaSimples.CampoDescricao,
                        string.Format("O campo Descrição da consulta {0} não foi definido.", consultaSimples.Id),
                        consultaSimples.CampoDescricao);

                    output = datatable.Rows[0][consultaSimples.CampoDescricao.CampoTabela].ToString();
                }
            }


            return output;
        }

        /// <summary>
        /// Same lookup as the DTO overload, but the field value comes from a DataTable column whose
        /// name equals the field Id.
        /// </summary>
        public string GetValoresPesquisaCampo(CampoFormularioPesquisa campoFormulario, DataTable dt)
        {
            var campoFormularioDto = CampoFormularioDto.GetDto(campoFormulario);

            // The value is overwritten for each row, so the last row wins. With rows "10" and "20"
            // the field ends with "20"; with no rows it keeps the GetDto value.
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(column => campoFormularioDto.Id == column.ColumnName))
                {
                    campoFormularioDto.Valor = Convert.ToString(row[column.ColumnName]);
                    break;
                }
            }

            campoFormulario.SetParametros(campoFormularioDto);

            //objeto para retornar *
            var lista = new Dictionary<string, string>();

            //Verifica se é formulario de pesquisa
            if (string.IsNullOrEmpty(campoFormulario.SelectPesquisa) && campoFormulario.FormularioPesquisa == null)
            {
                //Verifica se foi informado algum formulario de origem.
                //se não for informado tem que criar todo o select e recuperar os campos..
                if (string.IsNullOrEmpty(campoFormulario.IdFormularioPesquisa))
                    return string.Empty;

                var result = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.IdFormularioPesquisa, null);
                var findView = result.View;

                if (findView != null)
                {
                    using (var sw = new StringWriter()) //e preciso usar o texswriter para percorrer a pagina ASPX
                    {
                        var viewContext = new ViewContext(ControllerContext, findView, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                        findView.Render(viewContext, sw);
                    }
                }

                var consultaSimples = ServiceCache.GetConsulta(campoFormulario.IdFormularioPesquisa);
                campoFormulario.FormularioPesquisa = consultaSimples;
            }


            var executorSql = new ExecutorFactory().NewExecutor(campoFormulario);

            //Retorna o valor do combo
            var dataTableConsulta = executorSql.SelectPesquisa(campoFormulario);

            //preenche o objeto para retorno
            foreach (DataRow registro in dataTableConsulta.Rows)
            {
                lista.Add(Convert.ToString(registro[0]), Convert.ToString(registro[1]));
            }

            //serializa o objeto JSON
            return JsonConvert.SerializeObject(lista);
        }

        /// <summary>
        /// Retorna a descrição do campo usando o mesmo método do GetValoresPesquisaCampo
        ///     <param name="campoFormulario">Campo Formulario a ser obtido os dados de pesquisa</param>
        ///     <param name="dt">Registros de onde é obtido o valor do campo</param>
        /// </summary>
        public string GetRegistroConsulta(CampoFormularioPesquisa campoFormulario, DataTable dt)
        {
            // Description lookup like the DTO overload, but the key value is read from a DataTable
            // column named after the field Id.
            var result = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.FormularioPesquisa.Id, null);
            var findView = result.View;

            //Pega o valor do campo chave informado
            var valorCampo = string.Empty;
            // As in the other overload, the last row supplies the value. An empty table leaves an
            // empty string, which is still sent to the consultation.
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(column => campoFormulario.Id == column.ColumnName))
                {
                    valorCampo = Convert.ToString(row[column.ColumnName]);
                    break;
                }
            }

            if (findView != null)
            {
                using (var sw = new StringWriter()) //e preciso usar o texswriter para percorrer a pagina ASPX
                {
                    var viewContext = new ViewContext(ControllerContext, findView, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                    findView.Render(viewContext, sw);
                }
            }

            var consultaSimples = ServiceCache.GetConsulta(campoFormulario.FormularioPesquisa.Id);
            IxviniaWebException.LancarSeNulo(consultaSimples, string.Format("A consulta: <b>{0}</b> não foi encontrada", campoFormulario.FormularioPesquisa.Id), consultaSimples);

            var executorSql = new ExecutorFactory().NewExecutorConsulta(consultaSimples);

            string output = null;


            //mando o valor da consulta e recupero as descrições
            var datatable = executorSql.Select(Convert.ToString(valorCampo));

            // Only the first returned row is read. Null comes back when the consultation returns
            // no rows.
            if (datatable != null && datatable.Rows.Count > 0)
            {
                IxviniaWebException.LancarSeNulo(consultaSimples.CampoDescricao,
                    string.Format("O campo Descrição da consulta {0} não foi definido.", consultaSimples.Id),
                    consultaSimples.CampoDescricao);

                output = datatable.Rows[0][consultaSimples.CampoDescricao.CampoTabela].ToString();
            }


            return output;
        }
        #endregion
    }
}
