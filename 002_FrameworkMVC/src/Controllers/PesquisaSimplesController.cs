/*
 * Serves a simple lookup screen for a configured field: it renders the page and answers two JSON
 * calls that run the field's stored select on the current connection. Render, GetRegistroPesquisa
 * and GetRegistro each load the field with GetCampoPesquisa(idCampo). The JSON calls need
 * ConfigurationApplication.ConexaoBancoAtual to be set, and otherwise raise an error asking the
 * user to log on again. GetRegistroPesquisa returns every row, and GetRegistro returns the second
 * column of the row whose first column matches a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using FrameworkMVC.Code;
using FrameworkMVC.Classes;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Controllers
{
    public class PesquisaSimplesController : BaseController
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Passes the iframe name, the loaded field and the HTML element id to the view through
        /// ViewBag, so Index reads them whichever layout is chosen.
        /// </summary>
        public ActionResult Render(string idCampo, string idCampoHtml)
        {
            var nomeIframe = Request.QueryString["nomeIframe"];
            ViewBag.NomeIframe = Convert.ToString(nomeIframe);

            var repoFormulario = new RepoFactory().NewRepoFormulario();

            ViewBag.Campo = repoFormulario.GetCampoPesquisa(idCampo);
            ViewBag.IdParam = idCampoHtml;

            // Any non-empty modoIframe value selects the bare Index view. Otherwise Index is
            // rendered inside ViewGenerica.
            var modoIframeExibicao = VerificarModoExibicaoIFrame();
            if (modoIframeExibicao)
            {
                return View("Index");
            }
            else
            {
                return View("ViewGenerica", new ViewGenericaModel {NomeView = "Index"});
            }
        }

        /// <summary>
        /// Only presence matters: "0" or "false" still counts as iframe mode, and only an absent or
        /// empty parameter does not.
        /// </summary>
        private bool VerificarModoExibicaoIFrame()
        {
            var modoIframe = Request.QueryString["modoIframe"];
            if (!string.IsNullOrEmpty(modoIframe))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the field's select without filtering. It returns the rows as a JSON string in
        /// resultado and the column names, in table order, in colunas.
        /// </summary>
        public JsonResult GetRegistroPesquisa(string idCampo)
        {
            var repoFormulario = new RepoFactory().NewRepoFormulario();
            var campoPesquisa = repoFormulario.GetCampoPesquisa(idCampo);

            var expandoObjects =
                new List<ExpandoObject>();

            IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual,
                "Conexão atual está nula, realize o logon novamente");
            var connStr = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
            var tabela = new ExecutorConsultaSimples(connStr).Executar(campoPesquisa.SelectPesquisa);

            var columnsDefs = new List<string>();
            foreach (var col in tabela.Columns)
            {
                var dataColumn = (System.Data.DataColumn) col;
                columnsDefs.Add(dataColumn.ColumnName);
            }

            // Each row becomes an ExpandoObject keyed by column name, so the serializer emits one
            // JSON object per row.
            foreach (System.Data.DataRow row in tabela.Rows)
            {
                var expando = new ExpandoObject() as IDictionary<String, Object>;

                foreach (var col in tabela.Columns)
                {
                    var dataColumn = (System.Data.DataColumn) col; // get column object

                    // Skips repeated column names, so the first value under a name is kept.
                    if (!expando.ContainsKey(dataColumn.ColumnName))
                        expando.Add(dataColumn.ColumnName, row[dataColumn.ColumnName]);
                }

                expandoObjects.Add(expando as ExpandoObject);
            }

            var jsSerializer = new JavaScriptSerializer();

            jsSerializer.RegisterConverters(new[] {new ExpandoJSONConverter()});
            //obter todos os registros e não apenas os 2k que ele object por padrão teve que usar o valor desse parametro seta um int ou maior da pra todos os dados do sistema
            jsSerializer.MaxJsonLength = Int32.MaxValue;

            var jsonToReturn = jsSerializer.Serialize(expandoObjects);

            // resultado is already a JSON string, so the client receives it as text and must parse
            // it a second time.
            return Json(new {resultado = jsonToReturn, colunas = columnsDefs}, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// An empty string is returned when the field is unknown, when valor is empty or when no
        /// row matches. Any failure inside is rethrown with the original message appended.
        /// </summary>
        public JsonResult GetRegistro(string idCampo, string valor)
        {
            var repoFormulario = new RepoFactory().NewRepoFormulario();
            var campoPesquisa = repoFormulario.GetCampoPesquisa(idCampo);

            if (campoPesquisa != null && !String.IsNullOrEmpty(valor))
            {
                try
                {
                    var query = campoPesquisa.SelectPesquisa;

                    //tentar construir consulta com TOP 1 corretamente
                    var startIndexOfSelect = query.ToLower().IndexOf("select", StringComparison.Ordinal);
                    // The insert goes six characters after the first "select", whatever its case.
                    // For example, "select id, nome from t" becomes "select Top 1  id, nome from
                    // t". This one-row query only reads the column metadata.
                    var queryTop1 = query.Insert(startIndexOfSelect + 6, " Top 1 ");

                    IxviniaWebException.LancarSeNulo(ConfigurationApplication.ConexaoBancoAtual,
                        "Conexão atual está nula, realize o logon novamente");
                    var connStr = ConfigurationApplication.ConexaoBancoAtual.ConnectionString();
                    var executor = new ExecutorConsultaSimples(connStr);

                    var dadosConsultaTop1 = executor.Executar(queryTop1);

                    // The first column is taken as the id the value is compared against.
                    var nomeColunaId = dadosConsultaTop1.Columns[0].ColumnName;

                    try
                    {
                        // Converts valor to that column's type only to check it. For an int
                        // column, "abc" fails here and reports an invalid value before the main
                        // query runs.
                        Convert.ChangeType(valor, dadosConsultaTop1.Columns[0].DataType);
                    }
                    catch (Exception)
                    {
                        throw new IxviniaWebException("Valor informado é inválido");
                    }

                    //gerar o where
                    var whereSelectPesquisa = String.Format(" Where [{0}] = @valor", nomeColunaId.Replace("]", "]]"));


                    // The Where is applied to the query wrapped as a derived table, so aliases and
                    // existing Where or Order By clauses of the query are kept intact.
                    var queryConstruida = String.Format("Select * From ({0}) As tbPesquisa{1}",
                        query.Insert(startIndexOfSelect + 6, " Top 100 Percent "), whereSelectPesquisa);

                    //substituir variável @valor pelo valor informado
                    var parametros = new Dictionary<string, object>();
                    parametros.Add("@valor", valor);

                    var resultado = executor.Executar(queryConstruida, parametros);

                    //retornar json
                    if (resultado != null && resultado.Rows.Count > 0)
                    {
                        // Returns the first matching row's second column as text, so the select
                        // must return at least two columns.
                        var valorParaRetorno = resultado.Rows[0][1].ToString();
                        return Json(valorParaRetorno, JsonRequestBehavior.AllowGet);
                    }
                }
                catch (Exception ex)
                {
                    throw new IxviniaWebException(
                        String.Format("Ocorreram problemas ao obter o registro por id. {0}", ex.Message));
                }
            }

            return Json("", JsonRequestBehavior.AllowGet);
        }
    }
}
