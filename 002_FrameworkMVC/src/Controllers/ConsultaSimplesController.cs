/*
 * Serves configurable queries (ConsultaSimples) over HTTP: page actions load a query definition,
 * fill its parameters from a posted form, the query string, a cookie or a key dictionary, and pick
 * a view, while JSON actions run the query through an executor and return rows, a grid page, one
 * description or a search lookup. Most actions fetch the definition with ServiceCache.GetConsulta
 * by id and then write incoming values onto its Parametros objects. Those values must be written
 * before ExecutorFactory builds the executor that reads them. RenderConsulta and
 * RenderConsultaParametro save posted fields in the Consulta_Parametros cookie through
 * SetarCookie, and Render reads that cookie on a later request to prefill a query. The parameter
 * fillers share one field naming scheme: the parameter id alone, or with Inicial or Final for
 * ranges, prefixed with ididParam for search parameters and arrayidParam for dynamic lists, plus
 * Cond- for the condition.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace FrameworkMVC.Controllers {
    /// <summary>
    /// Each action creates its own repository and executor objects per call. Between requests the
    /// controller passes data only through the parameter cookie and through the TempData entries
    /// set before the redirect in Render.
    /// </summary>
    public class ConsultaSimplesController : BaseController {
        /// <summary>
        /// Cookie name written by SetarCookie after a form post and read back by Render, so both
        /// sides depend on this one constant.
        /// </summary>
        private const string NomeCookieParametros = "Consulta_Parametros";

        /// <summary>
        /// Returns the default view with no query loaded; the other page actions also end on Index,
        /// either directly or through ViewGenerica.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Opens a query page by id. A supplied modoIframe argument takes precedence over the
        /// modoIframe query-string value. idFormulario is used only when the query defines its own
        /// parameter form and the request is redirected.
        /// </summary>
        public ActionResult Render(string id, string idParam, bool? selecaoMultipla, bool? modoIframe, string idFormulario) {
            ViewBag.nomeIframe = Convert.ToString(Request.QueryString["nomeIframe"]);
            ViewBag.EhDetail = VerificarModoDetail();
            ViewBag.IdParam = idParam;
            ViewBag.SelecaoMultipla = selecaoMultipla;

            // Example: a call with modoIframe=false ignores ?modoIframe=true in the URL, while a
            // null argument defers to VerificarModoExibicaoIFrame.
            bool ModoExibicaoIFrame = modoIframe.HasValue ? modoIframe.Value : VerificarModoExibicaoIFrame();
            ViewBag.ModoExibicaoIFrame = ModoExibicaoIFrame;

            // The same flag is also written as a ViewData entry, so views can read it either way.
            ViewData["ModoExibicaoIframe"] = ModoExibicaoIFrame;

            // Loads the per-object states configured for this id. Each row becomes an EstadoObjeto
            // carrying the id and the IdObjeto and Estado columns, and an empty table gives an
            // empty list. RenderConsulta and RenderConsultaParametro repeat the same block.
            var estadosObjetosRepository = new RepoConfiguracao();

            var tabelaEstados = estadosObjetosRepository.GetEstadoObjetosFormulario(id);

            var estados = new List<EstadoObjeto>();

            foreach (DataRow dr in tabelaEstados.Rows) {
                var estado = new EstadoObjeto {
                    IdFormulario = id,
                    IdObjeto = Convert.ToString(dr["IdObjeto"]),
                    Estado = Convert.ToString(dr["Estado"])
                };
                estados.Add(estado);
            }

            ViewBag.EstadosObjetos = estados;

            // The definition is fetched here, but it is checked for null only after the
            // custom-view test below. An id that has its own view therefore renders even when no
            // query definition exists for it.
            var consulta = ServiceCache.GetConsulta(id);

            // If a view named exactly like the query id exists, it replaces the generic query
            // page, and none of the cookie, parameter or redirect logic below runs.
            var viewEngineResult = ViewEngines.Engines.FindView(ControllerContext, id, null);
            var view = viewEngineResult.View;

            if (view != null) {

                return View(id);
            }

            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", id), consulta);

            // Prefills parameters from the values last posted, but only on a normal full-page
            // open; iframe and detail opens start from the definition's values. The cookie holds
            // no query id, so any stored field whose name matches one of this query's parameter
            // field names is applied. The NameValueCollection overload of SetarParametros handles
            // cookie values.
            var cookie = Request.Cookies[NomeCookieParametros];

            if (cookie != null && !ModoExibicaoIFrame && !ViewBag.EhDetail) {
                SetarParametros(cookie.Values, consulta);
            }

            // The view receives the DTO from ConsultaDto.GetDto, and scripts receive the same DTO
            // serialized to JSON. CampoDescricao is the table column of the grid field whose
            // IdCampo equals IdCampoDescricao, ignoring case; it is null when no grid field
            // matches.
            ViewBag.Consulta = ConsultaDto.GetDto(consulta);
            ViewBag.ConsultaJson = JsonConvert.SerializeObject(ViewBag.Consulta);
            ViewBag.CampoDescricao = consulta.CamposGrid.FirstOrDefault(x => x.IdCampo.ToLower() == consulta.IdCampoDescricao.ToLower())?.CampoTabela;
            ViewBag.ListaCamposChave = TratarChaves(consulta);

            // A query with its own parameter form is not shown directly. The render options, the
            // caller's form id, the description column, the key columns and IdParam are stored in
            // TempData, which keeps them for the next request, and the browser is sent to
            // FormulariosBD.RenderFormularioParametros with the form id as route value.
            if (!string.IsNullOrEmpty(consulta.IdFormulario)) {
                var parametrosRender = new ParametrosRender
                                       {
                                           Detail = true,
                                           EdicaoPopUp = true
                                       };
                TempData["formularioConsultaOrigem"] = idFormulario;
                TempData["ParametroControllerConsulta"] = parametrosRender;
                TempData["CampoDescricao"] = ViewBag.CampoDescricao;
                TempData["ListaCamposChave"] = ViewBag.ListaCamposChave;
                TempData["IdParam"] = ViewBag.IdParam;

                return RedirectToAction("RenderFormularioParametros", "FormulariosBD", new RouteValueDictionary { { "id", consulta.IdFormulario } });
            }
            // Iframe mode returns the bare Index view; a full page gets ViewGenerica, which is
            // told by name to show Index.
            if (ModoExibicaoIFrame) {
                return View("Index");
            }

            return View("ViewGenerica", new ViewGenericaModel(){NomeView = "Index"});
        }

        /// <summary>
        /// Shows a query after its parameters are submitted. Parameters come from the posted form
        /// when it has fields, otherwise from the query string. A posted form is also saved to the
        /// cookie that Render reads later.
        /// </summary>
        public ActionResult RenderConsulta(FormCollection formCollection, string id, string idParam, bool? selecaoMultipla)
        {
            // Any non-empty naoUsarParametros value sets the flag, so ?naoUsarParametros=false
            // also yields true.
            string naoUsarParametros = Request.QueryString["naoUsarParametros"];

            if (!string.IsNullOrEmpty(naoUsarParametros))
            {
                ViewBag.NaoUsarParametros = true;
            }
            else
            {
                ViewBag.NaoUsarParametros = false;
            }

            var consulta = ServiceCache.GetConsulta(id);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", id), consulta);

            // An empty FormCollection means a GET or a post with no fields. In that case the
            // query-string values are applied through the NameValueCollection overload, and no
            // cookie is written.
            if (formCollection.Count == 0)
            {
                SetarParametros(Request.QueryString, consulta);
            }
            else
            {
                SetarParametros(formCollection, consulta);
                SetarCookie(formCollection);
            }

            // Unlike Render, this action takes iframe mode only from the query string.
            var modoIframe = VerificarModoExibicaoIFrame();

            ViewBag.ModoExibicaoIFrame = modoIframe;
            ViewBag.Consulta = ConsultaDto.GetDto(consulta);
            ViewBag.ConsultaJson = JsonConvert.SerializeObject(ViewBag.Consulta);
            ViewBag.IdParam = idParam;
            ViewBag.CampoDescricao = consulta.CamposGrid.FirstOrDefault(x => x.IdCampo.ToLower() == consulta.IdCampoDescricao.ToLower())?.CampoTabela;
            // A missing selecaoMultipla becomes false here, whereas Render passes null through to
            // the view.
            ViewBag.SelecaoMultipla = selecaoMultipla ?? false;
            ViewBag.ListaCamposChave = TratarChaves(consulta);

            var estadosObjetosRepository = new RepoConfiguracao();

            var tabelaEstados = estadosObjetosRepository.GetEstadoObjetosFormulario(id);

            var estados = new List<EstadoObjeto>();

            // Same state loading as in Render, keyed by the query id.
            foreach (DataRow dr in tabelaEstados.Rows) {
                var estado = new EstadoObjeto
                             {
                    IdFormulario = id,
                    IdObjeto = Convert.ToString(dr["IdObjeto"]),
                    Estado = Convert.ToString(dr["Estado"])
                };
                estados.Add(estado);
            }

            ViewBag.EstadosObjetos = estados;
            // EhDetail comes from the Detail query-string value; here it only feeds the view and
            // does not affect which view is returned.
            ViewBag.EhDetail = VerificarModoDetail();

            if(modoIframe)
            {
                return View("Index");
            }

            return View("ViewGenerica", new ViewGenericaModel(){NomeView = "Index"});
        }

        /// <summary>
        /// Variant driven by a ParametrosRender object instead of the query string. Without a
        /// posted form, parameters are filled from parametrosRender.ListaChave. A null
        /// parametrosRender leaves every flag false and the definition's parameters untouched.
        /// </summary>
        public ActionResult RenderConsultaParametro(FormCollection formCollection, string id, ParametrosRender parametrosRender) {
            ViewBag.NaoUsarParametros = parametrosRender != null && parametrosRender.NaoUsarParametros;
            var consulta = ServiceCache.GetConsulta(id);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", id), consulta);

            if (formCollection.Count == 0) {
                if (parametrosRender != null) SetarParametrosLista(parametrosRender.ListaChave, consulta);
            }
            else {
                SetarParametros(formCollection, consulta);
                SetarCookie(formCollection);
            }

            ViewBag.Consulta = ConsultaDto.GetDto(consulta);
            ViewBag.ConsultaJson = JsonConvert.SerializeObject(ViewBag.Consulta);
            // IdParam is set to an empty string, because this variant receives no idParam.
            ViewBag.IdParam = "";
            // Same description-column lookup as the other actions, with an explicit null test in
            // place of the null-conditional operator.
            var campoDescricao = consulta.CamposGrid.FirstOrDefault(x => x.IdCampo.ToLower() == consulta.IdCampoDescricao.ToLower());
            ViewBag.CampoDescricao = campoDescricao != null ? campoDescricao.CampoTabela : null;
            ViewBag.SelecaoMultipla = parametrosRender != null && parametrosRender.SelecaoMultipla;
            var estadosObjetosRepository = new RepoConfiguracao();

            var tabelaEstados = estadosObjetosRepository.GetEstadoObjetosFormulario(id);

            var estados = new List<EstadoObjeto>();

            foreach (DataRow dr in tabelaEstados.Rows) {
                var estado = new EstadoObjeto {
                    IdFormulario = id,
                    IdObjeto = Convert.ToString(dr["IdObjeto"]),
                    Estado = Convert.ToString(dr["Estado"])
                };
                estados.Add(estado);
            }

            ViewBag.EstadosObjetos = estados;
            ViewBag.ListaCamposChave = TratarChaves(consulta);
            ViewBag.Detail = parametrosRender != null && parametrosRender.Detail;

            // Iframe mode is taken from parametrosRender.Detail and not from the query string, so
            // a detail render always gets the bare Index view.
            ViewBag.ModoExibicaoIFrame = ViewBag.Detail;
            if (ViewBag.ModoExibicaoIFrame) {
                return View("Index");
            }

            return View("ViewGenerica", new ViewGenericaModel(){NomeView = "Index"});

        }

        /// <summary>
        /// Copies every posted field, not only parameter fields, into the multi-value
        /// Consulta_Parametros cookie. When the response already carries that cookie, its values
        /// are cleared first so keys from an earlier form do not mix with the new ones. No expiry
        /// is set, so browsers keep it as a session cookie.
        /// </summary>
        private void SetarCookie(FormCollection formCollection) {
            if (Response.Cookies[NomeCookieParametros] == null) {
                var cookie = new HttpCookie(NomeCookieParametros);
                cookie.Values.Add(formCollection);
                Response.Cookies.Add(cookie);
            }
            else {
                Response.Cookies[NomeCookieParametros].Values.Clear();

                Response.Cookies[NomeCookieParametros].Values.Add(formCollection);
            }
        }

        /// <summary>
        /// Reads modoIframe from the query string. bool.TryParse accepts only true or false, in any
        /// letter case, so values such as 1 or yes, as well as a missing key, all give false.
        /// </summary>
        private bool VerificarModoExibicaoIFrame() {
            string modoIframe = Request.QueryString["modoIframe"];
            if (!string.IsNullOrEmpty(modoIframe)) {
                bool oModoIframe;

                bool.TryParse(modoIframe, out oModoIframe);

                return oModoIframe;
            }
            return false;
        }

        /// <summary>
        /// Applies the same parsing rule as VerificarModoExibicaoIFrame to the Detail query-string
        /// key.
        /// </summary>
        private bool VerificarModoDetail() {
            string ehDetail = Request.QueryString["Detail"];
            if (!string.IsNullOrEmpty(ehDetail)) {
                bool oEhdetail;

                bool.TryParse(ehDetail, out oEhdetail);

                return oEhdetail;
            }

            return false;
        }

        /// <summary>
        /// Returns all rows of a query as JSON after copying client parameter values onto the
        /// definition. Each DTO is matched by IdParametro: unknown ids are skipped, parameters
        /// without a DTO keep their current values, and among duplicate ids the later DTO wins.
        /// filtros and limit go to SelectAll as received.
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistrosConsulta(string id, List<ParametroConsultaDto> parametros, List<FiltrosFormulario> filtros, int? limit) {
            var consulta = ServiceCache.GetConsulta(id);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", id), consulta);

            if (parametros != null) {
                foreach (var parametroDto in parametros) {
                    var param = consulta.Parametros.Any(x => x.IdParametro == parametroDto.IdParametro) ? consulta.Parametros.FirstOrDefault(x => x.IdParametro == parametroDto.IdParametro) : null;
                    if (param != null) {
                        // All four values are overwritten, nulls included, so a DTO clears any
                        // field the client left empty.
                        param.Valor1 = parametroDto.Valor1;
                        param.Valor2 = parametroDto.Valor2;
                        param.ValoresSelecionados = parametroDto.ValoresSelecionados;
                        param.ValorCondicao = parametroDto.ValorCondicao;
                    }
                }
            }

            // The executor is built only after the copy loop, so it sees the client's values;
            // ConvertToJson shapes the resulting DataTable using the query definition.
            var executor = new ExecutorFactory().NewExecutorConsulta(consulta);

            var valorJson = ConvertToJson(executor.SelectAll(filtros, limit), consulta);

            return Json(valorJson, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// ValidateInput(false) lets posted fields that contain markup-like characters reach this
        /// action without request validation rejecting them; the parametros and filtros fields
        /// carry JSON text. Returns one page of rows plus the total row count.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult GetRegistrosConsultaGrid(FormCollection formCollection) {
            // Field names follow the grid's paging and sorting protocol. Convert.ToBoolean turns a
            // missing pesquisaUnificada into false and throws on any text other than true or
            // false.
            string pagenum = formCollection["pagenum"];
            string pagesize = formCollection["pagesize"];
            string sortName = formCollection["sortdatafield"];
            string sortOrder = formCollection["sortorder"];
            bool pesquisaUnificada = Convert.ToBoolean(formCollection["pesquisaUnificada"]);

            // Initial value only; SelectTotalRows overwrites it using the same filters and
            // unified-search flag as the paged select, so the count matches the rows.
            int totalRows = -1;

            var consulta = ServiceCache.GetConsulta(formCollection["id"]);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", formCollection["id"]), consulta);

            var javascriptSerializer = new JavaScriptSerializer();

            // JavaScriptSerializer returns an object that is cast to a list of
            // ParametroConsultaDto below. A JSON null yields null, and the copy loop is then
            // skipped.
            var param = javascriptSerializer.Deserialize(formCollection["parametros"], typeof(List<ParametroConsultaDto>));

            List<FiltrosFormulario> filtros = new List<FiltrosFormulario>();

            // Without a filtros field the empty list stays, so the executor receives no filters
            // rather than null.
            if(formCollection["filtros"] != null)
                filtros = (List<FiltrosFormulario>)javascriptSerializer.Deserialize(formCollection["filtros"], typeof(List<FiltrosFormulario>));

            if (param != null) {
                // Same matching rule as GetRegistrosConsulta: the entry for a known IdParametro
                // overwrites all four values, and unknown ids are ignored.
                foreach (var parametroDto in (List<ParametroConsultaDto>) param) {
                    var parametro = consulta.Parametros.Any(x => x.IdParametro == parametroDto.IdParametro) ? consulta.Parametros.FirstOrDefault(x => x.IdParametro == parametroDto.IdParametro) : null;
                    if (parametro != null) {
                        parametro.Valor1 = parametroDto.Valor1;
                        parametro.Valor2 = parametroDto.Valor2;
                        parametro.ValoresSelecionados = parametroDto.ValoresSelecionados;
                        parametro.ValorCondicao = parametroDto.ValorCondicao;
                    }
                }
            }

            var executor = new ExecutorFactory().NewExecutorConsulta(consulta);
            totalRows = executor.SelectTotalRows(filtros, pesquisaUnificada);

            var tabela = new DataTable();


            // Order priority is a client sort that passes OrdenacaoValida, then the definition's
            // OrdemSelect, then the key columns. Example: sortdatafield Nome with sortorder desc
            // gives the order text "Nome desc", while sortorder "desc;x" fails the check and falls
            // through to OrdemSelect.
            if (!string.IsNullOrEmpty(sortName) && !string.IsNullOrEmpty(sortOrder) && OrdenacaoValida(sortName, sortOrder)) {
                // Convert.ToInt16 turns a missing page number or page size into 0 and throws
                // OverflowException for values above 32767.
                tabela = executor.SelectAll(filtros, Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), sortName + " " + sortOrder, pesquisaUnificada);
            }
            else {
                if (!string.IsNullOrEmpty(consulta.OrdemSelect))
                    tabela = executor.SelectAll(filtros, Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), consulta.OrdemSelect, pesquisaUnificada);
                else {
                    // Joins the key columns with commas: keys Codigo and Serie give
                    // "Codigo,Serie", and a query with no keys gives an empty order text.
                    var ordem = consulta.CamposChave.Aggregate("", (current, campoChave) => (current == "") ? campoChave.CampoConsulta.CampoTabela : current + "," + campoChave.CampoConsulta.CampoTabela);
                    tabela = executor.SelectAll(filtros, Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), ordem, pesquisaUnificada);
                }

            }

            // The result of GetObjectFromDataTable is cast to a list of dictionaries, one per row,
            // before it is formatted against the grid field definitions.
            object valor = GetObjectFromDataTable(tabela);

            var dados = GetObjectFromDataTableFormatado((List<Dictionary<string, object>>) valor, consulta.CamposGrid);

            // The anonymous object fixes the property names totalRows and rows that the grid reads
            // from the response.
            var data = new
                        {
                totalRows,
                rows = dados
            };

            var result = Json(data, JsonRequestBehavior.AllowGet);
            return result;
        }

        /// <summary>
        /// Accepts a column made only of word characters (letters, digits, underscore) and dots,
        /// such as Pedido.Numero, and a direction of asc or desc in any case. Anything else,
        /// including spaces or commas in the column, is rejected, so at most one column and one
        /// direction are joined into the order text.
        /// </summary>
        private static bool OrdenacaoValida(string campo, string ordem) {
            return Regex.IsMatch(campo, @"^[\w\.]+$")
                   && (ordem.Equals("asc", StringComparison.OrdinalIgnoreCase) || ordem.Equals("desc", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs the lookup query named by the field's IdFormularioPesquisa for autocomplete. Each
        /// ParametrosPesquisa entry whose key equals a parameter's IdParametro sets that
        /// parameter's Valor1; Valor2, the selections and the condition keep their current values.
        /// When several entries share a key, the last one wins.
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistrosConsultaAutoComplete(CampoFormularioDto campoFormulario) {
            var consulta = ServiceCache.GetConsulta(campoFormulario.CampoFormularioPesquisa.IdFormularioPesquisa);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", campoFormulario.CampoFormularioPesquisa.IdFormularioPesquisa), consulta);

            if (campoFormulario != null) {
                foreach (var parametro in consulta.Parametros) {
                    foreach (var parametroPesquisa in campoFormulario.CampoFormularioPesquisa.ParametrosPesquisa) {
                        if (parametroPesquisa.Key == parametro.IdParametro)
                            parametro.Valor1 = parametroPesquisa.Value;
                    }
                }
            }

            var executor = new ExecutorFactory().NewExecutorConsulta(consulta);

            // SelectAll is called with no filters or limit, and the table is shaped by
            // ConvertToJson with this definition.
            var valorJson = ConvertToJson(executor.SelectAll(), consulta);

            return Json(valorJson, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the description text of the record identified by idObjeto as a JSON string, or
        /// JSON null when no row is found.
        /// </summary>
        [HttpGet]
        public JsonResult GetRegistroConsulta(string id, string idObjeto) {
            // When a view named after the id exists, it is rendered into a StringWriter with this
            // controller's ViewData and TempData before the query definition is loaded.
            var viewEngineResult = ViewEngines.Engines.FindView(ControllerContext, id, null);
            var view = viewEngineResult.View;

            if (view != null) {
                using (var sw = new StringWriter()) {
                    var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                    view.Render(viewContext, sw);
                }
            }

            var consulta = ServiceCache.GetConsulta(id);
            IxviniaWebException.LancarSeNulo(consulta, String.Format("A consulta: <b>{0}</b> não foi encontrada", id), consulta);

            var executor = new ExecutorFactory().NewExecutorConsulta(consulta);

            string descricao = null;

            var linhas = executor.Select(idObjeto);

            // The query must define CampoDescricao only when a row exists. The description comes
            // from that column of the first row, so with several matching rows the rest are
            // ignored.
            if (linhas != null && linhas.Rows.Count > 0) {
                IxviniaWebException.LancarSeNulo(consulta.CampoDescricao, String.Format("O campo Descrição da consulta {0} não foi definido.", consulta.Id), consulta.CampoDescricao);
                descricao = linhas.Rows[0][consulta.CampoDescricao.CampoTabela].ToString();
            }
            return Json(descricao, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists the table column of each key field in definition order and skips blank names; the
        /// list is empty when no key has a column. Because it is public static, it can be used
        /// without a controller instance.
        /// </summary>
        public static List<string> TratarChaves(ConsultaSimples consulta) {
            var conditions = new List<string>();
            foreach (var campoConsultaChave in consulta.CamposChave) {
                if (!String.IsNullOrWhiteSpace(campoConsultaChave.CampoConsulta.CampoTabela))
                    conditions.Add(campoConsultaChave.CampoConsulta.CampoTabela);
            }
            return conditions;
        }

        /// <summary>
        /// Fills parameters from a dictionary whose keys are a parameter id, optionally followed by
        /// Inicial or Final. Unlike SetarParametros, every parameter type uses these keys with no
        /// ididParam or arrayidParam prefix, parameters missing from the dictionary keep their
        /// values, and each matched parameter gets an empty ValorCondicao. A null dictionary
        /// returns the query unchanged.
        /// </summary>
        private ConsultaSimples SetarParametrosLista(Dictionary<string, string> listaChave, ConsultaSimples consulta) {
            if (listaChave == null) return consulta;
            foreach (var parametro in consulta.Parametros) {
                foreach (var chave in listaChave)
                {
                    // Strips the range suffix to find the owning parameter. Both DataInicial and
                    // DataFinal give Data, so the two halves of a range reach the same parameter,
                    // in separate iterations.
                    var idParametroChave = chave.Key.Replace("Inicial", "").Replace("Final", "");
                        if(parametro.IdParametro == idParametroChave)
                        {
                            if(parametro.TipoComplexo == TipoComplexoParametroEnum.Comum) {
                                if(parametro.EhBetween) {
                                    if(parametro.TipoParametro == TipoParametroEnum.DateTime) {
                                        var valorInicial = "";
                                        var valorFinal = "";
                                        // IndexOf greater than 0 means the suffix appears after at
                                        // least one character. Only one of the two locals is
                                        // filled per key; the other stays empty and is skipped
                                        // below.
                                        if(chave.Key.IndexOf("Inicial", StringComparison.OrdinalIgnoreCase) > 0)
                                            valorInicial = chave.Value;
                                        else if(chave.Key.IndexOf("Final", StringComparison.OrdinalIgnoreCase) > 0)
                                            valorFinal = chave.Value;

                                        if(!String.IsNullOrEmpty(valorInicial))
                                        {
                                            try {
                                                // The start date is reformatted as day/month/year
                                                // with no time. Convert.ToDateTime parses with the
                                                // current culture, and a parse failure becomes an
                                                // ApplicationException that names the parameter.
                                                parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                            }
                                            catch(Exception) {
                                                throw new ApplicationException(String.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                            }
                                        }

                                        if(!String.IsNullOrEmpty(valorFinal))
                                        {
                                            try {
                                                // The end date gets 23:59:59 added, so a final date
                                                // covers up to the last second of that day, and the
                                                // time is kept in the format.
                                                parametro.Valor2 = Convert.ToDateTime(valorFinal).Add(new TimeSpan(0, 23, 59, 59)).ToString("dd/MM/yyyy HH:mm:ss");
                                            }
                                            catch(Exception) {
                                                throw new ApplicationException(String.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                            }
                                        }
                                    }
                                    else {
                                        if(chave.Key.IndexOf("Inicial", StringComparison.OrdinalIgnoreCase) > 0)
                                            parametro.Valor1 = chave.Value;
                                        else if(chave.Key.IndexOf("Final", StringComparison.OrdinalIgnoreCase) > 0)
                                            parametro.Valor2 = chave.Value;
                                    }
                                }
                                else {
                                    // A single date goes through the same parse-and-reformat rule
                                    // as a range start; an empty value leaves Valor1 as it was.
                                    if(parametro.TipoParametro == TipoParametroEnum.DateTime) {
                                        var valorInicial = chave.Value;
                                        if(!String.IsNullOrEmpty(valorInicial))
                                        {
                                            try {
                                                parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                            }
                                            catch(Exception) {
                                                throw new ApplicationException(String.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                            }
                                        }
                                    }
                                    else {
                                        parametro.Valor1 = chave.Value;
                                    }
                                }
                            }
                            else {
                                if(parametro.TipoComplexo == TipoComplexoParametroEnum.Pesquisa) {
                                    if(parametro.EhBetween) {
                                        if(chave.Key.IndexOf("Inicial", StringComparison.OrdinalIgnoreCase) > 0)
                                            parametro.Valor1 = chave.Value;
                                        else if(chave.Key.IndexOf("Final", StringComparison.OrdinalIgnoreCase) > 0)
                                            parametro.Valor2 = chave.Value;
                                    }
                                    else {
                                        parametro.Valor1 = chave.Value;
                                    }
                                }
                                else if(parametro.TipoComplexo == TipoComplexoParametroEnum.ComboBox) {
                                    parametro.Valor1 = chave.Value;
                                }
                                else if(parametro.TipoComplexo == TipoComplexoParametroEnum.ListaFixa) {
                                    if(!String.IsNullOrEmpty(chave.Value))
                                    {
                                        // Comma-separated ids are appended to ValoresSelecionados.
                                        // A value of "3,8" adds "3" and "8" after whatever the
                                        // list already holds.
                                        var arrayIds = chave.Value.Split(new Char[]{','});
                                        parametro.ValoresSelecionados.AddRange(arrayIds);
                                    }
                                }
                                else if(parametro.TipoComplexo == TipoComplexoParametroEnum.ListaDinamica) {
                                    if(!String.IsNullOrEmpty(chave.Value))
                                    {
                                        // Expects a JSON array of objects and keeps the value of
                                        // each object's first property. For example,
                                        // [{"id":"7","nome":"x"}] adds "7".
                                        var objeto = JsonConvert.DeserializeObject(chave.Value);

                                        foreach(var kevValue in (IEnumerable)objeto)
                                        {
                                            var retorno = ((JProperty)(((JToken)kevValue).First)).Value.ToString();
                                            parametro.ValoresSelecionados.Add(retorno);
                                        }
                                    }
                                }
                            }
                            // Every matched parameter ends with an empty condition, whatever its
                            // type.
                            parametro.ValorCondicao = "";
                        }
                }
            }
            return consulta;
        }

        /// <summary>
        /// Fills parameters from posted fields. This overload is chosen for FormCollection
        /// arguments, and the NameValueCollection overload below repeats the same rules. Every
        /// parameter is visited. Comum, Pesquisa and ComboBox parameters with no matching field get
        /// null, which clears earlier values. List parameters instead keep their existing
        /// selections and extend them.
        /// </summary>
        private ConsultaSimples SetarParametros(FormCollection formCollection, ConsultaSimples consulta)
        {
            foreach (var parametro in consulta.Parametros) {
                if (parametro.TipoComplexo == TipoComplexoParametroEnum.Comum) {
                    if (parametro.EhBetween) {
                        if (parametro.TipoParametro == TipoParametroEnum.DateTime) {
                            // Date ranges read the fields id+Inicial and id+Final. An empty side
                            // is set to null, and the end side gets 23:59:59 added as in
                            // SetarParametrosLista.
                            var valorInicial = formCollection[parametro.IdParametro + "Inicial"];
                            var valorFinal = formCollection[parametro.IdParametro + "Final"];

                            if (!string.IsNullOrEmpty(valorInicial)) {
                                try {
                                    parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor1 = null;
                            }

                            if (!string.IsNullOrEmpty(valorFinal)) {
                                try {
                                    parametro.Valor2 = Convert.ToDateTime(valorFinal).Add(new TimeSpan(0, 23, 59, 59)).ToString("dd/MM/yyyy HH:mm:ss");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor2 = null;
                            }
                        }
                        else {
                            // Ranges of types other than DateTime are copied as raw text, with no
                            // parsing or reformatting.
                            parametro.Valor1 = formCollection[parametro.IdParametro + "Inicial"];
                            parametro.Valor2 = formCollection[parametro.IdParametro + "Final"];
                        }
                    }
                    else {
                        if (parametro.TipoParametro == TipoParametroEnum.DateTime) {
                            var valorInicial = formCollection[parametro.IdParametro];
                            if (!string.IsNullOrEmpty(valorInicial)) {
                                try {
                                    parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor1 = null;
                            }
                        }
                        else {
                            parametro.Valor1 = formCollection[parametro.IdParametro];
                        }
                    }
                }
                else {
                    if (parametro.TipoComplexo == TipoComplexoParametroEnum.Pesquisa) {
                        if (parametro.EhBetween) {
                            // Search parameters read fields prefixed with ididParam. A parameter
                            // named Cliente uses ididParamCliente, or ididParamClienteInicial and
                            // ididParamClienteFinal for a range.
                            parametro.Valor1 = formCollection["ididParam" + parametro.IdParametro + "Inicial"];
                            parametro.Valor2 = formCollection["ididParam" + parametro.IdParametro + "Final"];
                        }
                        else {
                            parametro.Valor1 = formCollection["ididParam" + parametro.IdParametro];
                        }
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ComboBox) {
                        parametro.Valor1 = formCollection[parametro.IdParametro];
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ListaFixa) {
                        if (!string.IsNullOrEmpty(formCollection[parametro.IdParametro])) {
                            var arrayIds = formCollection[parametro.IdParametro].Split(new Char[]{','});
                            parametro.ValoresSelecionados.AddRange(arrayIds);
                        }
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ListaDinamica) {
                        // A dynamic list reads a JSON array from arrayidParam plus the id and
                        // keeps the first property value of each object.
                        if (!string.IsNullOrEmpty(formCollection["arrayidParam" + parametro.IdParametro])) {
                            var objeto = JsonConvert.DeserializeObject(formCollection["arrayidParam" + parametro.IdParametro]);

                            foreach (var kevValue in (IEnumerable) objeto) {
                                var retorno = ((JProperty) (((JToken) kevValue).First)).Value.ToString();
                                parametro.ValoresSelecionados.Add(retorno);
                            }
                        }
                    }
                }
                
                // The condition comes from Cond- plus the id for every parameter type; a missing
                // field sets it to null.
                parametro.ValorCondicao = formCollection["Cond-" + parametro.IdParametro];
            }

            return consulta;
        }

        /// <summary>
        /// Same rules as the FormCollection overload, used for Request.QueryString in
        /// RenderConsulta and for the cookie values in Render. A change to the field naming has to
        /// be made in both overloads and in SetarParametrosLista to keep every source consistent.
        /// </summary>
        private ConsultaSimples SetarParametros(NameValueCollection  formCollection, ConsultaSimples consulta)
        {
            foreach (var parametro in consulta.Parametros) {
                if (parametro.TipoComplexo == TipoComplexoParametroEnum.Comum) {
                    if (parametro.EhBetween) {
                        if (parametro.TipoParametro == TipoParametroEnum.DateTime) {
                            var valorInicial = formCollection[parametro.IdParametro + "Inicial"];
                            var valorFinal = formCollection[parametro.IdParametro + "Final"];

                            if (!string.IsNullOrEmpty(valorInicial)) {
                                try {
                                    parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor1 = null;
                            }

                            if (!string.IsNullOrEmpty(valorFinal)) {
                                try {
                                    parametro.Valor2 = Convert.ToDateTime(valorFinal).Add(new TimeSpan(0, 23, 59, 59)).ToString("dd/MM/yyyy HH:mm:ss");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor2 = null;
                            }
                        }
                        else {
                            parametro.Valor1 = formCollection[parametro.IdParametro + "Inicial"];
                            parametro.Valor2 = formCollection[parametro.IdParametro + "Final"];
                        }
                    }
                    else {
                        if (parametro.TipoParametro == TipoParametroEnum.DateTime) {
                            var valorInicial = formCollection[parametro.IdParametro];
                            if (!string.IsNullOrEmpty(valorInicial)) {
                                try {
                                    parametro.Valor1 = Convert.ToDateTime(valorInicial).ToString("dd/MM/yyyy");
                                }
                                catch (Exception) {
                                    throw new ApplicationException(string.Format("Parâmetro: {0} está com valor inválido.", parametro.NomeParametro));
                                }
                            }
                            else {
                                parametro.Valor1 = null;
                            }
                        }
                        else {
                            parametro.Valor1 = formCollection[parametro.IdParametro];
                        }
                    }
                }
                else {
                    if (parametro.TipoComplexo == TipoComplexoParametroEnum.Pesquisa) {
                        if (parametro.EhBetween) {
                            parametro.Valor1 = formCollection["ididParam" + parametro.IdParametro + "Inicial"];
                            parametro.Valor2 = formCollection["ididParam" + parametro.IdParametro + "Final"];
                        }
                        else {
                            parametro.Valor1 = formCollection["ididParam" + parametro.IdParametro];
                        }
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ComboBox) {
                        parametro.Valor1 = formCollection[parametro.IdParametro];
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ListaFixa) {
                        if (!string.IsNullOrEmpty(formCollection[parametro.IdParametro])) {
                            var arrayIds = formCollection[parametro.IdParametro].Split(new Char[]{','});
                            parametro.ValoresSelecionados.AddRange(arrayIds);
                        }
                    }
                    else if (parametro.TipoComplexo == TipoComplexoParametroEnum.ListaDinamica) {
                        if (!string.IsNullOrEmpty(formCollection["arrayidParam" + parametro.IdParametro])) {
                            var objeto = JsonConvert.DeserializeObject(formCollection["arrayidParam" + parametro.IdParametro]);

                            foreach (var kevValue in (IEnumerable) objeto) {
                                var retorno = ((JProperty) (((JToken) kevValue).First)).Value.ToString();
                                parametro.ValoresSelecionados.Add(retorno);
                            }
                        }
                    }
                }
                
                parametro.ValorCondicao = formCollection["Cond-" + parametro.IdParametro];
            }

            return consulta;
        }

        /// <summary>
        /// Returns a code-to-text map for a search field and requires an authenticated user. The
        /// DTO is converted to the domain field, whose parameters are then set from the same DTO.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GetPesquisaCampo(CampoFormularioDto campoFormulario) {
            var campo = CampoFormularioDto.CampoFormularioPesquisaDto.ConvertDtoToDomain(campoFormulario);

            if(campo != null)
            {
                campo.SetParametros(campoFormulario);
            }

            var retorno = new Dictionary<string, string>();


            // When the field has neither its own select nor an attached query, it takes the query
            // whose id is IdFormularioPesquisa. As in GetRegistroConsulta, a view with that name,
            // if one exists, is rendered first.
            if (string.IsNullOrEmpty(campo.SelectPesquisa) && campo.FormularioPesquisa == null) {
                var viewEngineResult = ViewEngines.Engines.FindView(ControllerContext, campo.IdFormularioPesquisa, null);
                var view = viewEngineResult.View;

                if (view != null) {
                    using (var sw = new StringWriter()) {
                        var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
                        view.Render(viewContext, sw);
                    }
                }

                var consultaPesquisa = ServiceCache.GetConsulta(campo.IdFormularioPesquisa);

                campo.FormularioPesquisa = consultaPesquisa;
            }
            // The executor is built from the field rather than from a query, and SelectPesquisa
            // runs the field's lookup.
            var executor = new ExecutorFactory().NewExecutor(campo);

            var tabela = executor.SelectPesquisa(campo);

            // Column 0 of each row is the key and column 1 the text. A repeated key makes
            // Dictionary.Add throw ArgumentException, and a result with fewer than two columns
            // throws when linha[1] is read.
            foreach(DataRow linha in tabela.Rows) {
                retorno.Add(Convert.ToString(linha[0]), Convert.ToString(linha[1]));
            }

            // The map is serialized to a string first and then passed to Json, so the response
            // body is a JSON string that itself contains JSON, and the client has to parse it
            // twice.
            return Json(JsonConvert.SerializeObject(retorno), JsonRequestBehavior.AllowGet);
        }
    }
}
