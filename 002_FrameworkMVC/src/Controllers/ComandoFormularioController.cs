/*
 * Runs commands defined on a form on behalf of the client. Each action looks up a named command on
 * the cached form and builds an executor for it. It then returns query results as JSON, either
 * plainly or paged for a grid, or runs a non-query command once per posted record. That run
 * happens inside a transaction when the executor's flag asks for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Code;
using FrameworkMVC.Services;

namespace FrameworkMVC.Controllers
{
    public class ComandoFormularioController : BaseController
    {
        private ExecutorComandoBase GetExecutor(ComandoFormulario comando)
        {
            ExecutorComandoBase executor = (new ExecutorFactory()).NewExecutorComandoFormulario(comando);
            return executor;
        }

        private static ComandoFormulario GetComando(string formulario, string nomeComando)
        {
            // The form comes from ServiceCache, and the command is matched by exact name. The
            // result is null when no name matches.
            Classes.Formulario formularioObj = ServiceCache.GetFormulario(formulario, true);

            //Pega no comando solicitado
            ComandoFormulario comando = formularioObj.ComandosFormulario.FirstOrDefault(x => x.NomeComando == nomeComando);

            return comando;
        }

        // Irá retornar apenas o select
        public JsonResult ExecutarSelect(string formulario, string nomeComando, string[] parametros)
        {
            //Pega no comando solicitado
            ComandoFormulario comando = GetComando(formulario, nomeComando);

            //Cria o Executo do Comando
            ExecutorComandoBase executor = GetExecutor(comando);

            //Obtém os dados para o comando
            DataTable dtResultado = executor.ExecuteSelect(parametros);

            return Json(ConvertToJson(dtResultado), JsonRequestBehavior.AllowGet);
        }

        // Irá retornar apenas o select com paginação
        public JsonResult ExecutarSelectRegistrosGrid(FormCollection formCollection)
        {
            // Paging and sorting values all arrive as strings in the posted form.
            string pagenum =formCollection["pagenum"];
            string pagesize = formCollection["pagesize"];
            string sortdatafield = formCollection["sortdatafield"];
            string sortorder = formCollection["sortorder"];
            string limit = formCollection["limit"];
            string formularioId = formCollection["formularioId"];
            string nomeComando = formCollection["nomeComando"];
            // Convert.ToBoolean returns false for a missing value. When the value is true, the
            // grid is cleared with total 0 and an empty list, and no query runs.
            Boolean limparGrid = Convert.ToBoolean(formCollection["limparGrid"]);
            if (limparGrid)
            {
                var objetoVazio = new { total = 0, dados = new List<Dictionary<string, object>>() };
                return Json(objetoVazio, JsonRequestBehavior.AllowGet);
            }

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // listaParametros is a JSON array of strings, and it is later cast to string[] for the
            // executor.
            var parametros = jsSerializer.Deserialize(formCollection["listaParametros"], typeof(string[]));
            
            //Pega no comando solicitado
            ComandoFormulario comando = GetComando(formularioId, nomeComando);

            // totalRows stays 0 unless limit is present and not negative, in which case the
            // executor counts the rows.
            int totalRows = 0;

            // A missing command or an empty OrdemSqlInicial is rejected before any query, because
            // the grid needs a default order.
            IxviniaWebException.LancarSeNulo(comando, string.Format("O comando: <b>{0}</b> não foi encontrado", nomeComando), comando, "");

            if (string.IsNullOrEmpty(comando.OrdemSqlInicial))
                throw new IxviniaWebException("Atenção. A Ordem inicial do Comando não foi definida, é necessária essa informação para que a grid possa ser gerada. Propriedade: OrdemSqlInicial");

            //Cria o Executo do Comando
            ExecutorComandoBase executor = GetExecutor(comando);

            //Obtém os dados para o comando
            if (limit != null && Convert.ToInt32(limit) > -1)
                totalRows = executor.ExecuteSelectTotalRows((String[])parametros); 

            DataTable dtResultado = new DataTable();
            // The client's sort is used only when the field is a word or word.word and the order
            // is asc or desc in any case. For example, cliente.nome with DESC gives "cliente.nome
            // DESC". Otherwise OrdemSqlInicial is used, so only an identifier and a direction
            // reach the order clause.
            if (!string.IsNullOrEmpty(sortdatafield) && !string.IsNullOrEmpty(sortorder)
                && Regex.IsMatch(sortdatafield, @"^\w+(\.\w+)?$")
                && (sortorder.Equals("asc", StringComparison.OrdinalIgnoreCase) || sortorder.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                dtResultado = executor.ExecuteSelect((string[])parametros, Convert.ToInt32(limit), Convert.ToInt32(pagenum), Convert.ToInt32(pagesize), sortdatafield + " " + sortorder);
            else
            {
                dtResultado = executor.ExecuteSelect((string[])parametros, Convert.ToInt32(limit), Convert.ToInt32(pagenum), Convert.ToInt32(pagesize), comando.OrdemSqlInicial);                
            }

            // The response has the shape {total, dados}, with the rows converted by
            // GetObjectFromDataTable.
            object obj = ComandoFormularioController.GetObjectFromDataTable(dtResultado);
            var dados = new { total = totalRows, dados = obj };            
            
            return Json(dados, JsonRequestBehavior.AllowGet);
            
        }  
        
        [HttpPost]
        public ActionResult ExecutarComandoFormularioObjeto(string formulario, string nomeComando, string parametro)
        {
            //Pega no comando solicitado
            ComandoFormulario comando = GetComando(formulario, nomeComando);
            ExecutorComandoBase executor = GetExecutor(comando);

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

            try
            {
                // The transaction is begun only when the executor's flag is set. It is committed
                // after all records, and any exception rolls it back and is rethrown.
                if (executor.FlagUtilizaTransacao)
                {
                    executor.BeginTransaction();
                }  

                jsSerializer.RegisterConverters(new[] { new DynamicJsonConverter() });
                // Doubling backslashes makes each backslash in the posted text deserialize as a
                // literal character rather than start a JSON escape.
                parametro = parametro.Replace(@"\", @"\\");  
                dynamic obj = jsSerializer.Deserialize(parametro, typeof(object));
                   

                List<string> sqlParametros = new List<string>();
                DynamicJsonConverter.DynamicJsonObject dictionary;
                bool isFirst = true;
                int count = 1;
                // parametro is a JSON array of objects, and the command runs once per object. Each
                // call gets the object's key=value pairs plus BOF and EOF markers. For 3 objects,
                // BOF is 1,0,0 and EOF is 0,0,1. The list is cleared after each call so the pairs
                // don't accumulate.
                foreach (DynamicJsonConverter.DynamicJsonObject item in obj)
                {
                    dictionary = item;
                    
                    foreach (KeyValuePair<string, dynamic> pair in dictionary.Dictionary)
                    {
                        sqlParametros.Add(pair.Key + "=" + pair.Value);
                    }
                    
                    sqlParametros.Add(string.Format("BOF=" + (isFirst ? "1" : "0") ));
                    isFirst = false;
                    sqlParametros.Add(string.Format("EOF={0}", count < ((System.Collections.ICollection)obj).Count ? 0 : 1));
                    count++;

                    executor.ExecuteNonQuery(sqlParametros.ToArray());
                    sqlParametros.Clear();
                }

                if (executor.FlagUtilizaTransacao)
                {
                    executor.CommitTransaction();
                }                  

                return new EmptyResult();
            }
            catch (Exception)
            {
                if (executor.FlagUtilizaTransacao)
                {
                    executor.RollbackTransaction();
                }
                throw;
            }
        }        
        
    }
}
