/*
 * Backs a form layout designer, with each data access going through a RepoFactory built from the
 * session flag "AcessoBancoCliente", which RibManutencaoServer and RibManutencaoCliente set. Index
 * loads one form and puts its DTO, validations, available component types, system components and
 * server commands in ViewBag for the generic view. SaveLayoutFormulario applies a posted layout to
 * the loaded form in ordered passes: per-item properties first, then wrapped items and events,
 * then the Remover*NaoSalvos calls. It then persists the form and clears its cache entry. The
 * remaining JSON actions return events and JavaScript functions for the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Models;
using FrameworkMVC.Models.Rib;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using Newtonsoft.Json;

namespace FrameworkMVC.Controllers
{
    public class RibController : BaseController
    {
        /// <summary>
        /// Builds a new RepoFactory on every read, so one request may create several factories. The
        /// session flag decides the argument, and it defaults to true on first access unless
        /// RibManutencaoServer has already stored false.
        /// </summary>
        private RepoFactory GetRepoFactory
        {
            get
            {
                // Unboxing a null session value with the (bool) cast below would throw, so the
                // flag is seeded before it is read.
                if (Session["AcessoBancoCliente"] == null)
                    Session["AcessoBancoCliente"] = true;
                

                return new RepoFactory((bool)Session["AcessoBancoCliente"]);
            }
        }
        
        /// <summary>
        /// Renders the designer for form id, with everything the view needs passed through ViewBag
        /// rather than a typed model.
        /// </summary>
        public ActionResult Index(string id)
        {
            Formulario formulario = GetRepoFactory.NewRepoFormulario().GetFormulario(id);
            FormularioDto formularioDto = FormularioDto.GetDto(formulario);

            ViewBag.Formulario = formulario;
            ViewBag.FormularioDto = formularioDto;
            // ViewBag.Validacoes is only set when the form has validations, so the view sees null
            // rather than "[]" for a form without any.
            if (formularioDto.ListaValidacoes.Count >0)
                ViewBag.Validacoes = JsonConvert.SerializeObject(formularioDto.ListaValidacoes);
            
            // Two separate lists are used: the component types the user may drop onto the form,
            // and the default system types handled below.
            IList<TipoObjetoHtml> tipos = GetRepoFactory.NewRepoTipoObjetoHtml().ObterobjetosDisponiveisFormulario();

            ViewBag.ComponentesHtml = tipos.Select(x => TipoObjetoHtmlDto.GetDto(x)).ToList();
            IList<TipoObjetoHtml> objetosSistemaDB = GetRepoFactory.NewRepoTipoObjetoHtml().ObterobjetosPadraoFormulario();
            List<TipoObjetoHtmlDto> objetosSistema = objetosSistemaDB.Select(x => TipoObjetoHtmlDto.GetDto(x)).ToList();
            List<ObjetoHtmlDto> tipossistema = new List<ObjetoHtmlDto>();

            // For each system type, the form's stored object of that type is used when one exists.
            // Otherwise a placeholder DTO is built so that every system component always appears
            // in the designer.
            foreach (TipoObjetoHtml objSistema in objetosSistemaDB)
            {
                ObjetoHtml obj = formulario.ObjetosHtml
                                           .FirstOrDefault(x => x.TipoObjetoHtml.Id == objSistema.Id);
                if (obj != null)
                {
                    tipossistema.Add(ObjetoHtmlDto.GetDto(obj));
                }
                else
                {
                    // The placeholder's Id, IdHtml and Label all equal the type's Descricao, with
                    // an empty CSS class. SaveLayoutFormulario's ComponenteSistema branch treats
                    // this exact shape as unchanged and skips it.
                    var dto = new ObjetoHtmlDto();
                    dto.ClasseCss = "";
                    dto.Id = objSistema.Descricao;
                    dto.IdHtml = objSistema.Descricao;
                    dto.Label = objSistema.Descricao;
                    dto.TipoObjetoHtml = TipoObjetoHtmlDto.GetDto(objSistema);
                    // BtnGravarDuplicar starts hidden. This is why saving a visible
                    // BtnGravarDuplicar counts as a change in SaveLayoutFormulario.
                    if (objSistema.Descricao == "BtnGravarDuplicar")
                        dto.Invisivel = true;

                    tipossistema.Add(dto);
                }
            }
            
            
            // OrderBy is deferred, so the sort runs when the view enumerates ComponentesSistema.
            ViewBag.ComponentesSistema = tipossistema.OrderBy(x => x.Label);

            IList<ComandoServer> comandos = GetRepoFactory.NewRepoMetodosServer().GetTodosComandos();


            ViewBag.ComandosServer = comandos;
            
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "Rib" });
        }

        /// <summary>
        /// Points later repository access at the store selected by a false flag, then redirects to
        /// the action named by acao in this controller.
        /// </summary>
        public ActionResult RibManutencaoServer(string acao)
        {
            Session["AcessoBancoCliente"] = false;
            return RedirectToAction(acao);
        }

        /// <summary>
        /// Restores the default true flag, then redirects to the action named by acao.
        /// </summary>
        public ActionResult RibManutencaoCliente(string acao)
        {
            Session["AcessoBancoCliente"] = true;
            return RedirectToAction(acao);
        }
        
        /// <summary>
        /// Lists the forms available for editing as DTOs for the selection view.
        /// </summary>
        public ActionResult SelecaoFormulario()
        {
            IList<Formulario> lista = GetRepoFactory.NewRepoFormulario().ObterListaFormularios();

            List<FormularioDto> listaDto = lista.Select(formulario => FormularioDto.GetDto(formulario)).ToList();

            ViewBag.FormulariosDto = listaDto;
            return View("ViewGenerica", new ViewGenericaModel { NomeView = "SelecaoFormulario" });
        }

        [HttpPost]
        public JsonResult SaveLayoutFormulario(string formularioId, List<ParametrosSave> campos, 
                                               List<ParametrosEventosSave> eventosFormulario,
                                               List<ValidacaoDto> validacoes)
        {
            // The reply is always this ConfirmResult serialized to JSON. A missing form gives
            // Sucesso false and nothing is changed or saved.
            var confirm = new ConfirmResult();
            RepoFormulario repoFormulario = GetRepoFactory.NewRepoFormulario();
            Formulario formulario = repoFormulario.GetFormulario(formularioId);

            if (formulario == null) {
                confirm.Sucesso = false;
                confirm.Mensagem = "Formulário não encontrado.";
            }
            else
            {
                // Success is set before any processing. An exception below, such as Enum.Parse
                // rejecting a LocalRender name, escapes the action instead of producing Sucesso
                // false.
                confirm.Sucesso = true;
                confirm.Mensagem = "Formulário salvo com sucesso.";
                
                if (eventosFormulario != null)
                {
                    foreach (ParametrosEventosSave eventoParams in eventosFormulario)
                    {
                        formulario.AdicionarEventoDeFormulario(eventoParams.NomeEvento, eventoParams);
                    }
                }

                if (validacoes != null)
                {
                    foreach (var validacao in validacoes)
                        formulario.AdicionarValidacao(validacao);
                }

                // First pass: each posted entry is dispatched on its Tipo string, and entries with
                // any other Tipo are ignored. Every item touched here gets ItemSalvo = true, which
                // the Remover*NaoSalvos calls at the end run after.
                foreach (ParametrosSave parametrosSave in campos)
                {
                    if (parametrosSave.Tipo == "NovoObjetoHtml")
                    {
                        // A new object takes both IdHtml and IdObjeto from the posted Id. Its type
                        // is loaded by id through a fresh repository.
                        var objetoHtml = new ObjetoHtml();
                        objetoHtml.PosicaoColuna = parametrosSave.Coluna;
                        objetoHtml.PosicaoLinha = parametrosSave.Linha;
                        objetoHtml.TamanhoColuna = parametrosSave.Pct;
                        objetoHtml.TamanhoLinha = parametrosSave.TamanhoLinha;
                        objetoHtml.Visivel = !parametrosSave.Invisivel;
                        objetoHtml.ClasseCss = parametrosSave.Classe;
                        objetoHtml.Label = parametrosSave.Label;
                        objetoHtml.IdHtml = parametrosSave.Id;
                        objetoHtml.ApenasLeitura = parametrosSave.ApenasLeitura;
                        objetoHtml.TipoObjetoHtml = GetRepoFactory.NewRepoTipoObjetoHtml().GetTipoObjetoHtml(parametrosSave.IdTipoObjetoHtml);
                        objetoHtml.Formulario = formulario;
                        objetoHtml.IdObjeto = parametrosSave.Id;
                        objetoHtml.IdFormularioRef = parametrosSave.FormularioRef;
                        objetoHtml.IdConsultaRef = parametrosSave.ConsultaRef;
                        objetoHtml.ParametrosRef = parametrosSave.ParametrosRef;
                        // LocalRender must be the exact name of an ELocalRender member. This
                        // overload of Enum.Parse is case-sensitive, and it throws on null or
                        // unknown text.
                        objetoHtml.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender),parametrosSave.LocalRender); 
                        objetoHtml.ItemSalvo = true;
                        formulario.AddObjetoHtml(objetoHtml);
                        

                    }
                    else if (parametrosSave.Tipo == "ObjetoHtml")
                    {
                        // Existing objects are matched by IdHtml, not IdObjeto, and every match is
                        // updated. TipoObjetoHtml and IdObjeto are left as stored.
                        foreach (ObjetoHtml objeto in formulario.ObjetosHtml)
                        {
                            
                            if(objeto.IdHtml == parametrosSave.Id)
                            {
                                objeto.IdHtml = parametrosSave.Id;
                                
                                objeto.PosicaoColuna = parametrosSave.Coluna;
                                objeto.PosicaoLinha = parametrosSave.Linha;
                                objeto.TamanhoColuna = parametrosSave.Pct;
                                objeto.TamanhoLinha = parametrosSave.TamanhoLinha;
                                objeto.Visivel = !parametrosSave.Invisivel;
                                objeto.ClasseCss = parametrosSave.Classe;
                                objeto.Label = parametrosSave.Label;
                                objeto.ApenasLeitura = parametrosSave.ApenasLeitura;
                                objeto.IdFormularioRef = parametrosSave.FormularioRef;
                                objeto.IdConsultaRef = parametrosSave.ConsultaRef;
                                objeto.ParametrosRef = parametrosSave.ParametrosRef;
                                objeto.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                objeto.ItemSalvo = true;
                            }
                        }
                    }
                    else if (parametrosSave.Tipo == "campo")
                    {
                        // Fields are matched by Id. The posted Classe value is stored as the
                        // field's Mascara, and fields receive no TamanhoLinha.
                        foreach (CampoFormulario campo in formulario.CamposFormulario)
                        {
                            if (campo.Id == parametrosSave.Id)
                            {
                                campo.PosicaoColuna = parametrosSave.Coluna;
                                campo.PosicaoLinha = parametrosSave.Linha;
                                campo.TamanhoColuna = parametrosSave.Pct;
                                campo.Visivel = !parametrosSave.Invisivel;
                                campo.ApenasLeitura = parametrosSave.ApenasLeitura;
                                campo.Requerido = parametrosSave.Requerido;
                                campo.ExibeGrid = parametrosSave.ExibeGrid;
                                campo.Mascara = parametrosSave.Classe;
                                campo.Label = parametrosSave.Label;
                                campo.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                campo.ItemSalvo = true;
                            }
                        }
                    }
                    else if (parametrosSave.Tipo == "ComponenteSistema")
                    {
                        // A system component is only stored if it differs from the placeholder
                        // Index builds. For example, Id "BtnX" with Label "BtnX", no class,
                        // visible, not read-only, no events and LocalRender "naodefinido" fails
                        // every test and is skipped without ItemSalvo. A visible BtnGravarDuplicar
                        // passes, because its default is hidden.
                        if (parametrosSave.Invisivel || 
                            !string.IsNullOrEmpty(parametrosSave.Classe) || 
                            parametrosSave.Label != parametrosSave.Id ||
                            parametrosSave.ApenasLeitura ||
                            parametrosSave.Eventos != null ||
                            parametrosSave.LocalRender != "naodefinido" ||
                            (parametrosSave.Id == "BtnGravarDuplicar" && parametrosSave.Invisivel == false))
                        {
                            // System components are looked up by IdObjeto, unlike the ObjetoHtml
                            // branch above, which matches on IdHtml.
                            ObjetoHtml objSistema = formulario.ObjetosHtml
                                                              .FirstOrDefault(x => x.IdObjeto == parametrosSave.Id);
                            if (objSistema != null)
                            {
                                objSistema.PosicaoColuna = parametrosSave.Coluna;
                                objSistema.PosicaoLinha = parametrosSave.Linha;
                                objSistema.TamanhoColuna = parametrosSave.Pct;
                                objSistema.TamanhoLinha = parametrosSave.TamanhoLinha;
                                objSistema.Visivel = !parametrosSave.Invisivel;
                                objSistema.ClasseCss = parametrosSave.Classe;
                                objSistema.Label = parametrosSave.Label;
                                objSistema.ApenasLeitura = parametrosSave.ApenasLeitura;
                                objSistema.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                objSistema.ItemSalvo = true;
                                
                                if (parametrosSave.Eventos != null && parametrosSave.Id == objSistema.IdObjeto)
                                {
                                    foreach (ParametrosEventosSave eventoParams in parametrosSave.Eventos)
                                    {
                                        objSistema.AdicionarEvento(eventoParams.NomeEvento, eventoParams);
                                    }
                                }
                            }
                            else
                            {
                                // The first customization of a system component creates its
                                // object. Unlike NovoObjetoHtml, the form, query and parameter
                                // references are not copied.
                                var objetoHtml = new ObjetoHtml();
                                objetoHtml.PosicaoColuna = parametrosSave.Coluna;
                                objetoHtml.PosicaoLinha = parametrosSave.Linha;
                                objetoHtml.TamanhoColuna = parametrosSave.Pct;
                                objetoHtml.TamanhoLinha = parametrosSave.TamanhoLinha;
                                objetoHtml.Visivel = !parametrosSave.Invisivel;
                                objetoHtml.ClasseCss = parametrosSave.Classe;
                                objetoHtml.Label = parametrosSave.Label;
                                objetoHtml.IdHtml = parametrosSave.Id;
                                objetoHtml.ApenasLeitura = parametrosSave.ApenasLeitura;
                                objetoHtml.TipoObjetoHtml = GetRepoFactory.NewRepoTipoObjetoHtml().GetTipoObjetoHtml(parametrosSave.IdTipoObjetoHtml);
                                objetoHtml.Formulario = formulario;
                                objetoHtml.IdObjeto = parametrosSave.Id;
                                objetoHtml.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                objetoHtml.ItemSalvo = true;
                                formulario.AddObjetoHtml(objetoHtml);

                                if (parametrosSave.Eventos != null && parametrosSave.Id == objetoHtml.IdObjeto)
                                {
                                    foreach (ParametrosEventosSave eventoParams in parametrosSave.Eventos)
                                    {
                                        objetoHtml.AdicionarEvento(eventoParams.NomeEvento, eventoParams);
                                    }
                                }
                            }
                            
                        }
                    }
                }

                // Second pass, run after the first so that objects added above are included. For
                // each object, each posted entry whose Id equals the object's IdHtml supplies its
                // wrapped items and events.
                foreach (ObjetoHtml objetoHtml in formulario.ObjetosHtml)
                {
                    foreach (ParametrosSave parametrosSave in campos)
                    {
                        // Each wrapped item is moved to the posted row and column and takes the
                        // container's LocalRender. It is then linked to the container through the
                        // container's IdObjeto.
                        if (parametrosSave.ObjetosEnvolvidos != null && parametrosSave.Id == objetoHtml.IdHtml)
                        {
                            foreach (ObjetoEnvolvido objetoEnvolvido in parametrosSave.ObjetosEnvolvidos)
                            {
                                if (objetoEnvolvido.Tipo == "campo")
                                {
                                    foreach (CampoFormulario campo in formulario.CamposFormulario)
                                    {
                                        if (campo.Id == objetoEnvolvido.Id)
                                        {
                                            campo.PosicaoLinha = objetoEnvolvido.Linha;
                                            campo.PosicaoColuna = objetoEnvolvido.Coluna;
                                            campo.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                        }
                                    }
                                    formulario.AdicionarCampoReferenciado(objetoHtml.IdObjeto, objetoEnvolvido.Id);
                                }
                                else
                                {
                                    foreach (ObjetoHtml objeto in formulario.ObjetosHtml)
                                    {
                                        if (objeto.IdHtml == objetoEnvolvido.Id)
                                        {
                                            objeto.PosicaoLinha = objetoEnvolvido.Linha;
                                            objeto.PosicaoColuna = objetoEnvolvido.Coluna;
                                            objeto.LocalRender = (Formulario.ELocalRender)Enum.Parse(typeof(Formulario.ELocalRender), parametrosSave.LocalRender);
                                        }
                                    }
                                    formulario.AdicionarObjetoEnvolvido(objetoHtml.IdObjeto, objetoEnvolvido.Id);
                                }
                            }
                            // These removals run inside the container branch, once per matching
                            // entry, after that container's links have been re-added.
                            formulario.RemoverCamposEnvolvidosNaoSalvos();
                            formulario.RemoverObjetosEnvolvidosNaoSalvos();
                            
                        }
                        // Events are matched on IdObjeto here. A ComponenteSistema entry with
                        // events therefore reaches AdicionarEvento both in the first pass and in
                        // this loop.
                        if (parametrosSave.Eventos != null && parametrosSave.Id == objetoHtml.IdObjeto)
                        {
                            foreach (ParametrosEventosSave eventoParams in parametrosSave.Eventos)
                            {
                                objetoHtml.AdicionarEvento(eventoParams.NomeEvento, eventoParams);
                            }
                        }
                    }
                }

                // Field events are applied separately, matching the entry Id against each field
                // Id. This costs fields × entries comparisons.
                foreach (CampoFormulario campo in formulario.CamposFormulario)
                {
                    foreach (ParametrosSave parametrosSave in campos)
                    {
                        if (parametrosSave.Eventos != null && parametrosSave.Id == campo.Id)
                        {
                            foreach (ParametrosEventosSave eventoParams in parametrosSave.Eventos)
                            {
                                campo.AdicionarEvento(eventoParams.NomeEvento, eventoParams);
                            }
                        }
                    }
                }


                // The removals must follow every pass above, because each pass is what marks items
                // as saved in this request.
                formulario.RemoverEventosNaoSalvos();
                formulario.RemoverCamposNaoSalvos();
                formulario.RemoverObjetosNaoSalvos();
                formulario.RemoverValidacaoNaoSalva();

                // The same repository that loaded the form saves it. The cache entry for
                // formularioId is cleared afterwards so later reads see the new layout.
                repoFormulario.SaveFormulario(formulario);
                ServiceCache.ClearCacheFormulario(formularioId);
            }

            return Json(confirm, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the events of one designer item as DTOs. tipoObjeto chooses where they come
        /// from, and an unrecognized value gives an empty list.
        /// </summary>
        public JsonResult GetFuncoes(string idFormulario, string objetoId, string tipoObjeto)
        {
            IEnumerable<EventoObjeto> eventos = new List<EventoObjeto>();
            Formulario formulario = GetRepoFactory.NewRepoFormulario().GetFormulario(idFormulario);
            
            if (tipoObjeto == "campo")
            {
                // First throws InvalidOperationException if no field has objetoId.
                CampoFormulario campo = formulario.CamposFormulario.First(x => x.Id == objetoId);
                eventos = campo.EventosObjeto;
            }
            else if (tipoObjeto == "ObjetoHtml")
            {
                ObjetoHtml objeto = formulario.ObjetosHtml.First(x => x.IdObjeto == objetoId);
                eventos = objeto.EventosObjeto;
            }
            else if (tipoObjeto == "NovoObjetoHtml")
            {
                // A new, unsaved object has no stored events, so this returns whatever the
                // ObjetoHtml constructor puts in EventosObjeto.
                var objeto = new ObjetoHtml();
                eventos = objeto.EventosObjeto;
            }
            else if (tipoObjeto == "form")
            {
                // Form-level events come from the form's own event list, filtered to the
                // Formulario event type.
                eventos = formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.Formulario);
            }
            else if (tipoObjeto == "ComponenteSistema")
            {
                // System components read from the form's event list, not from an object. The list
                // keeps ObjetoHtml-type events whose object's IdObjeto equals objetoId.
                eventos = formulario.EventosObjeto.Where(x => x.TipoEvento == EventoObjeto.TipoEventoEnum.ObjetoHtml && x.ObjetoHtml.IdObjeto == objetoId).ToList();
            }
            return Json(eventos.Select(EventoObjetoDto.GetDto).ToList(), JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetFuncao(string funcaoId)
        {
            RepoFuncoesJavascript repo = GetRepoFactory.NewRepoFuncoesJavascript();
            // The FuncaoJavascript entity is serialized directly, with no DTO in between.
            FuncaoJavascript resultado =  repo.GetFuncao(funcaoId);
            return Json(resultado, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetEvento(int eventoId)
        {
            RepoFuncoesJavascript repo = GetRepoFactory.NewRepoFuncoesJavascript();
            EventoObjeto resultado = repo.GetEvento(eventoId);
            // An unknown eventoId yields a JSON null rather than an error.
            return Json(resultado != null ? EventoObjetoDto.GetDto(resultado) : null, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetEventos(string tagHtml)
        {
            RepoFuncoesJavascript repo = GetRepoFactory.NewRepoFuncoesJavascript();

            // The non-generic list from the repository is serialized as returned.
            System.Collections.IList eventos = repo.GetEventos(tagHtml);
            return Json(eventos, JsonRequestBehavior.AllowGet);
        }

    }
}
