/*
 * Handles form work that runs outside the main save: post-save processing of offline detail rows,
 * option lists and description lookups for search fields, and a user log string.
 * TratarFormularioAfterSave loads the master form from ServiceCache and fills its values. It then
 * parses the posted detail JSON and builds one FormularioValues per row of each offline detail
 * form, firing that form's AfterSaveClient event. The search-field helpers come in pairs: one
 * overload reads the field value from a FormularioDto, the other from a DataTable row. Each
 * resolves a ConsultaSimples from ServiceCache, runs it through an executor from ExecutorFactory
 * and turns the rows into JSON or a description. GetLogString fills the shared
 * MvcApplication.GravacaoLogFormulario and reads its text back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Services;
using Newtonsoft.Json;

namespace FrameworkMVC.Controllers {
	public partial class FormulariosController : BaseController {

		[HttpPost]
		public JsonResult TratarFormularioAfterSave(FormularioTransacaoDto formulario, string dadosDetail) {
			// The catch only rethrows with a bare throw, so callers see the original exception and
			// stack trace unchanged.
			try {
				// LancarSeNulo throws with a message naming the requested id when the form
				// definition is not cached or found.
				Formulario formularioMaster = ServiceCache.GetFormulario(formulario.Id, true);
				IxviniaWebException.LancarSeNulo(formularioMaster, String.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioMaster, "");

				FormularioValues valuesMaster = new FormularioValues(formularioMaster);
				valuesMaster.SetValoresCampos(formulario);
				FormularioDto formularioMasterDto = valuesMaster.SetValoresFormularioDto();
				// The operation type from the posted DTO is copied onto the DTO rebuilt from the
				// field values.
				formularioMasterDto.TipoOperacao = formulario.TipoOperacao;

				JavaScriptSerializer serializer = new JavaScriptSerializer();
				serializer.RegisterConverters(new[] { new DynamicJsonConverter() });
				// The casts below expect a JSON array of objects, each mapping a detail form id to
				// an array of row objects, for example [{"F2":[{...},{...}]}]. With
				// DynamicJsonConverter each item becomes a DynamicJsonObject whose values are
				// ArrayLists of Dictionary<string, object>.
				dynamic dados = serializer.Deserialize(dadosDetail, typeof(object));

				List<FormularioValues> valuesDetails = new List<FormularioValues>();
				// Holds the last detail id seen, including ids of non-offline forms, because the
				// assignment happens before the offline check. It stays null when the array has no
				// entries.
				string idFormularioDetail = null;
				foreach (dynamic item in dados) {
					var obj = (DynamicJsonConverter.DynamicJsonObject)item;
					foreach (var detail in obj.Dictionary) {
						var idFormDet = detail.Key;
						idFormularioDetail = idFormDet;
						Formulario formularioDetail = ServiceCache.GetFormulario(idFormDet, true);
						IxviniaWebException.LancarSeNulo(formularioDetail, String.Format("O formulário: <b>{0}</b> não foi encontrado", idFormDet), formularioDetail, "");
						// Only Offline detail forms add rows and fire the event; other detail
						// forms are skipped.
						if (formularioDetail.TipoFormulario != TipoFormulario.Offline) {
							continue;
						}

						FormularioDto formularioDetailDto = FormularioDto.GetDto(formularioDetail);
						ArrayList listDetail = (ArrayList)detail.Value;
						foreach (Dictionary<string, object> detailValue in listDetail) {
							FormularioValues values = new FormularioValues(formularioDetail);
							values.SetValoresCampos(detailValue, formularioDetailDto);
							valuesDetails.Add(values);
						}
						// The event receives every row accumulated so far, not just this form's
						// rows. With two offline detail forms of 2 and 3 rows, the second event
						// sees all 5.
						if (formularioDetail.Eventos.AfterSaveClient != null) {
							EventoFormularioClientArgs e = new EventoFormularioClientArgs {
								FormularioDto = formularioMasterDto,
								ValuesDetail = valuesDetails
							};
							formularioDetail.Eventos.AfterSaveClient(e);
						}
					}
				}
				//Cria uma lista genérica com a propriedade ValoresCampos apenas.
				List<Dictionary<string, string>> queryDetail = valuesDetails.Select(formulariosValuesDetail => formulariosValuesDetail.ValoresCampos).ToList();
				// The response carries the master DTO, the last detail id read and one field-value
				// dictionary per collected row.
				var retorno = new {
					formularioMaster = formularioMasterDto,
					formularioDetailId = idFormularioDetail,
					valuesDetails = queryDetail //Contém apenas os valores digitados.
				};
				return Json(retorno, JsonRequestBehavior.AllowGet);
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Returns a JSON object built from the lookup query, mapping each row's first column to
		/// its second. It returns an empty string when the field has no SelectPesquisa, no
		/// FormularioPesquisa and no IdFormularioPesquisa. SetParametros receives null when the DTO
		/// has no field with this id.
		/// </summary>
		public string GetValoresPesquisaCampo(CampoFormularioPesquisa campoFormulario, FormularioDto formularioDto) {
			var campoFormularioDto = formularioDto.ListaCampos.FirstOrDefault(c => c.Id == campoFormulario.Id);
			campoFormulario.SetParametros(campoFormularioDto);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The query source falls back to the ConsultaSimples cached under
			// IdFormularioPesquisa. Once a non-null one is assigned to the field, later calls with
			// the same field object skip this branch.
			if (String.IsNullOrEmpty(campoFormulario.SelectPesquisa) && campoFormulario.FormularioPesquisa == null) {
				//verefica se id do formulário existe
				if (String.IsNullOrEmpty(campoFormulario.IdFormularioPesquisa))
					return String.Empty;
				//buscar a view e popular o objeto FormularioPesquisa
				var vr = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.IdFormularioPesquisa, null);
				var view = vr.View;
				if (view != null) {
					using (var sw = new StringWriter()) {
						var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
						// The rendered output goes into a StringWriter that is discarded when the
						// using block ends.
						view.Render(viewContext, sw);
					}
				}
				ConsultaSimples consultaSimples = ServiceCache.GetConsulta(campoFormulario.IdFormularioPesquisa);
				campoFormulario.FormularioPesquisa = consultaSimples;
			}
			Executor executor = new ExecutorFactory().NewExecutor(campoFormulario);
			DataTable dt = executor.SelectPesquisa(campoFormulario);
			// Convert.ToString turns DBNull into an empty string. A repeated first-column value
			// makes Dictionary.Add throw, and each row needs at least two columns. For example,
			// rows (1,"A") and (2,"B") give {"1":"A","2":"B"}.
			foreach (DataRow dr in dt.Rows) {
				dictionary.Add(Convert.ToString(dr[0]), Convert.ToString(dr[1]));
			}
			return JsonConvert.SerializeObject(dictionary);
		}

		/// <summary>
		/// Returns the description column of the first row the consulta returns for the field's
		/// current value. It returns null when the DTO lacks the field or the query yields no rows.
		/// FormularioPesquisa must already be set, because its Id is dereferenced first.
		/// </summary>
		public string GetRegistroConsulta(CampoFormularioPesquisa campoFormulario, FormularioDto formularioDto) {
			var vr = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.FormularioPesquisa.Id, null);
			var view = vr.View;
			var campoFormularioDto = formularioDto.ListaCampos.FirstOrDefault(c => c.Id == campoFormulario.Id);
			if (view != null) {
				using (var sw = new StringWriter()) {
					var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
					view.Render(viewContext, sw);
				}
			}
			ConsultaSimples consultaSimples = ServiceCache.GetConsulta(campoFormulario.FormularioPesquisa.Id);
			IxviniaWebException.LancarSeNulo(consultaSimples, String.Format("A consulta: <b>{0}</b> não foi encontrada", campoFormulario.FormularioPesquisa.Id), consultaSimples, "");
			ExecutorSqlConsultas executor = new ExecutorFactory().NewExecutorConsulta(consultaSimples);
			String descricao = null;
			if (campoFormularioDto != null) {
				// The field value, converted to a string, is the only parameter passed to the
				// consulta.
				DataTable dt = executor.Select(Convert.ToString(campoFormularioDto.Valor));
				if (dt != null && dt.Rows.Count > 0) {
					// CampoDescricao is required only once the query returns rows; its CampoTabela
					// names the column read.
					IxviniaWebException.LancarSeNulo(consultaSimples.CampoDescricao, String.Format("O campo Descrição da consulta {0} não foi definido.", consultaSimples.Id), consultaSimples.CampoDescricao, "");
					descricao = dt.Rows[0][consultaSimples.CampoDescricao.CampoTabela].ToString();
				}
			}
			return descricao;
		}

		public string GetValoresPesquisaCampo(CampoFormularioPesquisa campoFormulario, DataTable dt) {
			// This overload builds the field DTO from the field itself and takes its value from
			// the table instead of from a form DTO.
			CampoFormularioDto campoFormularioDto = CampoFormularioDto.GetDto(campoFormulario);
			foreach (DataRow dr in dt.Rows) {
				//pega a primeira coluna apenas
				foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(column => campoFormularioDto.Id == column.ColumnName)) {
					// The column must match the field id exactly. The outer loop visits every row,
					// so the last row's value wins. Without a matching column, Valor keeps what
					// GetDto set.
					campoFormularioDto.Valor = Convert.ToString(dr[column.ColumnName]);
					break;
				}
			}
			campoFormulario.SetParametros(campoFormularioDto);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if (String.IsNullOrEmpty(campoFormulario.SelectPesquisa) && campoFormulario.FormularioPesquisa == null) {
				//verefica se id do formulário existe
				if (String.IsNullOrEmpty(campoFormulario.IdFormularioPesquisa))
					return String.Empty;
				//buscar a view e popular o objeto FormularioPesquisa
				var vr = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.IdFormularioPesquisa, null);
				var view = vr.View;
				if (view != null) {
					using (var sw = new StringWriter()) {
						var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
						view.Render(viewContext, sw);
					}
				}
				ConsultaSimples consultaSimples = ServiceCache.GetConsulta(campoFormulario.IdFormularioPesquisa);
				campoFormulario.FormularioPesquisa = consultaSimples;
			}
			Executor executor = new ExecutorFactory().NewExecutor(campoFormulario);
			DataTable result = executor.SelectPesquisa(campoFormulario);
			foreach (DataRow dr in result.Rows) {
				dictionary.Add(Convert.ToString(dr[0]), Convert.ToString(dr[1]));
			}
			return JsonConvert.SerializeObject(dictionary);
		}

		/// <summary>
		/// Same lookup as the DTO overload, but the parameter comes from the table column named
		/// after the field id. The parameter stays an empty string when no column or row matches,
		/// and the consulta still runs with it.
		/// </summary>
		public string GetRegistroConsulta(CampoFormularioPesquisa campoFormulario, DataTable dt) {
			var vr = ViewEngines.Engines.FindView(ControllerContext, campoFormulario.FormularioPesquisa.Id, null);
			var view = vr.View;
			String param = String.Empty;
			foreach (DataRow dr in dt.Rows) {
				//pega a primeira coluna apenas.
				foreach (DataColumn column in dt.Columns.Cast<DataColumn>().Where(column => campoFormulario.Id == column.ColumnName)) {
					param = Convert.ToString(dr[column.ColumnName]);
					break;
				}
			}
			if (view != null) {
				using (var sw = new StringWriter()) {
					var viewContext = new ViewContext(ControllerContext, view, ControllerContext.Controller.ViewData, ControllerContext.Controller.TempData, sw);
					view.Render(viewContext, sw);
				}
			}
			ConsultaSimples consultaSimples = ServiceCache.GetConsulta(campoFormulario.FormularioPesquisa.Id);
			IxviniaWebException.LancarSeNulo(consultaSimples, String.Format("A consulta: <b>{0}</b> não foi encontrada", campoFormulario.FormularioPesquisa.Id), consultaSimples, "");
			ExecutorSqlConsultas executor = new ExecutorFactory().NewExecutorConsulta(consultaSimples);
			String descricao = null;
			DataTable resultConsulta = executor.Select(Convert.ToString(param));
			if (resultConsulta != null && resultConsulta.Rows.Count > 0) {
				IxviniaWebException.LancarSeNulo(consultaSimples.CampoDescricao, String.Format("O campo Descrição da consulta {0} não foi definido.", consultaSimples.Id), consultaSimples.CampoDescricao, "");
				descricao = resultConsulta.Rows[0][consultaSimples.CampoDescricao.CampoTabela].ToString();
			}
			return descricao;
		}

		[HttpPost]
		public JsonResult GetLogString(FormularioTransacaoDto formulario) {
			try {
				string log = string.Empty;

				#region Realizar o procedimento de log caso a flag do parâmetro esteja habilitado
				// When the system flag is off, LogUsuario is returned as an empty string.
				if (MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario) {
					Formulario formularioMaster = ServiceCache.GetFormulario(formulario.Id, true);
					IxviniaWebException.LancarSeNulo(formularioMaster, String.Format("O formulário: <b>{0}</b> não foi encontrado", formulario.Id), formularioMaster, "");

					FormularioValues valuesMaster = new FormularioValues(formularioMaster);
					valuesMaster.SetValoresCampos(formulario);
					Dictionary<string, object> dadosFormulario = new Dictionary<string, object>();

					// Keys are CampoTabela names, so two fields mapped to the same column make Add
					// throw.
					foreach (CampoFormulario campo in valuesMaster.Formulario.CamposFormulario) {
						object valorCampo = valuesMaster.GetValorCampo(campo.CampoTabela);
						dadosFormulario.Add(campo.CampoTabela, valorCampo);
					}

					// valuesMaster is passed by ref, so the factory may replace the local
					// reference. Only the command from the executor's ProviderSql is used
					// afterwards.
					var executor = new ExecutorFactory().NewExecutor(ref valuesMaster);

					// The logger is shared application state and must be filled before
					// GetLogString reads it. The operation type is always Select here, whatever
					// the posted operation was.
					MvcApplication.GravacaoLogFormulario.SetFormularioGravacao(formularioMaster, executor.ProviderSql.GetCommand(), TipoOperacaoEnum.Select, dadosFormulario);
					log = MvcApplication.GravacaoLogFormulario.GetLogString();
				}
				#endregion

				var retorno = new {
					LogUsuario = log
				};
				return Json(retorno, JsonRequestBehavior.AllowGet);
			} catch (Exception) {
				throw;
			}
		}
	}
}
