/*
 * Serves the server side of dynamic forms: it lists records for plain and paged grid queries,
 * prepares a blank record, loads a selected record, runs named form events and saves inserts and
 * updates. Every action resolves its form definition the same way. An empty id yields a new
 * Formulario, and any other id is read from ServiceCache. The definition is wrapped in a
 * FormularioValues, client values are applied to it, and an Executor built from it does the
 * database work. Form events and triggers are called around that work. VerificaParametrosCampos is
 * a static helper that copies name/value pairs into a FormularioDto.
 */
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
    {
        /// <summary>
        /// Verifica se a chave esta vindo como parametro de campo
        /// caso tenha, preenche o valor do campo
        /// </summary>
        public static void VerificaParametrosCampos(Dictionary<string, string> listaChave, FormularioDto formularioDto)
        {
            // A null dictionary leaves the DTO untouched. An empty one also changes nothing
            // because the loop body never runs.
            if (listaChave == null)
                return;

            // caso tenha parametros, coloca o valor no campo, apartir do ID do campo do parametro
            foreach (KeyValuePair<string, string> items in listaChave)
            {
                // Key names are matched against field ids ignoring case, so a key "codigo" fills
                // the field whose IdCampo is "CODIGO". Every matching entry in each list is set,
                // not just the first.
                foreach (var campoChave in formularioDto.ListaFiltrosCamposChave)
                {
                    var lCampoChave = campoChave;
                    if (lCampoChave.IdCampo.ToLower() == items.Key.ToLower())
                        lCampoChave.Valor = items.Value;

                }

                foreach (var campoChave in formularioDto.ListaCamposChave)
                {
                    var lCampoChave = campoChave;
                    if (lCampoChave.IdCampo.ToLower() == items.Key.ToLower())
                        lCampoChave.Valor = items.Value;
                }

                // A matching field also gets its value mirrored into ListaFiltrosCamposChave. This
                // keeps the filter keys in step with the field, even for fields that were not key
                // filters before.
                foreach (CampoFormularioDto campo in formularioDto.ListaCampos)
                {
                    if (campo.Id.ToLower() == items.Key.ToLower())
                    {
                        campo.Valor = items.Value;

                        // This lookup compares the ids exactly, while the loops above compare them
                        // ignoring case.
                        CampoChaveDto campoChave = formularioDto.ListaFiltrosCamposChave.FirstOrDefault(x => x.IdCampo == campo.Id);

                        if (campoChave != null)
                            campoChave.Valor = campo.Valor;
                        else
                        {
                            // A new filter key is built from the field's column and id, so later
                            // filtering can use this value.
                            campoChave = new CampoChaveDto
                            {
                                CampoTabela = campo.CampoTabela,
                                IdCampo = campo.Id,
                                Valor = campo.Valor
                            };
                            formularioDto.ListaFiltrosCamposChave.Add(campoChave);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Responsável por retornar a lista de registros referente ao filtro
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistrosFormulario(string formularioId, List<CampoValor> listaParametros, List<FiltrosFormulario> filtros, int? limit)
        {
            // Only string.Empty takes the blank-form path. A null id still goes to the cache
            // lookup.
            Formulario formulario = formularioId == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formularioId, true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario, "");

            DataTable dt = new DataTable();

            FormularioValues formularioValues = new FormularioValues(formulario);

            // A form without a select command skips the query, and the response then carries an
            // empty table.
            if (!string.IsNullOrEmpty(formulario.ComandoSelect))
            {
                formularioValues.SetValoresCampos(listaParametros);
                Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);
                // Both filtros and limit are handed to Select as they are. A null limit is passed
                // through unchanged.
                dt = executor.Select(filtros, limit);
            }

            // The table is turned into JSON text first and then wrapped by Json. The client
            // therefore receives the JSON as a string value that it must parse again.
            string dtJson = ConvertToJson(dt, formulario);
            return Json(dtJson, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Responsável por receber os dados da grid e retornar os registros
        /// </summary>
        public JsonResult GetRegistrosFormularioGrid(FormCollection formCollection)
        {
            // The grid sends paging and sorting as form fields. A missing field reads as null.
            string pagenum = formCollection["pagenum"];
            string pagesize = formCollection["pagesize"];
            string sortdatafield = formCollection["sortdatafield"];
            string sortorder = formCollection["sortorder"];
            // A missing pesquisaUnificada converts to false.
            bool pesquisaUnificada = Convert.ToBoolean(formCollection["pesquisaUnificada"]);

            int totalRows = 0;

            Formulario formulario = formCollection["formularioId"] == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formCollection["formularioId"], true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formCollection["formularioId"]), formulario, "");

            DataTable dt = new DataTable();

            FormularioValues formularioValues = new FormularioValues(formulario);

            if (!string.IsNullOrEmpty(formulario.ComandoSelect))
            {
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();

                // Here listaParametros and filtros arrive as JSON text inside the form post. They
                // are deserialized by hand instead of by model binding.
                object objDtoListaValoresCampos = javaScriptSerializer.Deserialize(formCollection["listaParametros"], typeof(List<CampoValor>));

                formularioValues.SetValoresCampos((List<CampoValor>)objDtoListaValoresCampos);
                Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);

                object objDtoFiltro = javaScriptSerializer.Deserialize(formCollection["filtros"], typeof(List<FiltrosFormulario>));

                // The total row count uses the same filters as the page query, so the grid can
                // show the full count while only one page of rows is sent.
                totalRows = executor.SelectTotalRows((List<FiltrosFormulario>)objDtoFiltro, pesquisaUnificada);

                // The sort sent by the grid is used only when both parts are present and pass
                // OrdenacaoGridValida. Otherwise the form's OrdemSelect is used, and after that
                // the key columns. Convert.ToInt16 turns a null limit, page or size into 0 and
                // throws when the text is outside the short range.
                if (!string.IsNullOrEmpty(sortdatafield) && !string.IsNullOrEmpty(sortorder) && OrdenacaoGridValida(sortdatafield, sortorder))
                    dt = executor.Select((List<FiltrosFormulario>)objDtoFiltro, Convert.ToInt16(formCollection["limit"]), Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), sortdatafield + " " + sortorder, pesquisaUnificada);
                else if (!string.IsNullOrEmpty(formulario.OrdemSelect))
                    dt = executor.Select((List<FiltrosFormulario>)objDtoFiltro, Convert.ToInt16(formCollection["limit"]), Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), formulario.OrdemSelect, pesquisaUnificada);
                else
                {
                    // Builds a comma-separated list of the key columns. With keys on EMPRESA and
                    // CODIGO the ordering is "EMPRESA,CODIGO". A form with no keys gives an empty
                    // string.
                    string ordenacaoLocal = formulario.CamposChave.Aggregate("", (current, campoChave) => current == "" ? campoChave.CampoFormulario.CampoTabela : current + "," + campoChave.CampoFormulario.CampoTabela);

                    dt = executor.Select((List<FiltrosFormulario>)objDtoFiltro, Convert.ToInt16(formCollection["limit"]), Convert.ToInt16(pagenum), Convert.ToInt16(pagesize), ordenacaoLocal, pesquisaUnificada);
                }
            }

            // An empty table still produces a result object, paired with TotalRows of 0.
            object objDtoObjeto = GetObjectFromDataTable(dt);

            var retorno = new
            {
                TotalRows = totalRows,
                Rows = objDtoObjeto
            };

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Verifica se o campo e a direção de ordenação vindos da grid são seguros para o comando
        /// </summary>
        private static bool OrdenacaoGridValida(string campo, string ordem)
        {
            // The field and direction are joined into the ordering text, so only plain identifiers
            // are accepted. Letters, digits, underscores and dots are allowed, and the first
            // character cannot be a digit or a dot. "Cliente.Nome" passes, while "Nome desc" or
            // "Nome;x" fail. The direction must be asc or desc in any letter case.
            return Regex.IsMatch(campo, @"^[A-Za-z_][A-Za-z0-9_\.]*$") &&
                   (ordem.Equals("asc", StringComparison.OrdinalIgnoreCase) || ordem.Equals("desc", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Evento responsável por receber a chamada dos eventos do front para os métodos do back-end
        /// </summary>
        [HttpPost]
        public JsonResult ExecutarEvento(FormularioTransacaoDto formulario, string nomeEvento, string[] parametros)
        {
            ConfirmEvento resultado = new ConfirmEvento();
            try
            {
                // The same empty-id rule applies here, but the id is read from the posted DTO.
                Formulario lFormulario = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formulario.Id, true);
                IxviniaWebException.LancarSeNulo(lFormulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), lFormulario, "");

                FormularioValues formularioValues = new FormularioValues(lFormulario);
                formularioValues.SetValoresCampos(formulario);

                // The authentication check runs after the values are applied but before the DTO is
                // built and the event is called. A failed check stops the event from running at
                // all.
                if (!formulario.FormularioAutenticado())
                    throw new IxviniaWebException("A Empresa foi alterada, a ação não poderá ser executada");

                FormularioDto formularioDto = formularioValues.SetValoresFormularioDto();

                Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);

                // The parameters are kept in a dictionary. A repeated parameter name therefore
                // makes Add throw, which aborts the event.
                Dictionary<string, object> lParams = new Dictionary<string, object>();

                if (parametros != null)
                    foreach (string parametro in parametros)
                    {
                        // Each entry is read as name=value. The text before the first '=' is the
                        // key and the text after it is the value, up to any second '='.
                        string[] itensParametro = parametro.Split('=');
                        lParams.Add(itensParametro[0], itensParametro[1]);
                    }

                // The event gets the executor, the DTO, the parsed parameters and the
                // ConfirmEvento instance. Anything the event writes to Confirm is what gets
                // returned to the client.
                EventoArgs eventoArgs = new EventoArgs() { ExecutorBase = executor, FormularioDto = formularioDto, Parametros = lParams, Confirm = resultado };

                // GetEvento looks up the handler by the name the front end sent, and the handler
                // is called directly with no null check on its result.
                lFormulario.Eventos.GetEvento(nomeEvento).EventoFormulario(eventoArgs);
            }
            catch (Exception)
            {
                throw;
            }

            // ToObject is called on the confirm object before it is serialized with Newtonsoft.
            // The JSON text is then returned as a string value, in the same way as
            // GetRegistrosFormulario.
            resultado.ToObject();

            string resultadoJson = JsonConvert.SerializeObject(resultado);

            return Json(resultadoJson, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Retorna um formulario vazio
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistroFormularioNovo(string formularioId)
        {
            Formulario formulario = formularioId == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formularioId, true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario, "");

            Dictionary<string, string> lParametrosCampos = new Dictionary<string, string>();
            // Fills lParametrosCampos with general values for the form. Later code reads this
            // dictionary by column name (CampoTabela).
            SetModelFormulario.SetCamposGeraisFormulario(formulario, lParametrosCampos);

            FormularioDto formularioDto = FormularioDto.GetDto(formulario);

            FormularioValues formularioValues = new FormularioValues(formulario);
            Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);

            // BeforeNew runs before any default is written, so it sees the DTO as GetDto produced
            // it.
            if (formulario.Eventos.BeforeNew != null)
            {
                EventoFormularioArgs eventoFormularioArgs = new EventoFormularioArgs() { ExecutorBase = executor, FormularioDto = formularioDto };
                formulario.Eventos.BeforeNew(eventoFormularioArgs);
            }

            // General values are applied by column name, and columns with no matching field are
            // ignored.
            foreach (KeyValuePair<string, string> valorCampo in lParametrosCampos)
            {
                CampoFormularioDto cFormularioDto = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == valorCampo.Key);

                if (cFormularioDto != null)
                {
                    cFormularioDto.Valor = valorCampo.Value;
                }
            }

            // A non-empty ValorInicial replaces whatever the general values set, so the initial
            // value wins when both exist.
            foreach (CampoFormularioDto campoFormularioDto in formularioDto.ListaCampos.Where(x => !string.IsNullOrEmpty(x.ValorInicial)))
            {
                campoFormularioDto.Valor = campoFormularioDto.ValorInicial;
            }

            // AfterNew runs after both the general values and the initial values, so it has the
            // last say on the DTO.
            if (formulario.Eventos.AfterNew != null)
            {
                EventoFormularioArgs eventoFormularioArgs = new EventoFormularioArgs() { ExecutorBase = executor, FormularioDto = formularioDto };
                formulario.Eventos.AfterNew(eventoFormularioArgs);
            }

            // Every field not already in the dictionary is added under its column name. The value
            // is ValorInicial when present and Valor otherwise. Columns already present keep the
            // general value, even if AfterNew changed the field. The ContainsKey check also keeps
            // two fields that share a column from making Add throw.
            foreach (CampoFormularioDto item in formularioDto.ListaCampos)
            {

                if (!lParametrosCampos.ContainsKey(item.CampoTabela))
                {
                    lParametrosCampos.Add(item.CampoTabela, !string.IsNullOrEmpty(item.ValorInicial) ? item.ValorInicial : item.Valor);
                }
            }

            // An empty dictionary is sent as null rather than as an empty object.
            var retorno = new
            {
                DisableControlesRelatorios = lParametrosCampos.Count > 0 ? lParametrosCampos : null
            };

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Método executado toda vez que um registro for selecionado, ou seja, quando o cliente for consultado
        /// </summary>
        [HttpPost]
        public JsonResult GetRegistroFormulario(string formularioId, List<CampoValor> listaParametros)
        {
            Formulario formulario = formularioId == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formularioId, true);
            IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario, "");

            //Inicializa a estrutura de dados baseado no objeto enviado como parâmetro            
            FormularioValues formularioValues = new FormularioValues(formulario);

            // Se existe evento beforeSelect, executa.
            if (formulario.Eventos.BeforeSelect != null)
            {
                // BeforeSelect gets the raw parameter list before it is applied, so changes made
                // by the event reach the query.
                formulario.Eventos.BeforeSelect(listaParametros);
            }

            //Seta os valores de campos no estrutura de dados
            formularioValues.SetValoresCampos(listaParametros);

            //Busca os Dados
            Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);
            // Passing null filters and a null limit selects the record by the values set above
            // only.
            DataTable dt = executor.Select(null, null);

            // Se o evento aftreSelect estiver setado, executa o evento
            if (formulario.Eventos.AfterSelect != null)
            {
                // AfterSelect works on a DTO built from the table, but the response below is built
                // from dt itself.
                FormularioDto dto = FormularioDto.GetDtoWithDataTable(formulario, dt);
                EventoFormularioArgs eventoFormularioArgs = new EventoFormularioArgs() { ExecutorBase = executor, FormularioDto = dto };
                formulario.Eventos.AfterSelect(eventoFormularioArgs);
            }


            //Trata os dados da DataTable para retornar um DTO
            var retorno = new
            {
                DisableControlesRelatorios = ConvertToJson(dt, formulario)
            };

            //Retorna o JSON com os dados necessários
            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Salva os registros
        /// </summary>
        [HttpPost]
        public JsonResult SaveRegistroFormulario(FormularioDto formulario)
        {
            ConfirmResult resultado = new ConfirmResult();

            // The form definition is resolved by the same empty-id rule as the other actions.
            Formulario formularioObj = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formulario.Id, true);

            FormularioValues formularioValues = new FormularioValues(formularioObj);

            formularioValues.SetValoresCampos(formulario);
            IxviniaWebException.LancarSeNulo(formularioObj, string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioObj, "");

            if (!formulario.FormularioAutenticado())
                throw new IxviniaWebException("A Empresa foi alterada, a ação não poderá ser executada");

            Executor executor = new ExecutorFactory().NewExecutor(ref formularioValues);

            try
            {
                // The log handler is attached before any write so that every log event of this
                // save reaches ExecutorOnSalvarLog.
                executor.OnSalvarLog += ExecutorOnSalvarLog;
                // Any TipoOperacao other than Insert is handled by the update branch.
                bool fInsert = formulario.TipoOperacao == TipoOperacaoEnum.Insert;
                JsonResult retornoErro;

                // Antes da gravação, verifica se existe algum evento
                if (fInsert)
                {
                    // Executa a trigger antes do Insert
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoErro))
                        return retornoErro;

                    // Executa a trigger antes do InsertUpdate
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoErro))
                        return retornoErro;

                    executor.BeginTransaction();

                    int? sequenceLog = null;
                    // The log sequence is fetched only when user logging is on, and otherwise null
                    // is passed to Insert. A CommandTimeout of 0 lets that command wait with no
                    // time limit.
                    if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                    {
                        var command = executor.ProviderSql.GetCommand();
                        command.CommandTimeout = 0;
                        sequenceLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(command);
                    }

                    // The insert's result is stored in Sucesso before the after triggers run.
                    // Those triggers receive the same resultado object.
                    resultado.Sucesso = executor.Insert(sequenceLog);

                    // Executa a trigger após o Insert
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.After, formularioValues, out retornoErro))
                    {
                        // A failing after trigger rolls back the insert and the other work in the
                        // transaction, then returns the trigger's error.
                        executor.RollbackTransaction();
                        return retornoErro;
                    }

                    // Executa a trigger após o InsertUpdate
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out retornoErro))
                    {
                        executor.RollbackTransaction();
                        return retornoErro;
                    }
                }
                else
                {
                    // Executa a trigger antes do Update
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoErro))
                        return retornoErro;
                    // Executa a trigger antes do InsertUpdate
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out retornoErro))
                        return retornoErro;
                           
                    // The update branch follows the same order as the insert branch. Before
                    // triggers run, then the transaction begins, then the optional log sequence is
                    // read, then the update runs, then the after triggers run.
                    executor.BeginTransaction();

                    int? sequenceLog = null;
                    if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                    {
                        var command = executor.ProviderSql.GetCommand();
                        command.CommandTimeout = 0;
                        sequenceLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(command);
                    }

                    resultado.Sucesso = executor.Update(sequenceLog);

                    // Executa a trigger após o Update
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.After, formularioValues, out retornoErro))
                    {
                        executor.RollbackTransaction();
                        return retornoErro;
                    }

                    // Executa a trigger após o InsertUpdate
                    if (!ExecutarTrigger(resultado, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out retornoErro))
                    {
                        executor.RollbackTransaction();
                        return retornoErro;
                    }
                }

                // On success the saved field values are echoed back as a FormularioTransacaoDto
                // built from the submitted DTO, not reread from the database.
                if (resultado.Sucesso)
                {
                    resultado.Mensagem = string.Format("Registro gravado com sucesso");

                    FormularioTransacaoDto formularioTransacaoDto = new FormularioTransacaoDto();
                    formularioTransacaoDto.Id = formulario.Id;
                    formularioTransacaoDto.TipoOperacao = formulario.TipoOperacao;
                    List<CampoFormularioTransacaoDto> lista = new List<CampoFormularioTransacaoDto>();

                    foreach (CampoFormularioDto campoFormularioDto in formulario.ListaCampos)
                    {
                        lista.Add(new CampoFormularioTransacaoDto()
                        {
                            Id = campoFormularioDto.Id,
                            CampoTabela = campoFormularioDto.CampoTabela,
                            Valor = campoFormularioDto.Valor,
                            CampoHtml = campoFormularioDto.CampoHtml,
                        });
                    }
                    formularioTransacaoDto.ListaCampos = lista;
                    resultado.FormularioTransacaoDto = formularioTransacaoDto;
                }
                else resultado.Mensagem = "Erro ao gravar o registro";

                // The commit happens whether Sucesso is true or false. Only failing after triggers
                // and exceptions roll back.
                executor.CommitTransaction();
                return Json(resultado, JsonRequestBehavior.AllowGet);


            }
            catch (Exception)
            {
                // Any exception raised inside the try, including one from a trigger or from the
                // write, rolls back and is rethrown to the caller.
                executor.RollbackTransaction();
                throw;
            }


        }

    }
}
