/*
 * Moves forms, queries, menus and server commands between databases as one XML file. The Get
 * actions fill tables for a selection screen. Exportar loads the chosen objects, drops duplicates
 * and keeps the list in Session under a new GUID, and Download hands that list out once as XML.
 * Importar reads an uploaded file and saves each object over its stored copy, or as a new record,
 * with one message per object. A second pass then rebuilds the form-to-form dependencies. Every
 * repository comes from GetRepoFactory, whose Session flag ExportServer can switch off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using Menu = FrameworkMVC.Classes.Menu;

namespace FrameworkMVC.Controllers
{
    public class ExportController : BaseController
    {
        /// <summary>
        /// Prefix of the Session key that holds a pending export; Exportar appends a GUID to it and
        /// Download reads it back with the same suffix.
        /// </summary>
        private const string NomeArquivoDownload = "FileExportacao";

        /// <summary>
        /// Builds a fresh RepoFactory on each access from the Session flag
        /// AcessoBancoClienteExport. The flag defaults to true the first time it is read, so every
        /// repository in this controller uses that mode until ExportServer stores false.
        /// </summary>
        private RepoFactory GetRepoFactory
        {
            get
            {
                // The null check runs before the unboxing cast, because casting a missing Session
                // entry to bool would throw a NullReferenceException.
                if (Session["AcessoBancoClienteExport"] == null)
                    Session["AcessoBancoClienteExport"] = true;
                return new RepoFactory((bool)Session["AcessoBancoClienteExport"]);
            }
        }

        /// <summary>
        /// Switches this session's repositories to the false mode, then redirects to the action
        /// named by acao, so that action and every later call run with it. Nothing in this
        /// controller sets the flag back to true.
        /// </summary>
        public ActionResult ExportServer(string acao)
        {
            Session["AcessoBancoClienteExport"] = false;
            return RedirectToAction(acao);
        }

        public ActionResult Exportacao()
        {
            // Only administrators get the screen; anyone else, including a request with no current
            // user, is sent to Formularios/Index.
            if (ConfigurationApplication.UsuarioAtual != null && ConfigurationApplication.UsuarioAtual.FlagAdministrador)
            {
                ViewBag.TipoExportacao = TipoExportacao.Todos;
                var model = new ViewGenericaModel { NomeView = "Exportacao" };

                return View("ViewGenerica", model);
            }

            return RedirectToAction("Index", "Formularios");
        }

        /// <summary>
        /// Same administrator gate as Exportacao, but it renders the import screen through the same
        /// generic view.
        /// </summary>
        public ActionResult Importacao()
        {
            if (ConfigurationApplication.UsuarioAtual != null && ConfigurationApplication.UsuarioAtual.FlagAdministrador)
            {
                ViewBag.TipoExportacao = TipoExportacao.Todos;
                var model = new ViewGenericaModel { NomeView = "Importacao" };

                return View("ViewGenerica", model);
            }

            return RedirectToAction("Index", "Formularios");
        }

        /// <summary>
        /// Receives the items ticked on the selection screen, each with an Id and a Tipo taken from
        /// the tables built by the Get actions. It returns only a GUID as JSON, and the client
        /// passes that GUID to Download to fetch the file.
        /// </summary>
        [HttpPost]
        public ActionResult Exportar(List<Exportacao> listaObjetosSelecionados)
        {
            var listaObjetosExportacao = new List<ObjetoBase>();
            ObjetoBase objetoBase;
            foreach (Exportacao exportacao in listaObjetosSelecionados)
            {
                objetoBase = null;
                switch (exportacao.Tipo)
                {
                    case TipoExportacao.Formulario:
                        // Only forms get the list that is being built, so PrepararDadosExportacao
                        // can take already collected objects into account while preparing the
                        // form.
                        objetoBase = GetFormularioExportacao(exportacao.Id, listaObjetosExportacao);
                        break;
                    case TipoExportacao.Consulta:
                        objetoBase = GetConsultaExportacao(exportacao.Id);
                        break;
                    case TipoExportacao.Menu:
                        objetoBase = GetMenuExportacao(exportacao.Id);
                        break;
                    case TipoExportacao.ComandoServer:
                        objetoBase = GetComandoServerExportacao(exportacao.Id);
                        break;
                }
                // Keeps the list free of duplicates. For example, if form "F1" is selected twice,
                // the second lookup finds an Id match and is not added.
                if (!VerificarObjetoExisteListaExportacao(listaObjetosExportacao, objetoBase, exportacao.Tipo))
                    listaObjetosExportacao.Add(objetoBase);
            }

            // A new GUID per export lets several pending exports sit in one session without
            // overwriting each other.
            string guidId = Guid.NewGuid().ToString();
            Session[NomeArquivoDownload + guidId] = listaObjetosExportacao;
            return Json(guidId, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reports whether an object of the given kind and identity is already in the list. Forms,
        /// queries and menus match on Id. Server commands match on the GrupoComando and NomeComando
        /// pair. When the object is null or is not of the type that tipo names, the method returns
        /// false.
        /// </summary>
        private bool VerificarObjetoExisteListaExportacao(IEnumerable<ObjetoBase> listaObjetosExportacao, ObjetoBase objetoBase,
            TipoExportacao tipo)
        {
            bool retorno = false;
            switch (tipo)
            {
                case TipoExportacao.Formulario:
                    var formulario = objetoBase as Formulario;
                    if (formulario != null)
                        retorno = listaObjetosExportacao.Any(x => (x is Formulario) && (((Formulario)x).Id == formulario.Id));
                    break;
                case TipoExportacao.Consulta:
                    var consulta = objetoBase as ConsultaSimples;
                    if (consulta != null)
                        retorno = listaObjetosExportacao.Any(x => (x is ConsultaSimples) && (((ConsultaSimples)x).Id == consulta.Id));
                    break;
                case TipoExportacao.Menu:
                    var menu = objetoBase as Menu;
                    if (menu != null)
                        retorno = listaObjetosExportacao.Any(x => (x is Menu) && (((Menu)x).Id == menu.Id));
                    break;
                case TipoExportacao.ComandoServer:
                    var comandoServer = objetoBase as Classes.ComandoServer.ComandoServer;
                    if (comandoServer != null)
                        retorno = listaObjetosExportacao.Any(x => (x is Classes.ComandoServer.ComandoServer)
                        && (((Classes.ComandoServer.ComandoServer)x).GrupoComando == comandoServer.GrupoComando && ((Classes.ComandoServer.ComandoServer)x).NomeComando == comandoServer.NomeComando));
                    break;
            }
            return retorno;
        }

        /// <summary>
        /// Gives the stored export out exactly once: the Session entry is removed before the result
        /// is built. A second call with the same id, or an unknown id, gets an EmptyResult.
        /// </summary>
        public ActionResult Download(string id)
        {
            object fileData = Session[NomeArquivoDownload + id];
            if (fileData != null)
            {
                Session.Remove(NomeArquivoDownload + id);
                // XmlResult serializes the list as the response body; the "as" cast yields null if
                // something other than a List<ObjetoBase> was stored under the key.
                return new XmlResult<List<ObjetoBase>> {Data = fileData as List<ObjetoBase>};
            }
            else
                return new EmptyResult();
        }

        /// <summary>
        /// Imports the first uploaded file and returns one message per attempted object, in
        /// processing order. A caller who is not an administrator, or who sends no file, gets an
        /// empty list rather than an error.
        /// </summary>
        [HttpPost]
        public ActionResult Importar()
        {
            List<string> listaMensagens = new List<string>();
            if (ConfigurationApplication.UsuarioAtual != null && ConfigurationApplication.UsuarioAtual.FlagAdministrador && Request.Files.Count > 0)
            {
                var exportacaoFile = Request.Files[0];
                if (exportacaoFile != null)
                {
                    var service = new ServiceFormulario();
                    // ServiceFormulario deserializes the upload into the same List<ObjetoBase>
                    // shape that Download writes.
                    List<ObjetoBase> listaObjetosExportacao = service.ImportarObjeto<List<ObjetoBase>>(exportacaoFile);
                    IxviniaWebException.LancarSeNulo(listaObjetosExportacao, string.Format("A lista de objetos a ser importada não pode ser nula"), listaObjetosExportacao);
                    foreach (ObjetoBase objExportacao in listaObjetosExportacao)
                    {
                        // The four checks are separate ifs, not else-ifs, so each object is tested
                        // against every kind. Each Salvar method catches its own save errors and
                        // records them as messages, so one failing object does not stop the rest
                        // of the file.
                        if (objExportacao is Formulario)
                        {
                            IxviniaWebException.LancarSeNulo(objExportacao as Formulario, string.Format("O formulário não pode ser nulo"), objExportacao);
                            SalvarFormularioImportado(listaMensagens, objExportacao as Formulario);
                        }
                        if (objExportacao is ConsultaSimples)
                        {
                            IxviniaWebException.LancarSeNulo(objExportacao as ConsultaSimples, string.Format("A consulta não poder nula"), objExportacao);
                            SalvarConsultaImportada(listaMensagens, objExportacao as ConsultaSimples);
                        }
                        if (objExportacao is Menu)
                        {
                            IxviniaWebException.LancarSeNulo(objExportacao as Menu, string.Format("O menu não pode ser nulo"), objExportacao);
                            SalvarMenuImportado(listaMensagens, objExportacao as Menu);
                        }
                        if (objExportacao is Classes.ComandoServer.ComandoServer)
                        {
                            IxviniaWebException.LancarSeNulo(objExportacao as Classes.ComandoServer.ComandoServer, string.Format("O comando server não pode ser nulo"), objExportacao);
                            SalvarComandoServerImportado(listaMensagens, objExportacao as Classes.ComandoServer.ComandoServer);
                        }
                    }

                    // This second pass runs only after every object in the file has been saved.
                    // SalvarDependenciaTipoFormulario looks up dependent forms in the repository,
                    // so a form that appears later in the file can only be found now.
                    foreach (ObjetoBase objExportacao in listaObjetosExportacao)
                    {
                        if (objExportacao is Formulario)
                            SalvarDependenciaTipoFormulario(objExportacao);
                    }
                }
            }
            return Json(listaMensagens, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Replaces the stored form's form-to-form dependencies with the ids listed in the imported
        /// copy. It does nothing when the stored form does not exist.
        /// </summary>
        private void SalvarDependenciaTipoFormulario(ObjetoBase objetoBase)
        {
            if (!(objetoBase is Formulario))
                return;
            Formulario formExportacao = (Formulario)objetoBase;
            RepoFormulario repoBanco = GetRepoFactory.NewRepoFormulario();
            Formulario formBanco = repoBanco.GetFormulario(formExportacao.Id);
            if (formBanco != null)
            {
                // ToList snapshots the matches first, because removing items from
                // ListaDependencias while still enumerating it would throw.
                foreach (var dependencia in formBanco.ListaDependencias.Where(x => x.TipoObjetoDependencia == DependenciaFormulario.TipoObjetoEnum.Formulario).ToList())
                {
                    formBanco.ListaDependencias.Remove(dependencia);
                }

                // Ids that do not resolve to a stored form are skipped silently. For example, with
                // ids "A" and "B" and only "A" present, the form ends up depending only on "A".
                foreach (string idDependente in formExportacao.ListaDependenciasFormulario)
                {
                    Formulario depDependente = repoBanco.GetFormulario(idDependente);
                    if (depDependente != null)
                    {
                        var dependencia = new DependenciaFormulario(formBanco)
                        {
                            FormularioDependente = depDependente,
                            TipoObjetoDependencia = DependenciaFormulario.TipoObjetoEnum.Formulario,
                        };
                        formBanco.AddDependencia(dependencia);
                    }
                }

                repoBanco.SaveFormulario(formBanco);
            }
        }

        /// <summary>
        /// Saves one imported form. If a form with the same Id is stored, the imported data is
        /// merged into it; otherwise the imported object is saved as new. ImportarDados runs
        /// outside the try, so an exception there is not turned into a message and leaves Importar.
        /// </summary>
        private void SalvarFormularioImportado(List<string> listaMensagens, Formulario formulario)
        {
            formulario.ImportarDados();
            try
            {
                RepoFormulario repoFormulario = GetRepoFactory.NewRepoFormulario();
                Formulario formBanco = repoFormulario.GetFormulario(formulario.Id);
                if (formBanco != null)
                {
                    // The order matters. Queries and server commands the form depends on are saved
                    // first, then the form, then its triggers, which get the saved form as their
                    // owner.
                    SetDadosFormularioToFormularioBanco(formulario, formBanco);
                    SalvarDependencias(listaMensagens, formBanco);
                    repoFormulario.SaveFormulario(formBanco);
                    // The triggers come from the imported object, because the stored form's own
                    // ListaTriggers is not what the file carries.
                    SalvarTriggers(formulario.ListaTriggers, formBanco);

                    // Reassigned so the success message below reports the stored form's Id.
                    formulario = formBanco;
                }
                else
                {
                    // For a new form, the same object is both source and target, so it goes
                    // through the same Add, flag and Remover steps as a merge.
                    SetDadosFormularioToFormularioBanco(formulario, formulario);
                    SalvarDependencias(listaMensagens, formulario);
                    repoFormulario.SaveFormulario(formulario);
                    SalvarTriggers(formulario.ListaTriggers, formulario);
                }

                listaMensagens.Add(string.Format("Formulário: {0} importado com sucesso", formulario.Id));
            }
            catch (Exception exception)
            {
                // Message text and inner message are concatenated without a separator. This catch
                // also receives the ApplicationException that SalvarTriggers throws, so an earlier
                // SaveFormulario may already have taken effect.
                string strMensagemErro = string.Format("Erro ao importar o formulário: {0}{1}{2}", formulario.Id, exception.Message,
                    (exception.InnerException != null) ? exception.InnerException.Message : string.Empty);
                listaMensagens.Add(strMensagemErro);
            }
        }

        /// <summary>
        /// Imports the queries and server commands a form depends on, through the same methods used
        /// for top-level objects. An object that is both a dependency and listed in the file is
        /// therefore saved twice, with two messages.
        /// </summary>
        private void SalvarDependencias(List<string> listaMensagens, Formulario formBanco)
        {
            foreach (DependenciaFormulario dependencia in formBanco.ListaDependencias)
            {
                switch (dependencia.TipoObjetoDependencia)
                {
                    // Form-to-form dependencies are skipped here; the second pass in Importar
                    // handles them once all forms exist.
                    case DependenciaFormulario.TipoObjetoEnum.Formulario:
                        break;
                    case DependenciaFormulario.TipoObjetoEnum.Consulta:
                        SalvarConsultaImportada(listaMensagens, dependencia.ConsultaDependente);
                        break;
                    case DependenciaFormulario.TipoObjetoEnum.ComandoServer:
                        SalvarComandoServerImportado(listaMensagens, dependencia.ComandoServerDependente);
                        break;
                }
            }
        }

        /// <summary>
        /// Saves each trigger separately with a new repository, after pointing its Formulario at
        /// the form passed in. The first failure stops the loop and is rethrown as an
        /// ApplicationException that carries the trigger's IdTrigger.
        /// </summary>
        private void SalvarTriggers(IEnumerable<TriggerFormulario> triggers, Formulario formulario)
        {
            foreach (TriggerFormulario trigger in triggers)
            {
                try
                {
                    trigger.Formulario = formulario;
                    RepoFormulario repositorio = GetRepoFactory.NewRepoFormulario();
                    repositorio.SaveTrigger(trigger);
                }
                catch (Exception exception)
                {
                    var mensagem = string.Format("Erro ao salvar trigger {0} - Mensagem: {1}", trigger.IdTrigger,
                        exception.Message);
                    throw new ApplicationException(mensagem);
                }
            }
        }

        /// <summary>
        /// Merges every part of an imported form into formBanco: fields, key fields, HTML objects,
        /// the object tree, events, validations and dependencies. Each item is added through
        /// formBanco's Add methods and its properties are copied one by one. The Remover calls at
        /// the end run only after all of these additions and ItemSalvo flags are in place.
        /// </summary>
        private void SetDadosFormularioToFormularioBanco(Formulario formulario, Formulario formBanco)
        {
            foreach (CampoFormulario campo in formulario.CamposFormulario)
            {
                // AddCampo returns the field instance that formBanco holds, and all following
                // assignments go to that instance rather than to the imported one.
                CampoFormulario novoCampoFormulario = formBanco.AddCampo(campo);
                novoCampoFormulario.Alias = campo.Alias;
                novoCampoFormulario.ApenasLeitura = campo.ApenasLeitura;
                novoCampoFormulario.CampoHtml = campo.CampoHtml;
                novoCampoFormulario.CasasDecimais = campo.CasasDecimais;
                novoCampoFormulario.ExibeGrid = campo.ExibeGrid;
                novoCampoFormulario.FlagChave = campo.FlagChave;
                novoCampoFormulario.FlagFiltro = campo.FlagFiltro;
                novoCampoFormulario.FlagParametro = campo.FlagParametro;
                novoCampoFormulario.GridPosicao = campo.GridPosicao;
                novoCampoFormulario.GridTamanho = campo.GridTamanho;
                novoCampoFormulario.ImagemLink = campo.ImagemLink;
                novoCampoFormulario.Label = campo.Label;
                novoCampoFormulario.Link = campo.Link;
                novoCampoFormulario.LocalRender = campo.LocalRender;
                novoCampoFormulario.Mascara = campo.Mascara;
                novoCampoFormulario.MascaraGrid = campo.MascaraGrid;
                novoCampoFormulario.PosicaoColuna = campo.PosicaoColuna;
                novoCampoFormulario.PosicaoLabel = campo.PosicaoLabel;
                novoCampoFormulario.PosicaoLinha = campo.PosicaoLinha;
                novoCampoFormulario.Requerido = campo.Requerido;
                novoCampoFormulario.Tamanho = campo.Tamanho;
                novoCampoFormulario.TamanhoColuna = campo.TamanhoColuna;
                novoCampoFormulario.Tipo = campo.Tipo;
                novoCampoFormulario.TipoOrigem = campo.TipoOrigem;
                novoCampoFormulario.ValorInicial = campo.ValorInicial;
                novoCampoFormulario.Visivel = campo.Visivel;

                // Search fields also carry their search settings and the linked query, which is
                // resolved from the repository by IdFormularioPesquisa.
                if (novoCampoFormulario is CampoFormularioPesquisa)
                {
                    ((CampoFormularioPesquisa)novoCampoFormulario).TipoPesquisa = ((CampoFormularioPesquisa)campo).TipoPesquisa;
                    ((CampoFormularioPesquisa)novoCampoFormulario).SelectPesquisa = ((CampoFormularioPesquisa)campo).SelectPesquisa;
                    ((CampoFormularioPesquisa)novoCampoFormulario).ParametrosPesquisa = ((CampoFormularioPesquisa)campo).ParametrosPesquisa;
                    try
                    {
                        RepoConsulta repoConsulta = GetRepoFactory.NewRepoConsulta();
                        // When the id is empty or no query is found, FormularioPesquisa keeps
                        // whatever value AddCampo gave it.
                        if (!string.IsNullOrEmpty(((CampoFormularioPesquisa)campo).IdFormularioPesquisa))
                        {
                            ConsultaSimples consultaPesquisa = repoConsulta.GetConsulta(((CampoFormularioPesquisa)campo).IdFormularioPesquisa);
                            if (consultaPesquisa != null)
                            {
                                ((CampoFormularioPesquisa)novoCampoFormulario).FormularioPesquisa = consultaPesquisa;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //nao faz nada - usu√°rio nao possui acesso ao banco do cliente
                    }
                }

                // Set after all the copying, so only a fully copied field is flagged when the
                // Remover calls at the end run.
                novoCampoFormulario.ItemSalvo = true;

                // Every form-level event is scanned for each field, and only field events whose
                // CampoFormulario.Id equals this field's Id are attached. With 10 fields and 20
                // events, that is 200 checks.
                foreach (EventoObjeto eventoOrigem in formulario.EventosObjeto)
                {
                    EventoObjeto evento = eventoOrigem;
                    if (evento.TipoEvento == EventoObjeto.TipoEventoEnum.CampoFormulario && evento.CampoFormulario.Id == campo.Id)
                    {
                        novoCampoFormulario.AdicionarEvento(evento);
                    }
                }
            }

            foreach (CampoChave campoChaveOrigem in formulario.CamposChave)
            {
                // The key-field loop follows the same add-then-copy pattern, but its ItemSalvo
                // flag is set on campoChaveOrigem.
                CampoChave novoCampoChave = formBanco.AddCampoChave(campoChaveOrigem);
                novoCampoChave.InsertSequencia = campoChaveOrigem.InsertSequencia;
                novoCampoChave.SelectSequencia = campoChaveOrigem.SelectSequencia;
                novoCampoChave.TipoChaveBanco = campoChaveOrigem.TipoChaveBanco;
                novoCampoChave.UpdateSequencia = campoChaveOrigem.UpdateSequencia;
                campoChaveOrigem.ItemSalvo = true;
            }

            foreach (Classes.ObjetoHtml.ObjetoHtml objetoOrigem in formulario.ObjetosHtml)
            {
                Classes.ObjetoHtml.ObjetoHtml novoObjetoHtml = formBanco.AddObjetoHtml(objetoOrigem);
                novoObjetoHtml.IdHtml = objetoOrigem.IdHtml;
                novoObjetoHtml.PosicaoColuna = objetoOrigem.PosicaoColuna;
                novoObjetoHtml.PosicaoLinha = objetoOrigem.PosicaoLinha;
                novoObjetoHtml.TamanhoColuna = objetoOrigem.TamanhoColuna;
                novoObjetoHtml.TamanhoLinha = objetoOrigem.TamanhoLinha;
                novoObjetoHtml.Visivel = objetoOrigem.Visivel;
                novoObjetoHtml.ClasseCss = objetoOrigem.ClasseCss;
                novoObjetoHtml.Label = objetoOrigem.Label;
                novoObjetoHtml.ApenasLeitura = objetoOrigem.ApenasLeitura;
                novoObjetoHtml.IdFormularioRef = objetoOrigem.IdFormularioRef;
                novoObjetoHtml.IdConsultaRef = objetoOrigem.IdConsultaRef;
                novoObjetoHtml.ParametrosRef = objetoOrigem.ParametrosRef;
                novoObjetoHtml.LocalRender = objetoOrigem.LocalRender;

                // HTML-object events are matched by IdObjeto, the same way field events are
                // matched by Id above.
                foreach (EventoObjeto eventoOrigem in formulario.EventosObjeto)
                {
                    EventoObjeto evento = eventoOrigem;
                    if (evento.TipoEvento == EventoObjeto.TipoEventoEnum.ObjetoHtml &&
                        evento.ObjetoHtml.IdObjeto == objetoOrigem.IdObjeto)
                    {
                        novoObjetoHtml.AdicionarEvento(evento);
                    }
                }

                novoObjetoHtml.ItemSalvo = true;
            }

            // The object tree is rebuilt from ids only: a child HTML object or a child field is
            // attached under its parent HTML object's IdObjeto.
            foreach (ObjetoReferenciado objRef in formulario.ArvoreObjetos)
            {
                if (objRef.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.ObjetoHtml)
                {
                    formBanco.AdicionarObjetoEnvolvido(objRef.ObjetoHtmlPai.IdObjeto, objRef.ObjetoFilho.IdObjeto);
                }
                if (objRef.TipoReferencia == ObjetoReferenciado.TipoReferenciaEnum.CampoFormulario)
                {
                    formBanco.AdicionarCampoReferenciado(objRef.ObjetoHtmlPai.IdObjeto, objRef.CampoFilho.Id);
                }
            }

            // Only events of type Formulario are added at form level; field and HTML-object events
            // were already attached in the loops above.
            foreach (EventoObjeto eventoOrigem in formulario.EventosObjeto)
            {
                var evento = eventoOrigem;
                if (evento.TipoEvento == EventoObjeto.TipoEventoEnum.Formulario)
                {
                    formBanco.AdicionarEventoDeFormulario(evento);
                }
            }

            foreach (Validacao validacao in formulario.Validacoes)
            {
                formBanco.AdicionarValidacao(validacao);
            }

            // ToList takes a snapshot, so the loop stays valid even when formBanco is formulario
            // itself and AddDependencia changes that same list.
            foreach (DependenciaFormulario dependencia in formulario.ListaDependencias.ToList())
            {
                formBanco.AddDependencia(dependencia);
            }

            // These cleanup calls run last, after everything above has been added and flagged.
            formBanco.RemoverCamposExcluidos();
            formBanco.RemoverObjetosNaoSalvos();
            formBanco.RemoverEventosNaoSalvos();
            formBanco.RemoverValidacaoNaoSalvaSomenteSistema();
            formBanco.RemoverObjetosEnvolvidosNaoSalvos();
            formBanco.RemoverDependenciasNaoSalvos();
        }

        /// <summary>
        /// Loads a form for export and attaches its triggers, which the repository keeps apart from
        /// the form. SalvarTriggers reads them back from ListaTriggers on import. A missing form
        /// goes to IxviniaWebException.LancarSeNulo before any member is read.
        /// </summary>
        private Formulario GetFormularioExportacao(string idFormulario, List<ObjetoBase> listaObjetosExportacao)
        {
            RepoFormulario repoFormulario = GetRepoFactory.NewRepoFormulario();
            Formulario formulario = repoFormulario.GetFormulario(idFormulario);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário {0} não pode ser nulo", idFormulario), formulario);

            IList<TriggerFormulario> triggers = repoFormulario.GetTriggers(formulario.Id);
            // A null trigger list is treated as no triggers.
            if (triggers != null)
                formulario.ListaTriggers.AddRange(triggers);

            formulario.PrepararDadosExportacao(listaObjetosExportacao);

            return formulario;
        }

        /// <summary>
        /// Lists every form as rows of Id, Titulo, Tipo and Selecionado, with Selecionado set to
        /// false so nothing starts out ticked. Exportar later receives the Id and Tipo of the
        /// ticked rows.
        /// </summary>
        public ActionResult GetFormularios()
        {
            RepoFormulario repo = GetRepoFactory.NewRepoFormulario();
            IList<Formulario> listaFormulario = repo.ObterListaFormularios();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Titulo");
            dataTable.Columns.Add("Tipo");
            dataTable.Columns.Add("Selecionado", typeof(bool));
            DataRow dataRow;
            foreach (var formulario in listaFormulario)
            {
                dataRow = dataTable.NewRow();
                dataRow["Id"] = formulario.Id;
                dataRow["Titulo"] = formulario.Titulo;
                dataRow["Tipo"] = TipoExportacao.Formulario;
                dataRow["Selecionado"] = false;
                dataTable.Rows.Add(dataRow);
            }

            // ConvertToJson already produces a JSON string, and Json() encodes that string again,
            // so the client receives a JSON string value that holds the table.
            string json = ConvertToJson(dataTable);
            return Json(json, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same table layout as GetFormularios, filled from all stored queries.
        /// </summary>
        public ActionResult GetConsultas()
        {
            RepoConsulta repo = GetRepoFactory.NewRepoConsulta();
            IList<ConsultaSimples> listaConsultas = repo.ObterListaConsultas();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Titulo");
            dataTable.Columns.Add("Tipo");
            dataTable.Columns.Add("Selecionado", typeof(bool));
            DataRow dataRow;
            foreach (var consulta in listaConsultas)
            {
                dataRow = dataTable.NewRow();
                dataRow["Id"] = consulta.Id;
                dataRow["Titulo"] = consulta.Titulo;
                dataRow["Tipo"] = TipoExportacao.Consulta;
                dataRow["Selecionado"] = false;
                dataTable.Rows.Add(dataRow);
            }

            string json = ConvertToJson(dataTable);
            return Json(json, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves one imported query, merging it into the stored query with the same Id if there is
        /// one, or saving it as new. Failures become a message. Unlike the form message, this one
        /// does not name the query.
        /// </summary>
        private void SalvarConsultaImportada(List<string> listaMensagens, ConsultaSimples consulta)
        {
            consulta.ImportarDados();
            try
            {
                RepoConsulta repoConsulta = GetRepoFactory.NewRepoConsulta();
                ConsultaSimples consultaBanco = repoConsulta.GetConsulta(consulta.Id);
                if (consultaBanco != null)
                {
                    SetDadosConsultaToConsultaBanco(consulta, consultaBanco);
                    repoConsulta.SaveConsulta(consultaBanco);

                    // Reassigned so the success message reports the stored query's Id.
                    consulta = consultaBanco;
                }
                else
                {
                    repoConsulta.SaveConsulta(consulta);
                }

                listaMensagens.Add(string.Format("Consulta: {0} importada com sucesso", consulta.Id));
            }
            catch (Exception exception)
            {
                string strMensagemErro = string.Format("Erro ao importar a consulta: {0}{1}", exception.Message,
                    (exception.InnerException != null) ? exception.InnerException.Message : string.Empty);
                listaMensagens.Add(strMensagemErro);
            }
        }

        /// <summary>
        /// Loads one query by Id for export, guards a missing result with LancarSeNulo, and runs
        /// PrepararDadosExportacao on it before returning.
        /// </summary>
        private ConsultaSimples GetConsultaExportacao(string idConsulta)
        {
            RepoConsulta repoConsulta = GetRepoFactory.NewRepoConsulta();
            ConsultaSimples consulta = repoConsulta.GetConsulta(idConsulta);
            IxviniaWebException.LancarSeNulo(consulta, string.Format("A consulta {0} não pode ser nulo", idConsulta), consulta);
            consulta.PrepararDadosExportacao();
            return consulta;
        }

        /// <summary>
        /// Copies grid fields, key fields and parameters into consultaBanco through its Add
        /// methods, which return the instances it holds, and then sets IdCampoDescricao. No Remover
        /// step follows here, unlike the form merge.
        /// </summary>
        public void SetDadosConsultaToConsultaBanco(ConsultaSimples consulta, ConsultaSimples consultaBanco)
        {
            foreach (var campo in consulta.CamposGrid)
            {
                CampoConsulta novoCampoConsulta = consultaBanco.AddCampoConsulta(campo);
                novoCampoConsulta.Alias = campo.Alias;
                novoCampoConsulta.CampoTabela = campo.CampoTabela;
                novoCampoConsulta.Label = campo.Label;
                novoCampoConsulta.Mascara = campo.Mascara;
                novoCampoConsulta.PosicaoColuna = campo.PosicaoColuna;
                novoCampoConsulta.Tamanho = campo.Tamanho;
                novoCampoConsulta.Tipo = campo.Tipo;
                novoCampoConsulta.Valor = campo.Valor;
                novoCampoConsulta.Visivel = campo.Visivel;
            }

            foreach (var campoChave in consulta.CamposChave)
            {
                CampoConsultaChave novoCampoConsultaChave = consultaBanco.AddCampoConsultaChave(campoChave);
                novoCampoConsultaChave.TipoChaveBanco = campoChave.TipoChaveBanco;
            }

            foreach (var parametro in consulta.Parametros)
            {
                ParametroConsulta novoParametroConsulta = consultaBanco.AddParametroConsulta(parametro);
                novoParametroConsulta.CampoHtml = parametro.CampoHtml;
                novoParametroConsulta.ComandoSelect = parametro.ComandoSelect;
                novoParametroConsulta.Condicoes = parametro.Condicoes;
                novoParametroConsulta.EhBetween = parametro.EhBetween;
                novoParametroConsulta.Label = parametro.Label;
                novoParametroConsulta.NomeParametro = parametro.NomeParametro;
                novoParametroConsulta.OpcoesTipoComplexo = parametro.OpcoesTipoComplexo;
                novoParametroConsulta.TamanhoColuna = parametro.TamanhoColuna;
                novoParametroConsulta.TipoComplexo = parametro.TipoComplexo;
                novoParametroConsulta.TipoParametro = parametro.TipoParametro;
                novoParametroConsulta.Valor1 = parametro.Valor1;
                novoParametroConsulta.Valor2 = parametro.Valor2;
                novoParametroConsulta.ValorCondicao = parametro.ValorCondicao;
                novoParametroConsulta.ValoresSelecionados = parametro.ValoresSelecionados;
            }
            consultaBanco.IdCampoDescricao = consulta.IdCampoDescricao;
        }

        /// <summary>
        /// Same table layout as GetFormularios, filled from all menus; the menu's Nome is used as
        /// Titulo.
        /// </summary>
        public ActionResult GetMenus()
        {
            RepoMenu repo = GetRepoFactory.NewRepoMenu();
            IList<Menu> listaMenus = repo.ObterListaMenus();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Titulo");
            dataTable.Columns.Add("Tipo");
            dataTable.Columns.Add("Selecionado", typeof(bool));
            DataRow dataRow;
            foreach (var menu in listaMenus)
            {
                dataRow = dataTable.NewRow();
                dataRow["Id"] = menu.Id;
                dataRow["Titulo"] = menu.Nome;
                dataRow["Tipo"] = TipoExportacao.Menu;
                dataRow["Selecionado"] = false;
                dataTable.Rows.Add(dataRow);
            }

            string json = ConvertToJson(dataTable);
            return Json(json, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves one imported menu. A stored menu with the same Id gets the scalar properties
        /// copied over and each imported child added through AdicionarMenuFilho; otherwise the
        /// imported menu is saved as new. The repository is created before the try, so a failure
        /// there escapes to Importar instead of becoming a message.
        /// </summary>
        private void SalvarMenuImportado(List<string> listaMensagens, Menu menu)
        {
            menu.ImportarDados();
            var repoMenu = GetRepoFactory.NewRepoMenu();
            try
            {
                Menu menuBanco = repoMenu.GetMenu(menu.Id);
                if (menuBanco != null)
                {
                    menuBanco.Nome = menu.Nome;
                    menuBanco.Link = menu.Link;
                    menuBanco.EhLinkExterno = menu.EhLinkExterno;
                    menuBanco.Ordem = menu.Ordem;
                    menuBanco.AcaoCrud = menu.AcaoCrud;
                    foreach (var menuFilho in menu.MenusFilho)
                    {
                        menuBanco.AdicionarMenuFilho(menuFilho);
                    }
                    repoMenu.SaveMenu(menuBanco);
                }
                else
                {
                    repoMenu.SaveMenu(menu);
                }
                listaMensagens.Add(string.Format("Menu: {0} importado com sucesso", menu.Id));
            }
            catch (Exception exception)
            {
                string strMensagemErro = string.Format("Erro ao importar o menu: {0}{1}", exception.Message,
                    (exception.InnerException != null) ? exception.InnerException.Message : string.Empty);
                listaMensagens.Add(strMensagemErro);
            }
        }


        /// <summary>
        /// Loads one menu by Id for export, guards a missing result with LancarSeNulo, and runs
        /// PrepararDadosExportacao on it before returning.
        /// </summary>
        private Menu GetMenuExportacao(string idMenu)
        {
            RepoMenu repoMenu = GetRepoFactory.NewRepoMenu();
            Menu menu = repoMenu.GetMenu(idMenu);
            IxviniaWebException.LancarSeNulo(menu, string.Format("O menu {0} não pode ser nulo", idMenu), menu);
            menu.PrepararDadosExportacao();
            return menu;
        }

        /// <summary>
        /// Saves one imported server command. The command is matched by the GrupoComando and
        /// NomeComando pair, because it has no single Id. A stored match gets its fields and
        /// parameters replaced; otherwise the imported command is saved as new.
        /// </summary>
        private void SalvarComandoServerImportado(List<string> listaMensagens, Classes.ComandoServer.ComandoServer comandoServer)
        {
            comandoServer.ImportarDados();
            try
            {
                RepoComandoServer repoComandoServer = GetRepoFactory.NewRepoMetodosServer();
                Classes.ComandoServer.ComandoServer comandoBanco = repoComandoServer.GetComando(comandoServer.GrupoComando, comandoServer.NomeComando);
                if (comandoBanco != null)
                {
                    comandoBanco.FlagUtilizaTransacao = comandoServer.FlagUtilizaTransacao;
                    comandoBanco.ComandoSql = comandoServer.ComandoSql;
                    comandoBanco.DescricaoHelp = comandoServer.DescricaoHelp;
                    comandoBanco.TipoComando = comandoServer.TipoComando;
                    comandoBanco.TipoPesquisa = comandoServer.TipoPesquisa;

                    foreach (var parametro in comandoServer.ListaParametros)
                    {
                        // Parameters are added before RemoverParametrosNaoSalvos is called, so the
                        // call runs after every imported parameter is in place.
                        comandoBanco.AddParametros(parametro);
                    }
                    comandoBanco.RemoverParametrosNaoSalvos();
                    repoComandoServer.SalvarComandoServer(comandoBanco);
                    comandoBanco = comandoServer;
                }
                else
                {
                    repoComandoServer.SalvarComandoServer(comandoServer);
                }

                listaMensagens.Add(string.Format("Comando Server: Grupo: {0}- Nome: {1} importado com sucesso", comandoServer.GrupoComando, comandoServer.NomeComando));
            }
            catch (Exception exception)
            {
                string strMensagemErro = string.Format("Erro ao importar o Comando Server: {0}{1}", exception.Message,
                    (exception.InnerException != null) ? exception.InnerException.Message : string.Empty);
                listaMensagens.Add(strMensagemErro);
            }
        }

        /// <summary>
        /// Parses the "grupo-nome" Id built by GetComandosServer. For example, "Vendas-Listar"
        /// gives grupo "Vendas" and nome "Listar". RemoveEmptyEntries drops empty pieces, so "A--B"
        /// also gives "A" and "B".
        /// </summary>
        private Classes.ComandoServer.ComandoServer GetComandoServerExportacao(string id)
        {
            RepoComandoServer repoComandoServer = GetRepoFactory.NewRepoMetodosServer();
            var arrayId = id.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            string grupo = arrayId[0];
            string nome = arrayId[1];
            Classes.ComandoServer.ComandoServer comandoServer = repoComandoServer.GetComando(grupo, nome);
            IxviniaWebException.LancarSeNulo(comandoServer, string.Format("O comando server {0} não pode ser nulo", id), comandoServer);
            comandoServer.PrepararDadosExportacao();
            return comandoServer;
        }

        /// <summary>
        /// Same table layout as GetFormularios. The Id combines group and name with a hyphen, so
        /// GetComandoServerExportacao can split it back apart; Titulo shows only the name.
        /// </summary>
        public ActionResult GetComandosServer()
        {
            RepoComandoServer repo = GetRepoFactory.NewRepoMetodosServer();
            IList<Classes.ComandoServer.ComandoServer> listaComandos = repo.GetTodosComandos();
            var dataTable = new DataTable();
            dataTable.Columns.Add("Id");
            dataTable.Columns.Add("Titulo");
            dataTable.Columns.Add("Tipo");
            dataTable.Columns.Add("Selecionado", typeof(bool));
            DataRow dataRow;
            foreach (var comando in listaComandos)
            {
                dataRow = dataTable.NewRow();
                dataRow["Id"] = string.Format("{0}-{1}", comando.GrupoComando, comando.NomeComando);
                dataRow["Titulo"] = comando.NomeComando;
                dataRow["Tipo"] = TipoExportacao.ComandoServer;
                dataRow["Selecionado"] = false;
                dataTable.Rows.Add(dataRow);
            }

            string json = ConvertToJson(dataTable);
            return Json(json, JsonRequestBehavior.AllowGet);
        }

    }
}
