/*
 * Handles inline grid saves, deletion of a master record together with its detail rows, file
 * download from a binary column, and preparation of detail rows before a save. Each action
 * resolves a Formulario from ServiceCache, or uses a new empty one when the id is empty. It wraps
 * that form in FormularioValues and gets an executor for it from ExecutorFactory. Posted JSON is
 * parsed by JavaScriptSerializer with DynamicJsonConverter. Write actions run inside one executor
 * transaction around triggers, form events and SQL commands, rolling back when a trigger reports
 * failure or an exception escapes. Log events raised by the executor are forwarded to
 * MvcApplication.ProcessarLogUsuario.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using FrameworkMVC.ServiceLog;
using FrameworkMVC.ServiceLog.Modelo;

namespace FrameworkMVC.Controllers
{
    public partial class FormulariosController : BaseController
	{

	    /// <summary>
	    /// parametro is a JSON array of row objects. The "status" key of each row picks insert,
	    /// update or delete, and every other key becomes a parameter of the form's matching SQL
	    /// command. A row with no status, or any other status, runs nothing. All rows share one
	    /// transaction, so a failure on a later row also undoes earlier rows.
	    /// </summary>
	    [HttpPost]
	    public JsonResult SaveFormularioInline(string parametro, string idFormulario)
	    {

	        var delStatus = new ConfirmResult();

	        // An empty id gives a fresh Formulario instead of a cache lookup; any other id, null
	        // included, goes to ServiceCache.
	        Formulario formulario = idFormulario == string.Empty
	            ? new Formulario()
	            : ServiceCache.GetFormulario(idFormulario);

	        IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", idFormulario), formulario);

	        var serializeDetail = new JavaScriptSerializer();
	        // The converter makes each parsed object a DynamicJsonObject, whose Dictionary is what
	        // the loop below reads.
	        serializeDetail.RegisterConverters(new[] { new DynamicJsonConverter() });
	        dynamic posteddata = serializeDetail.Deserialize(parametro, typeof(object));

	        var formularioValues = new FormularioValues(formulario);
	        // The log handler is attached before the transaction begins so that writes made inside
	        // it can raise OnSalvarLog.
	        var executor = new ExecutorFactory().NewExecutor(ref formularioValues);
	        executor.OnSalvarLog += ExecutorOnSalvarLog;

	        try
	        {
	            executor.BeginTransaction();

	            // One dictionary is reused for every row. Dictionary.Add throws on a duplicate
	            // key, so without the Clear at the end of each row the second row would fail on
	            // its first key.
	            var dictionaryValores = new Dictionary<string, object>();

	            foreach (dynamic row in posteddata)
	            {

	                var op = (DynamicJsonConverter.DynamicJsonObject)row;
	                // Stays empty when the row has no status key, so none of the branches below
	                // matches.
	                string status = "";
	                foreach (var item in op.Dictionary)
	                {
	                    if (item.Key == "status")
	                    {
	                        // The as cast yields null for a non-string status, which matches no
	                        // branch.
	                        status = item.Value as string;
	                    }
	                    else
	                    {
	                        // For example, {"status":"update","Id":5,"Nome":"A"} leaves {Id:5,
	                        // Nome:"A"} here, and those become the parameters of ComandoUpdate.
	                        dictionaryValores.Add(item.Key, item.Value);
	                    }
	                }

	                if (status == "insert")
	                {
	                    // Insert order is Insert-before, InsertUpdate-before, SQL, Insert-after,
	                    // InsertUpdate-after. A false return from ExecutarTrigger rolls back the
	                    // whole transaction and returns the error result it supplied.
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.Before, formularioValues, out JsonResult error)) { executor.RollbackTransaction(); return error; }
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out error)) { executor.RollbackTransaction(); return error; }

	                    executor.ComandoSql(formulario.ComandoInsert, dictionaryValores);

	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Insert, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }
	                }
	                else if (status == "update")
	                {

	                    // Update uses the same sequence as insert, with Update triggers in place
	                    // of Insert.
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.Before, formularioValues, out JsonResult error)) { executor.RollbackTransaction(); return error; }
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.Before, formularioValues, out error)) { executor.RollbackTransaction(); return error; }

	                    executor.ComandoSql(formulario.ComandoUpdate, dictionaryValores);

	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Update, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.InsertUpdate, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }
	                }
	                else if (status == "delete")
	                {

	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.Before, formularioValues, out JsonResult error)) { executor.RollbackTransaction(); return error; }

	                    // The handler was attached once before the loop, so removing and re-adding
	                    // it still leaves exactly one subscription.
	                    executor.OnSalvarLog -= ExecutorOnSalvarLog ;
	                    executor.OnSalvarLog += ExecutorOnSalvarLog ;

	                    executor.ComandoSql(formulario.ComandoDelete, dictionaryValores);
	                    if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }
	                }

	          
	                // Empties the shared dictionary so the next row starts with only its own keys.
	                dictionaryValores.Clear();
	            }

	            // This method never assigns Sucesso directly. Its value is whatever the
	            // ConfirmResult held when created or as ExecutarTrigger left it.
	            delStatus.Mensagem = delStatus.Sucesso ? "Registros gravados com sucesso" : "Erro ao Gravar";

	            // Commits only after every row has run its command and triggers.
	            executor.CommitTransaction();

	            return Json(delStatus, JsonRequestBehavior.AllowGet);
	        }
	        catch (Exception)
	        {
	            // The bare throw rethrows with the original stack trace after the rollback.
	            executor.RollbackTransaction();
	            throw;
	        }
	    }

        /// <summary>
        /// Attached to OnSalvarLog on each executor created by the write actions; passes the values
        /// and log type to the application-wide user log.
        /// </summary>
        private void ExecutorOnSalvarLog(FormularioValues formularioValues, LogUsuario.ETipoLog tipoLog)
        {
            MvcApplication.ProcessarLogUsuario(formularioValues, tipoLog);
        }

		/// <summary>
		/// Deletes the master record described by the posted form, first deleting detail rows.
		/// dadosDetailRemover is a JSON array of objects, each mapping a detail form id to an array
		/// of row objects.
		/// </summary>
		[HttpPost]
		public JsonResult DeleteRegistroFormulario(FormularioTransacaoDto formulario , string dadosDetailRemover)
		{
			var delStatus = new ConfirmResult();
			
			Formulario formularioCache = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formulario.Id);

			IxviniaWebException.LancarSeNulo(formulario, "O objeto formulário não pode ser nulo", formulario);
			IxviniaWebException.LancarSeNulo(formularioCache, string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioCache);

			var formularioValues = new FormularioValues(formularioCache);
			// Master values come from the posted fields; the DTO built from them is what the form
			// events receive.
			formularioValues.SetValoresCampos(formulario);
			
			var formularioDto = formularioValues.SetValoresFormularioDto();
			
			var serializeDetail = new JavaScriptSerializer();
			serializeDetail.RegisterConverters(new[] { new DynamicJsonConverter() });
			dynamic posteddata = serializeDetail.Deserialize(dadosDetailRemover, typeof(object));

		    formularioDto.TipoOperacao = formulario.TipoOperacao;

			// Before-delete triggers run before the executor and transaction exist, so a failure
			// returns with nothing to roll back.
			if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.Before, formularioValues, out JsonResult error)) return error;

			var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

			// BeforeDelete also runs before BeginTransaction, so any work it does through the
			// executor is outside the transaction.
			if (formularioCache.Eventos.BeforeDelete != null)
			{
				var args = new EventoFormularioArgs()
				{
					ExecutorBase = executor,
					FormularioDto = formularioDto,
					ParametrosEventos = formulario.ParametrosEventos
				};
				formularioCache.Eventos.BeforeDelete(args);
			}
			
			executor.OnSalvarLog += ExecutorOnSalvarLog;
            
			try
			{
				executor.BeginTransaction();
              
                // Stays null when user logging is off. The same value is passed to every detail
                // DeleteFormulario call and to the master Delete.
                int? sequenciaLog = null;
                if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                {
                    var sqlcomand = executor.ProviderSql.GetCommand();
                    // A CommandTimeout of 0 lets the sequence query wait without a time limit.
                    sqlcomand.CommandTimeout = 0;
                    sequenciaLog = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(sqlcomand);
                }

                foreach (dynamic row in posteddata)
				{
					// Each key of a row object names a detail form, and its value holds that
					// form's rows to delete.
					foreach (var item in ((DynamicJsonConverter.DynamicJsonObject)row).Dictionary)
					{
						var formularioId = item.Key;
						var formularioCacheDetail = formulario.Id == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formularioId);
						IxviniaWebException.LancarSeNulo(formularioCacheDetail, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formularioCacheDetail);
						
						var formularioValuesDetail = new FormularioValues(formularioCacheDetail);
				
						// The casts require the value to be an ArrayList whose items are
						// Dictionary<string, object> rows.
						foreach (var rowDetail in (ArrayList)item.Value)
						{
							var dictionaryValores = (Dictionary<string, object>)rowDetail;
					   
							// Fills the detail values from the row dictionary, also passing the
							// master DTO.
							formularioValuesDetail.SetValoresCampos(dictionaryValores, formularioDto);
							
							// Points the executor at this detail row so the offline events and
							// DeleteFormulario act on it. It is pointed back at the master values
							// after the loop.
							executor.SetFormularioValues(ref formularioValuesDetail);
							
							Models.ConfirmResult atualizarRegistro = null;
							
							if (formularioCacheDetail.Eventos.OfflineBeforeDeleteRegistro != null)
							{
								var param = new EventoFormularioOfflineArgs()
								{
									ExecutorBase = executor,
									FormularioValues = formularioValuesDetail,
									TipoOperacao = TipoOperacaoEnum.Delete
								};
								formularioCacheDetail.Eventos.OfflineBeforeDeleteRegistro(param);
							}


                            atualizarRegistro = DeleteFormulario(executor, formularioValuesDetail, sequenciaLog);
							
							if (formularioCacheDetail.Eventos.OfflineAfterDeleteRegistro != null )
							{
								var param = new EventoFormularioOfflineArgs()
								{
									ExecutorBase = executor,
									FormularioValues = formularioValuesDetail,
                                    TipoOperacao = TipoOperacaoEnum.Delete
								};
								formularioCacheDetail.Eventos.OfflineAfterDeleteRegistro(param);
							}

							// A null result leaves delStatus unchanged, and an unsuccessful one
							// throws into the catch below, rolling back every detail already
							// deleted. Messages build up with a space before each, so rows
							// returning "A" and then "B" append " A B".
							if (atualizarRegistro != null)
							{
								if (!atualizarRegistro.Sucesso)
								{
									throw new Exception(atualizarRegistro.Mensagem);
								}

								delStatus.Sucesso = atualizarRegistro.Sucesso;
								delStatus.Mensagem = delStatus.Mensagem + " " + atualizarRegistro.Mensagem;
							}

						}
					}
				}
						
				executor.SetFormularioValues(ref formularioValues);

				// The master delete result replaces any Sucesso set by the detail rows.
				delStatus.Sucesso = executor.Delete(sequenciaLog);

				// After-delete triggers run inside the transaction, so a failure here also undoes
				// the detail and master deletes.
				if (!ExecutarTrigger(delStatus, TriggerFormulario.EAcao.Delete, TriggerFormulario.ETipoAcao.After, formularioValues, out error)) { executor.RollbackTransaction(); return error; }

				// Replaces the detail messages gathered above with a single summary message.
				delStatus.Mensagem = delStatus.Sucesso ? "Registro excluído com sucesso" : "Erro ao excluir o registro";

				// AfterDelete runs before the commit, so an exception it throws rolls everything
				// back.
				if (formularioCache.Eventos.AfterDelete != null)
				{
					var args = new EventoFormularioArgs()
					{
						ExecutorBase = executor,
						FormularioDto = formularioDto,
						ParametrosEventos = formulario.ParametrosEventos
					};
					formularioCache.Eventos.AfterDelete(args);
				}

				executor.CommitTransaction();

				return Json(delStatus, JsonRequestBehavior.AllowGet);
			}
			catch (Exception)
			{
				executor.RollbackTransaction();
				throw;
			}
			
		}


        /// <summary>
        /// Loads the cached triggers of the form, keeps those for the given action and moment, and
        /// runs them in ascending Ordem on an executor of its own. The first failing trigger whose
        /// message type is Erro is returned at once. A failing Aviso trigger marks the result
        /// unsuccessful with type Aviso and adds its TriggerResultado entries. Failures of any
        /// other type are ignored. A null trigger list returns success.
        /// </summary>
        private ConfirmResult ExecuteTriggersFormulario(FormularioValues formularioValues, TriggerFormulario.EAcao acao, TriggerFormulario.ETipoAcao momentoAcao)
		{
			var delStatusTrigger = new ConfirmResult { Sucesso = true };

			var triggers = ServiceCache.GetTriggersFormularioCshtml(formularioValues.Formulario.Id);

			if (triggers != null)
				triggers = triggers.Where(x => x.Acao == acao && x.MomentoAcao == momentoAcao).ToList();
			
			var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

			if (triggers != null)
				foreach (var triggerFormulario in triggers.OrderBy(x => x.Ordem))
				{
					var item = executor.ExecutarTrigger(triggerFormulario);

					if (!item.Sucesso)
					{
						item.TipoMensagem = triggerFormulario.TipoMensagem.ToString();
						if (item.TipoMensagem == TriggerFormulario.EMensagem.Erro.ToString())
							return item;
						
						if (item.TipoMensagem == TriggerFormulario.EMensagem.Aviso.ToString())
						{
							delStatusTrigger.TipoMensagem = item.TipoMensagem;
							delStatusTrigger.Sucesso = item.Sucesso;
							delStatusTrigger.TriggerResultado.AddRange(item.TriggerResultado);
						}
					}
				}

			return delStatusTrigger;
		}

		/// <summary>
		/// listaParametros is a JSON array of {CampoTabela, ValorCampo} pairs that set the field
		/// values. The action selects rows and returns the bytes in column campo as a file named by
		/// column campo + "_Nome".
		/// </summary>
		public ActionResult Download(string formularioId, string campo, string listaParametros)
		{
			var serializeDetail = new JavaScriptSerializer();
			serializeDetail.RegisterConverters(new[] { new DynamicJsonConverter() });
			// Each backslash is doubled before parsing so it is read literally rather than
			// starting an escape sequence; for example C:\a arrives as C:\a instead of failing or
			// turning into another character.
			listaParametros = listaParametros.Replace("\\", "\\\\");
			
			dynamic posteddata = serializeDetail.Deserialize(listaParametros, typeof(object));

			List<CampoValor> campoValores = new List<CampoValor>();
			foreach (var row in posteddata)
			{
				var item = (DynamicJsonConverter.DynamicJsonObject)row;

				string campoTabela = string.Empty, valorCampo = string.Empty;

				// Other keys are ignored, and a missing key leaves that part as an empty string.
				foreach (var dic in item.Dictionary)
					if (dic.Key == "CampoTabela")
						campoTabela = Convert.ToString(dic.Value);
					else if (dic.Key == "ValorCampo")
						valorCampo = Convert.ToString(dic.Value);

				campoValores.Add(new CampoValor() { CampoTabela = campoTabela, ValorCampo = valorCampo });
			}

			Formulario formulario = formularioId == string.Empty ? new Formulario() : ServiceCache.GetFormulario(formularioId);

			IxviniaWebException.LancarSeNulo(formulario, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioId), formulario);

			var formularioValues = new FormularioValues(formulario);

			formularioValues.SetValoresCampos(campoValores);

			var executor = new ExecutorFactory().NewExecutor(ref formularioValues);

		    // No explicit filters are passed to Select.
		    var query = executor.Select((List<FiltrosFormulario>)null , null);
			var nomeArquivo = string.Empty;

			byte[] data = new byte[0];

			// When several rows come back, the last row's file wins. With no rows, an empty byte
			// array is sent under an empty file name, and a null binary column throws.
			foreach (DataRow row in query.Rows)
			{
				//Capturo o nome Do Arquivo, que está armazenado no banco.
				nomeArquivo = row[campo + "_Nome"].ToString();
				
			    if (row[campo] != DBNull.Value)
					data = (byte[])row[campo];
				else
					throw new ApplicationException("Atenção. Não existe arquivo para Download");
			}
			// application/octet-stream sends the content as generic binary data.
			return File(data, "application/octet-stream", nomeArquivo);
		}

		/// <summary>
		/// Builds the master DTO from the posted fields and stops if FormularioAutenticado fails.
		/// It turns the rows of each Offline detail form in dadosDetail into FormularioValues and
		/// runs BeforeSaveClient. It returns the DTO, the detail id, the row values and a reduced
		/// transaction DTO as JSON.
		/// </summary>
		[HttpPost]
		public JsonResult TratarFormularioBeforeSave(FormularioTransacaoDto formulario, string dadosDetail)
		{

            Formulario formularioCache = ServiceCache.GetFormulario(formulario.Id);
            IxviniaWebException.LancarSeNulo(formularioCache, string.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioCache);

            var formularioValues = new FormularioValues(formularioCache);
            formularioValues.SetValoresCampos(formulario);
			var formularioDto = formularioValues.SetValoresFormularioDto();
		    formularioDto.TipoOperacao = formulario.TipoOperacao;

            //Verifica se o usuário de outra empresa tentou salvar, evitando fraude;
            if (!formulario.FormularioAutenticado())
                throw new IxviniaWebException("A Empresa foi alterada, a ação não poderá ser executada");

            var serializeDetail = new JavaScriptSerializer();
			serializeDetail.RegisterConverters(new[] { new DynamicJsonConverter() });
			dynamic posteddata = serializeDetail.Deserialize(dadosDetail, typeof(object));

			var formulariosValuesDetail = new List<FormularioValues>();

			// Only the last key seen is kept, so with several detail forms idDetail names the last
			// one while data holds rows from every Offline form.
			string formularioIdDetail = null;
			foreach (dynamic row in posteddata)
			{
				foreach (var item in ((DynamicJsonConverter.DynamicJsonObject)row).Dictionary)
				{
					formularioIdDetail = item.Key;
					var formularioCacheDetail = ServiceCache.GetFormulario(formularioIdDetail);
					IxviniaWebException.LancarSeNulo(formularioCacheDetail, string.Format("O formulário: <b>{0}</b> não foi encontrado", formularioIdDetail), formularioCacheDetail);

					// Detail forms of other types are still checked for existence, but their rows
					// are not collected.
					if (formularioCacheDetail.TipoFormulario == TipoFormulario.Offline)
					{
						var formularioDtoDetail = FormularioDto.GetDto(formularioCacheDetail);

						foreach (var rowDetail in (ArrayList)item.Value)
						{
							var dictionaryValores = (Dictionary<string, object>)rowDetail;
						   
							var formularioValuesDetail = new FormularioValues(formularioCacheDetail);
							formularioValuesDetail.SetValoresCampos(dictionaryValores , formularioDtoDetail);
							// The list is shared across detail forms, so BeforeSaveClient for a
							// later form also sees rows of earlier forms.
							formulariosValuesDetail.Add(formularioValuesDetail);
						}

						if (formularioCacheDetail.Eventos.BeforeSaveClient != null)
						{
							var args = new EventoFormularioClientArgs()
							{
								FormularioDto = formularioDto,
								ValuesDetail = formulariosValuesDetail
							};
							formularioCacheDetail.Eventos.BeforeSaveClient(args);
						}
					}
				}
			}

			try
			{

				// Carries only the id, the operation type, and each field's Id, CampoTabela, Valor
				// and CampoHtml.
				var formularioForm = new FormularioTransacaoDto();
				formularioForm.Id = formularioDto.Id;
				formularioForm.TipoOperacao = formularioDto.TipoOperacao;

				var listaCampos = formularioDto.ListaCampos.Select(campoFormularioDto => new CampoFormularioTransacaoDto()
				{
					Id = campoFormularioDto.Id,
					CampoTabela = campoFormularioDto.CampoTabela,
					Valor = campoFormularioDto.Valor,
					CampoHtml = campoFormularioDto.CampoHtml
				}).ToList();

				formularioForm.ListaCampos = listaCampos;
				
				var retorno = new
				{
					modelPrincipal = formularioDto,
					idDetail = formularioIdDetail,
					data = formulariosValuesDetail.Select(valuesDetail => valuesDetail.ValoresCampos).ToList(),
					formulario = formularioForm
				};

				return Json(retorno, JsonRequestBehavior.AllowGet);


			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
