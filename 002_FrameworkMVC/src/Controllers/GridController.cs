/*
 * Builds the data and saved layouts for a client-side grid view of a report. GeraGrid loads the
 * report definition, fills in its parameters, runs each report command into one DataSet, and
 * stores that DataSet and a field/layout object in Session under keys built from a random id. It
 * also renders the view with that id. The other actions take that id back as idSessionGrid to read
 * the stored DataSet or layout. They switch tables, load, save or delete named layout states, or
 * list the layouts for a table, and each answers with JSON. Layouts are grouped by report, layout
 * id, table name and the dinamico flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

using DevExpress.Web.Mvc;

using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;



using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Repositorio;

using Newtonsoft.Json;
using DevExpress.Utils;
using System.Web.UI.WebControls.WebParts;

using DevExpress.XtraPivotGrid;
using DevExpress.Data.PivotGrid;
using System.Web.Http;
using DevExpress.Web;


namespace FrameworkMVC.Controllers
{
    public class GridController : BaseController
    {

        /// <summary>
        /// Each access builds a new RepoFactory, so every action works with its own repository
        /// instances.
        /// </summary>
        private RepoFactory GetRepoFactory { get { return new RepoFactory(false); } }



        /// <summary>
        /// Entry point of the grid screen; it must run first in a session because it creates the
        /// "ds" and "grid" Session entries the other actions read.
        /// </summary>
        [System.Web.Mvc.HttpPost]
        public ActionResult GeraGrid(RelatorioDto relatorioDto, string idLayout, bool dinamico)
        {

            // The dinamico flag picks which repository the factory returns and is later stored on
            // new layouts as Dinamico or Sistema.
            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            RelatorioBase relatorioBase = repoRelatorio.GetRelatorio(relatorioDto.Id);
            relatorioBase.SetComandoConfiguracaoGeral();

            DataSet retorno = new DataSet();
            // Turning off constraint enforcement lets each command's result be added to the shared
            // DataSet without relation or key checks between the tables.
            retorno.EnforceConstraints = false;

            #region Configuração dos parametros
            foreach (ParametroRelatorio parametroSalvo in relatorioBase.ListaParametrosRelatorio)
            {
                // System parameters take their values from the logged-in context or the request,
                // while all other parameters are matched by IdParametro against the values sent by
                // the client.
                if (parametroSalvo.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema)
                {

                    switch (parametroSalvo.ParametroSistema)
                    {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            parametroSalvo.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;
                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            parametroSalvo.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;
                        // The company selection arrives from the request and is forced to a single
                        // string value before the SQL is built.
                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            foreach (ParametroRelatorio parametroPassado in relatorioDto.ListaParametrosRelatorio)
                            {
                                if (parametroSalvo.IdParametro == parametroPassado.IdParametro)
                                {
                                    parametroSalvo.Valor = parametroPassado.Valor;
                                    parametroSalvo.FlagValorUnico = true;
                                    parametroSalvo.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;
                    }
                }
                else
                {


                    foreach (ParametroRelatorio parametroPassado in relatorioDto.ListaParametrosRelatorio)
                    {
                        if (parametroSalvo.IdParametro == parametroPassado.IdParametro)
                        {
                            // A selectable parameter the user left unchecked gets a null value and
                            // list, so it is sent to the SQL processor without a value instead of
                            // with the one the client sent.
                            parametroSalvo.Valor = (parametroSalvo.Selecionavel() && !parametroPassado.FlagSelecionado) ? null : parametroPassado.Valor;
                            parametroSalvo.ListaValores = (parametroSalvo.Selecionavel() && !parametroPassado.FlagSelecionado) ? null : parametroPassado.ListaValores;
                        }
                    }
                }

                    

            }

            //Para cada comando associado ao relatório montar e executar o sql
            foreach (ComandoRelatorio comandoRelatorio in relatorioBase.ListaComandosRelatorio)
            {

                //Obtem o sql formatado e com os comandos filtro e parametros para a execução
                ProcessadorRelatorioSql processadorSql = new ProcessadorRelatorioSql(relatorioBase.ListaRegrasRelatorio, relatorioBase.ListaParametrosRelatorio, comandoRelatorio.Comando);
                // The processor builds the final SQL from the command text using the report's
                // rules and the parameter values filled in above, so the parameter loop must
                // finish first.
                string sqlSelect = processadorSql.Analisar();

                //executa o sql para obter o dataset
                ExecutorConsultaSimples repoConsulta = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);

                // Every command writes into the same DataSet, so a report with N commands gives
                // the screen N tables, indexed in command order.
                repoConsulta.ExecutarDataSet(sqlSelect, comandoRelatorio.Id, null, retorno);
            }

            #endregion



            Random rnd = new Random();
            // The id is a number from 0 to 98999 turned into a string; it ties this page to its
            // Session entries "ds"+id and "grid"+id.
            string idSession = Convert.ToString(rnd.Next(99999));

            ViewBag.IdSessionGrid = idSession;
            Session["ds" + idSession] = retorno;


            Dictionary<int, string> comboTabelas = new Dictionary<int, string>();

            int iter = 0;

            // Carregar as tabelas para combo
            foreach (DataTable tabela in retorno.Tables)
            {
                // The combo key is the table's index in the DataSet, which AlterarTabela later
                // receives as its tabela argument.
                comboTabelas.Add(iter, tabela.TableName);
                iter++;
            }

            ViewBag.Tabelas = comboTabelas;

            // Pesquisar quais cubos existem para esta tabela
            Dictionary<int, string> listaCubos = repoRelatorio.GetListaGridsLayout(relatorioDto.Id, idLayout, 
                retorno.Tables[0].TableName, dinamico, ETipoVisualizacaoRelatorio.Grid);

            // Carregar o último cubo
            if (listaCubos.Count > 0)
            {
                // When saved layouts exist for the first table, the first entry returned by the
                // repository is the one loaded.
                GridRelatorio cubo = repoRelatorio.GetGrid(listaCubos.First().Key);

                // New fields are numbered after the saved ones; with 3 saved fields, the first new
                // column gets Ordem 3.
                iter = cubo.ListaCamposRelatorio.Count;

                List<CampoRelatorio> listaGrid = new List<CampoRelatorio>();
                List<CampoRelatorio> listaMapeadaGrid = new List<CampoRelatorio>();

                listaGrid.AddRange(cubo.ListaCamposRelatorio);

                // Columns not yet in the saved layout are added hidden in the filter area with a
                // Sum summary. For saved fields A, B, C and columns A, C, D, D is added with Ordem
                // 3 and IdCampo "D3".
                foreach (DataColumn coluna in retorno.Tables[0].Columns)
                {
                    if (!(listaGrid.Exists(x => x.Name.Equals(coluna.ColumnName))))
                    {
                        // adicionar os que não existem no campo
                        CampoRelatorio novoCampo = new CampoRelatorio();
                        novoCampo.Name = coluna.ColumnName;
                        novoCampo.Ordem = iter;
                        novoCampo.Visible = false;
                        novoCampo.Caption = coluna.Caption;
                        novoCampo.IdCampo = coluna.ColumnName + iter.ToString();
                        novoCampo.PivotArea = PivotArea.FilterArea;
                        novoCampo.PivotSummaryDisplayType = PivotSummaryDisplayType.Default;
                        novoCampo.PivotSummaryType = PivotSummaryType.Sum;
                        novoCampo.FormatString = "";
                        novoCampo.FormatType = FormatType.None;
                        listaGrid.Add(novoCampo);
                        iter++;
                    }
                }

                // remover aquelas que não correspondem ao campo
                foreach (CampoRelatorio campoRelatorio in listaGrid)
                {
                    // Only fields whose Name matches a current column are kept. In the example
                    // above B is dropped, leaving A, C, D.
                    if (retorno.Tables[0].Columns.Cast<DataColumn>().Any(c => c.ColumnName == campoRelatorio.Name))
                    {
                        listaMapeadaGrid.Add(campoRelatorio);
                    }
                }

                cubo.AddCampo(listaMapeadaGrid);
                // This layout object is what GetCamposCubo returns later for the same
                // idSessionGrid.
                Session["grid" + idSession] = cubo;

                ViewBag.camposRelatorio = JsonConvert.SerializeObject(listaMapeadaGrid);
                // The saved State is passed to the view so the grid can restore the stored
                // arrangement.
                ViewBag.estadoGrid = cubo.State;
            }
            else
            {

                // With no saved layout, every column becomes a hidden filter-area field numbered
                // from 0. Columns X and Y give IdCampo "X0" and "Y1".
                List<CampoRelatorio> listaGrid = new List<CampoRelatorio>();

                iter = 0;
                // Carregar a tabela
                foreach (DataColumn coluna in retorno.Tables[0].Columns)
                {
                    CampoRelatorio novoCampo = new CampoRelatorio();
                    novoCampo.Name = coluna.ColumnName;
                    novoCampo.Ordem = iter;
                    novoCampo.Visible = false;
                    novoCampo.Caption = coluna.Caption;
                    novoCampo.IdCampo = coluna.ColumnName + iter.ToString();
                    novoCampo.PivotArea = PivotArea.FilterArea;
                    novoCampo.PivotSummaryDisplayType = PivotSummaryDisplayType.Default;
                    novoCampo.PivotSummaryType = PivotSummaryType.Sum;
                    novoCampo.FormatString = "";
                    novoCampo.FormatType = FormatType.None;
                    listaGrid.Add(novoCampo);
                    iter++;
                }


                GridRelatorio cubo = new GridRelatorio();
                // Sequence 0 with the title "Padrão" marks this as the default layout that has not
                // been saved yet.
                cubo.IdSequencia = 0;
                cubo.IdLayout = idLayout;
                cubo.IdRelatorio = relatorioDto.Id;
                cubo.TipoRelatorio = dinamico ? ETipoRelatorioCubo.Dinamico : ETipoRelatorioCubo.Sistema;
                cubo.Titulo = "Padrão";


                cubo.AddCampo(listaGrid);
                Session["grid" + idSession] = cubo;

                ViewBag.camposRelatorio = JsonConvert.SerializeObject(listaGrid);
                ViewBag.estadoGrid = null;

                // Adding the default entry keeps listaCubos non-empty, so First() below always has
                // an element.
                listaCubos.Add(0, "Padrão");
            }


            // Carregar os cubos
            ViewBag.ListaCubosLayout = listaCubos;


            // Carregar o cubo do momento
            ViewBag.CuboSelecionado = listaCubos.First().Key;


            ViewBag.IdRelatorio = relatorioDto.Id;
            ViewBag.IdLayout = idLayout;
            ViewBag.Dinamico = dinamico;
            ViewBag.TabelaSelecionada = 0;
            // Only the first table is serialized for the initial page; other tables are fetched
            // through AlterarTabela.
            ViewBag.dadosRelatorio = ConvertToJson(retorno.Tables[0]);

            DataTable tableRelatorio = retorno.Tables[0];

            return View("GeraGrid", tableRelatorio);
        }

        /// <summary>
        /// Reads table number tabela from the DataSet that GeraGrid stored under
        /// "ds"+idSessionGrid. It returns that table's data, a field list, and the layouts saved
        /// for it.
        /// </summary>
        public JsonResult AlterarTabela(int tabela, string idSessionGrid,
                  string idRelatorio, string idLayout, bool dinamico)
        {
            string dados = ConvertToJson(((DataSet)Session["ds" + idSessionGrid]).Tables[tabela]);

            DataSet relatorio = (DataSet)Session["ds" + idSessionGrid];

            List<CampoRelatorio> listaGrid = new List<CampoRelatorio>();

            // The field list here is always rebuilt from the columns alone, numbered from 0, and
            // is not merged with a saved layout as GeraGrid does.
            int iter = 0;
           
            //Buscar os cubos desta tabela no relatorio e layout selecionado
            string cuboSelecionado;
            List<Object> cubos = new List<Object>();
            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            Dictionary<int, string> listaCubos = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout, 
                relatorio.Tables[tabela].TableName, dinamico, 
                ETipoVisualizacaoRelatorio.Grid);

            // Carregar o último cubo
            if (listaCubos.Count > 0)
            {
                GridRelatorio cubo = repoRelatorio.GetGrid(listaCubos.First().Key);

                // Cubo existente
                cuboSelecionado = cubo.State;

                foreach (KeyValuePair<int, string> cuboItem in listaCubos)
                {
                    cubos.Add(new { Key = cuboItem.Key, Value = cuboItem.Value });
                }
            }
            else // Cubo não existente
            {
                // With no saved layout the client still gets one "Padrão" entry with key 0 and a
                // null state.
                cubos.Add(new { Key = 0, Value = "Padrão" });
                cuboSelecionado = null;
            }

            // Carregar a tabela
            foreach (DataColumn coluna in relatorio.Tables[tabela].Columns)
            {
                CampoRelatorio novoCampo = new CampoRelatorio();
                novoCampo.Name = coluna.ColumnName;
                novoCampo.Ordem = iter;
                novoCampo.Visible = false;
                novoCampo.Caption = coluna.Caption;
                novoCampo.IdCampo = coluna.ColumnName + iter.ToString();
                novoCampo.PivotArea = PivotArea.FilterArea;
                novoCampo.PivotSummaryDisplayType = PivotSummaryDisplayType.Default;
                novoCampo.PivotSummaryType = PivotSummaryType.Sum;
                novoCampo.FormatString = "";
                novoCampo.FormatType = FormatType.None;
                listaGrid.Add(novoCampo);
                iter++;
            }


            // Unlike GeraGrid, this does not replace the "grid" Session entry, so GetCamposCubo
            // keeps returning the fields built for the first table.
            var headers = new
            {
                listaGrid = listaGrid,
                dados = dados,
                cuboSelecionado = cuboSelecionado,
                listaCubos = cubos
            };



            return Json(headers, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads one saved layout by its sequence id and returns only its State string for the
        /// client to apply.
        /// </summary>
        public JsonResult AlterarCubo(int idCubo, string idSessionGrid, bool dinamico)
        {
            ViewBag.IdSessionGrid = idSessionGrid;
            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            GridRelatorio cubo = repoRelatorio.GetGrid(idCubo);

            string estado = cubo.State;

            var headers = new
            {
                estado = estado
            };

            return Json(headers, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Salva o estado de relatorio atual
        /// </summary>
        [System.Web.Mvc.HttpPost]
        public JsonResult SaveGridLayout(string idSessionGrid, string idRelatorio, 
            string idLayout, int idSequencia, string titulo, string tabela, bool dinamico, string estado)
        {

            // The existing record for idSequencia is loaded and then all its identifying fields
            // and state are overwritten before saving.
            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            GridRelatorio cubo = repoRelatorio.GetGrid(idSequencia);

            List<object> cubos = new List<object>();
            // Here tabela is a table name, not an index, so the DataSet lookup is by name.
            DataSet relatorio = (DataSet)Session["ds" + idSessionGrid];

            cubo.IdSequencia = idSequencia;
            cubo.IdLayout = idLayout;
            cubo.IdRelatorio = idRelatorio;
            cubo.Titulo = titulo;
            cubo.Tabela = tabela;
            cubo.TipoRelatorio = dinamico ? ETipoRelatorioCubo.Dinamico : ETipoRelatorioCubo.Sistema;
            cubo.TipoVisualizacao = ETipoVisualizacaoRelatorio.Grid;
            cubo.State = estado;


            // The value SaveGrid returns is sent back to the client as IdCuboSalvo.
            int resultado = repoRelatorio.SaveGrid(cubo);

            // The layout list is read again after saving so the client's combo includes the new or
            // renamed entry.
            Dictionary<int, string> listaCubos = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout,
                 relatorio.Tables[tabela].TableName, dinamico, ETipoVisualizacaoRelatorio.Grid);

            if (listaCubos.Count > 0)
            {
                foreach (KeyValuePair<int, string> cuboItem in listaCubos)
                {
                    cubos.Add(new { Key = cuboItem.Key, Value = cuboItem.Value });
                }
            }


            // The response always reports success with the same message; no branch here sets
            // Result to false.
            var headers = new
            {
                Result = true,
                Mensagem = "Cubo salvo com sucesso",
                IdCuboSalvo = Convert.ToString(resultado),
                Cubos = cubos
            };

            return Json(headers, JsonRequestBehavior.AllowGet);
        }


        [System.Web.Mvc.HttpPost]
        public JsonResult ExcluirGridLayout(string idSessionGrid, string idRelatorio,
            string idLayout, int idSequencia, string tabela, bool dinamico)
        {

            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            // After the delete, the layout list for the table is read again so the client can
            // refresh its combo.
            repoRelatorio.ExcluirGrid(idSequencia);
            GridRelatorio cubo = repoRelatorio.GetGrid(idSequencia);

            List<object> cubos = new List<object>();
            DataSet relatorio = (DataSet)Session["ds" + idSessionGrid];


            Dictionary<int, string> listaCubos = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout,
                 relatorio.Tables[tabela].TableName, dinamico, ETipoVisualizacaoRelatorio.Grid);

            if (listaCubos.Count > 0)
            {
                foreach (KeyValuePair<int, string> cuboItem in listaCubos)
                {
                    cubos.Add(new { Key = cuboItem.Key, Value = cuboItem.Value });
                }
            }
            else { 
                // When the last layout of a table is deleted, the default "Padrão" entry with key
                // 0 is returned so the combo is never empty.
                cubos.Add(new { Key = 0, Value = "Padrão" });
            }

            var headers = new
            {
                Result = true,
                Cubos = cubos
            };

            return Json(headers, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// Lists the layouts for a table by name without touching Session, falling back to the
        /// single default entry with key 0.
        /// </summary>
        public JsonResult GetCubosTabela(string tabela, string idRelatorio, string idLayout, bool dinamico)
        {

            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            Dictionary<int, string> listaCubos = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout,
                 tabela, dinamico, ETipoVisualizacaoRelatorio.Grid);

            if (listaCubos.Count==0) listaCubos.Add(0, "Padrão");

            // Pairs are projected to Key/Value objects so the JSON has the same shape as the lists
            // returned by the other actions.
            List<object> cubos = listaCubos.Select(cubo => new { Key = cubo.Key, Value = cubo.Value }).Cast<object>().ToList();

            return Json(cubos, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the fields of the layout that GeraGrid stored under "grid"+idSessionGrid, which
        /// were built for the report's first table.
        /// </summary>
        public JsonResult GetCamposCubo(string idSessionGrid)
        {
            // Pegar o cubo solicitado do relatório
            GridRelatorio cubo = (GridRelatorio)Session["grid" + idSessionGrid];


            return Json(cubo.ListaCamposRelatorio, JsonRequestBehavior.AllowGet);
        }
    }



}
