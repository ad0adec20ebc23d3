/*
 * Builds a pivot-grid report page from a stored report definition. It fills the report's
 * parameters from the logged-in company and user or from the posted values, then runs every report
 * command into one shared DataSet. The results and a field layout are stored in session under a
 * random suffix. The layout is a saved grid when the repository returns one; otherwise a default
 * grid is built from the first table's columns. The view receives the first table, plus ViewBag
 * entries naming the session suffix, the tables, the layouts and the selected layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using DevExpress.Web.Mvc.UI;

using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Classes.Relatorio.Services;
using DevExpress.Data.PivotGrid;
using DevExpress.XtraPivotGrid;
using DevExpress.Utils;
using Utils;

namespace FrameworkMVC.Controllers {
    public partial class PivotGridController : BaseController {

        [HttpPost]
        public ActionResult GeraPivotGrid(RelatorioDto relatorioDto, string idLayout, bool dinamico) {
            RepoRelatorio repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
            RelatorioBase relatorio = repoRelatorio.GetRelatorio(relatorioDto.Id);
            relatorio.SetComandoConfiguracaoGeral();
            DataSet ds;
            ds = new DataSet();
            // Constraint checking is turned off, so result sets from several commands can be
            // loaded into the same DataSet without constraint rules being checked.
            ds.EnforceConstraints = false;
            foreach (ParametroRelatorio parametroRelatorio in relatorio.ListaParametrosRelatorio) {
                // System parameters take their values from the current session context rather than
                // the posted form. The exception is SelecaoEmpresas, which copies the posted value
                // and forces it to a single string value.
                if (parametroRelatorio.TipoParametro == ParametroRelatorio.TipoParametroEnum.Sistema) {
                    switch (parametroRelatorio.ParametroSistema) {
                        case ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada:
                            parametroRelatorio.Valor = ConfigurationApplication.EmpresaAtual.IdEmpresa;
                            break;
                        case ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado:
                            parametroRelatorio.Valor = ConfigurationApplication.UsuarioAtual.IdUsuario;
                            break;
                        case ParametroRelatorio.ParametroSistemaEnum.SelecaoEmpresas:
                            // Posted parameters are matched by IdParametro. If several posted
                            // entries match, the last one wins; if none match, the value loaded
                            // with the report stays.
                            foreach (ParametroRelatorio parametro in relatorioDto.ListaParametrosRelatorio) {
                                if (parametroRelatorio.IdParametro == parametro.IdParametro) {
                                    parametroRelatorio.Valor = parametro.Valor;
                                    parametroRelatorio.FlagValorUnico = true;
                                    parametroRelatorio.TipoCampo = ParametroRelatorio.TipoCampoEnum.String;
                                }
                            }
                            break;
                    }
                } else {
                    foreach (ParametroRelatorio parametro in relatorioDto.ListaParametrosRelatorio) {
                        if (parametroRelatorio.IdParametro == parametro.IdParametro) {
                            // A selectable parameter the user left unticked gets null for both
                            // Valor and ListaValores; any other matching parameter copies the
                            // posted values.
                            parametroRelatorio.Valor = parametroRelatorio.Selecionavel() && parametro.FlagSelecionado == false ? null : parametro.Valor;
                            parametroRelatorio.ListaValores = parametroRelatorio.Selecionavel() && parametro.FlagSelecionado == false ? null : parametro.ListaValores;
                        }
                    }
                }
            }
            // Parameters must be filled before this loop, because each command's SQL is built from
            // the report rules and the current parameter values. Each command's results go into
            // the shared ds, together with the command's Id.
            foreach (ComandoRelatorio comandoRelatorio in relatorio.ListaComandosRelatorio) {

                var processadorRelatorioSql = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio, relatorio.ListaParametrosRelatorio, comandoRelatorio.Comando);
                var sql = processadorRelatorioSql.Analisar();

                var executorConsultaSimples = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);
                executorConsultaSimples.ExecutarDataSet(sql, comandoRelatorio.Id, null, ds);
            }

            // The number falls between 0 and 99998 and becomes the suffix for this render's
            // session keys. For example, id "4217" gives "ds4217", "dtPivotGrid4217" and
            // "cuboPivotGrid4217".
            Random rnd = new Random();
            string id = Convert.ToString(rnd.Next(99999));
            ViewBag.IdSessionPivotGrid = id;


            Session["ds" + ViewBag.IdSessionPivotGrid] = ds;
            if (ds.Tables.Count > 0) {


                Session["dtPivotGrid" + ViewBag.IdSessionPivotGrid] = ds.Tables[0];

                // Maps each table's position to its name, so two result tables A and B give {0:
                // "A", 1: "B"}.
                Dictionary<int, String> tabelas = new Dictionary<int, String>();
                int i = 0;
                foreach (DataTable dataTable in ds.Tables) {
                    tabelas.Add(i, dataTable.TableName);
                    i++;
                }
                ViewBag.Tabelas = tabelas;
            } else {
                // When no command produced a table, an empty DataTable is added so that every
                // later use of ds.Tables[0] still has a table to read.
                Session["dtPivotGrid" + ViewBag.IdSessionPivotGrid] = null;
                ds.Tables.Add(new DataTable());
                ViewBag.Tabelas = new Dictionary<int, String>();
            }

            ViewBag.DataSet = ds.Tables[0];

            // Keys are grid ids for the chosen layout and the first table's name; the first entry
            // is the one loaded.
            Dictionary<int, string> mapTable =
                repoRelatorio.GetListaGridsLayout(relatorioDto.Id, idLayout, ds.Tables[0].TableName, dinamico, ETipoVisualizacaoRelatorio.PivotGrid);
            if (mapTable.Count > 0) {

                GridRelatorio gridRelatorio = repoRelatorio.GetGrid(mapTable.First().Key);

                // Numbering for new fields continues after the saved ones. With 5 saved fields,
                // the first unmatched column gets Ordem 5 and IdCampo "Name5".
                int ordem = gridRelatorio.ListaCamposRelatorio.Count;
                var camposRelatorio = new List<CampoRelatorio>();
                var camposNovos = new List<CampoRelatorio>();
                camposRelatorio.AddRange(gridRelatorio.ListaCamposRelatorio);
                foreach (DataColumn dataColumn in ds.Tables[0].Columns) {
                    // Column names are compared case-insensitively. Columns without a saved field
                    // are added hidden, in the filter area, summed, and with no format.
                    if (!camposRelatorio.Exists(x => x.Name.ToLower() == dataColumn.ColumnName.ToLower())) {
                        CampoRelatorio novoCampo = new CampoRelatorio();
                        novoCampo.Name = dataColumn.ColumnName;
                        novoCampo.Ordem = ordem;
                        novoCampo.Visible = false;
                        novoCampo.Caption = dataColumn.Caption;
                        novoCampo.IdCampo = dataColumn.ColumnName + ordem;
                        novoCampo.PivotArea = PivotArea.FilterArea;
                        novoCampo.PivotSummaryDisplayType = PivotSummaryDisplayType.Default;
                        novoCampo.PivotSummaryType = PivotSummaryType.Sum;
                        novoCampo.FormatString = "";
                        novoCampo.FormatType = FormatType.None;
                        camposRelatorio.Add(novoCampo);
                        ordem++;
                    }
                }

                // This second pass drops saved fields whose column is missing from the current
                // result. It keeps the order: saved fields first, then the new ones.
                foreach (CampoRelatorio campoRelatorio in camposRelatorio) {
                    bool tem = ds.Tables[0].Columns.Cast<DataColumn>().Any(x => x.ColumnName.ToLower() == campoRelatorio.Name.ToLower());
                    if (tem) {
                        camposNovos.Add(campoRelatorio);
                    }
                }

                gridRelatorio.AddCampo(camposNovos);
                Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] = gridRelatorio;
            } else {
                // Without a saved layout, every column of the first table becomes a hidden
                // filter-area field, numbered from 0.
                List<CampoRelatorio> listaCampos = new List<CampoRelatorio>();
                int ordem = 0;
                foreach (DataColumn dataColumn in ds.Tables[0].Columns) {
                    CampoRelatorio novoCampo = new CampoRelatorio();
                    novoCampo.Name = dataColumn.ColumnName;
                    novoCampo.Ordem = ordem;
                    novoCampo.Visible = false;
                    novoCampo.Caption = dataColumn.Caption;
                    novoCampo.IdCampo = dataColumn.ColumnName + ordem;
                    novoCampo.PivotArea = PivotArea.FilterArea;
                    novoCampo.PivotSummaryDisplayType = PivotSummaryDisplayType.Default;
                    novoCampo.PivotSummaryType = PivotSummaryType.Sum;
                    novoCampo.FormatString = "";
                    novoCampo.FormatType = FormatType.None;
                    listaCampos.Add(novoCampo);
                    ordem++;
                }

                // The default grid is not loaded from the repository; it is built in memory for
                // this report, layout and type.
                var gridRelatorio = new GridRelatorio();
                gridRelatorio.IdSequencia = 0;
                gridRelatorio.IdLayout = idLayout;
                gridRelatorio.IdRelatorio = relatorioDto.Id;
                gridRelatorio.TipoRelatorio = dinamico ? ETipoRelatorioCubo.Dinamico : ETipoRelatorioCubo.Sistema;
                gridRelatorio.Titulo = "Padrão";
                gridRelatorio.TipoVisualizacao = ETipoVisualizacaoRelatorio.PivotGrid;
                gridRelatorio.AddCampo(listaCampos);

                // Entry 0 "Padrão" is added so that the layout list and the selected key below
                // match the default grid.
                mapTable.Add(0, "Padrão");
                Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] = gridRelatorio;
            }
            
            ViewBag.ListaCubosLayout = mapTable;
            // Both branches leave mapTable with at least one entry, so First() has an element to
            // return.
            ViewBag.CuboSelecionado = mapTable.First().Key;
            ViewBag.Modelo = (GridRelatorio)Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid];
            ViewBag.IdRelatorio = relatorioDto.Id;
            ViewBag.IdLayout = idLayout;
            ViewBag.Dinamico = dinamico;
            ViewBag.TabelaSelecionada = 0;
            DataTable dtPv = ds.Tables[0];
            // These keys have no random suffix, so each render overwrites the report and layout
            // ids kept from earlier renders.
            Session["idRelatorio"] = relatorioDto.Id;
            Session["idLayout"] = idLayout;
            // Reads the tree-total setting from the grid just stored in session, whichever branch
            // built it.
            ViewBag.TotalSelecionado = (Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] as GridRelatorio).ConfiguracaoPivotGrid.VisualizarTotalTree;
            return View("GeraPivotGrid", dtPv);
        }

    }
}
