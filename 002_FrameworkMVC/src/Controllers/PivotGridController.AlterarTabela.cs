/*
 * Switches a pivot grid to another table of the DataSet kept in session under idSessionPivotGrid
 * and builds the field configuration (GridRelatorio) that the GeraPivotGrid view renders. Saved
 * layout state for that session id is cleared first. Saved grids for the report, layout and table
 * name are then looked up. When one exists, the first is loaded and the table's extra columns are
 * added as hidden filter fields; otherwise a default grid is built from every column. The
 * resulting grid is stored in session under "cuboPivotGrid" plus the id, and the view reads it
 * from there.
 */
using DevExpress.Data;
using DevExpress.Data.PivotGrid;
using DevExpress.XtraPivotGrid;
using DevExpress.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Repositorio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        /// <summary>
        /// Requires Session["ds" + idSessionPivotGrid] to hold a DataSet in which tabela is a valid
        /// table index; otherwise the lookup on the next lines throws.
        /// </summary>
        public ActionResult AlterarTabela(int tabela, string idSessionPivotGrid, string idRelatorio, string idLayout, Boolean dinamico)
        {
            ViewBag.IdSessionPivotGrid = idSessionPivotGrid;
            Session["dtPivotGrid" + idSessionPivotGrid] = ((DataSet)Session["ds" + idSessionPivotGrid]).Tables[tabela];
            // Dropping the stored settings and area lists keeps the new table from opening with
            // the previous table's field arrangement.
            Session["pivotGridSettings" + idSessionPivotGrid] = null;
            Session["lDataArea" + idSessionPivotGrid] = null;
            Session["lColumnArea" + idSessionPivotGrid] = null;
            Session["lFilterArea" + idSessionPivotGrid] = null;
            Session["lRowArea" + idSessionPivotGrid] = null;
            Session["lHiddenFields" + idSessionPivotGrid] = null;
            // This key and the idRelatorio and idLayout keys below carry no session id suffix, so
            // they are shared by every pivot grid in the same user session.
            Session["IsReloadLayout"] = true;

            ViewBag.IdRelatorio = idRelatorio;
            ViewBag.IdLayout = idLayout;
            ViewBag.Dinamico = dinamico;
            Session["idRelatorio"] = idRelatorio;
            Session["idLayout"] = idLayout;

            DataSet ds = (DataSet)Session["ds" + idSessionPivotGrid];
            ViewBag.DataSet = ds.Tables[tabela];

            if (ds.Tables.Count > 0)
            {
                Dictionary<int, string> dicTabelas = new Dictionary<int, string>();

                // Keys are the table positions 0, 1, 2…, the same index the tabela parameter uses,
                // so the view can send a key back as tabela.
                int x = 0;
                foreach (DataTable dt in ds.Tables)
                {
                    dicTabelas.Add(x, dt.TableName);
                    x++;
                }

                ViewBag.Tabelas = dicTabelas;
            }
            else
                Session["dtPivotGrid" + ViewBag.IdSessionPivotGrid] = null;

            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // Saved grids are matched by report, layout, table name and pivot-grid view type; each
            // entry maps a grid id to a title.
            Dictionary<int, String> dicCubos = repo.GetListaGridsLayout(idRelatorio, idLayout, ds.Tables[tabela].TableName, dinamico, ETipoVisualizacaoRelatorio.PivotGrid);

            if (dicCubos.Count > 0)
            {
                // Only the first saved grid is loaded, and it is also the one reported as selected
                // at the end.
                GridRelatorio grid = repo.GetGrid(dicCubos.First().Key);
                // Numbering for added fields continues after the saved ones; with 3 saved fields,
                // a new column "Valor" gets Ordem 3 and IdCampo "Valor3".
                int x = grid.ListaCamposRelatorio.Count;
                List<CampoRelatorio> lstCamposRelatorio = new List<CampoRelatorio>();
                List<CampoRelatorio> lstTemp = new List<CampoRelatorio>();
                lstCamposRelatorio.AddRange(grid.ListaCamposRelatorio);

                foreach (DataColumn dataColuna in ds.Tables[tabela].Columns)
                {
                    // Name comparison is exact and case-sensitive, so a column differing only in
                    // case is added as a new field.
                    if (!lstCamposRelatorio.Exists(campo => campo.Name == dataColuna.ColumnName))
                    {
                        CampoRelatorio campoRelatorio = new CampoRelatorio();
                        campoRelatorio.Name = dataColuna.ColumnName;
                        campoRelatorio.Ordem = x;
                        campoRelatorio.Visible = false;
                        campoRelatorio.Caption = dataColuna.Caption;
                        campoRelatorio.IdCampo = dataColuna.ColumnName + x.ToString();
                        campoRelatorio.PivotArea = DevExpress.XtraPivotGrid.PivotArea.FilterArea;
                        campoRelatorio.PivotSummaryDisplayType = DevExpress.Data.PivotGrid.PivotSummaryDisplayType.Default;
                        campoRelatorio.PivotSummaryType = DevExpress.Data.PivotGrid.PivotSummaryType.Sum;
                        campoRelatorio.FormatString = "";
                        campoRelatorio.FormatType = DevExpress.Utils.FormatType.None;
                        lstCamposRelatorio.Add(campoRelatorio);
                        x++;
                    }
                }

                // Keeps only fields whose Name matches a column of the current table, so saved
                // fields for columns the table lacks are not passed to AddCampo.
                foreach (CampoRelatorio campoRelatorio in lstCamposRelatorio)
                {
                    Boolean temColuna = ds.Tables[tabela].Columns.Cast<DataColumn>().Any(coluna => campoRelatorio.Name == coluna.ColumnName);

                    if (temColuna)
                    {
                        lstTemp.Add(campoRelatorio);
                    }
                }

                grid.AddCampo(lstTemp);
                Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] = grid;
            }
            else
            {
                // No saved grid exists, so every column becomes a hidden filter-area field with
                // Sum as its summary, numbered from 0.
                List<CampoRelatorio> lstCamposRelatorio = new List<CampoRelatorio>();

                int x = 0;
                foreach (DataColumn dataColuna in ds.Tables[tabela].Columns)
                {
                    CampoRelatorio campoRelatorio = new CampoRelatorio();
                    campoRelatorio.Name = dataColuna.ColumnName;
                    campoRelatorio.Ordem = x;
                    campoRelatorio.Visible = false;
                    campoRelatorio.Caption = dataColuna.Caption;
                    campoRelatorio.IdCampo = dataColuna.ColumnName + x.ToString();
                    campoRelatorio.PivotArea = DevExpress.XtraPivotGrid.PivotArea.FilterArea;
                    campoRelatorio.PivotSummaryDisplayType = DevExpress.Data.PivotGrid.PivotSummaryDisplayType.Default;
                    campoRelatorio.PivotSummaryType = DevExpress.Data.PivotGrid.PivotSummaryType.Sum;
                    campoRelatorio.FormatString = "";
                    campoRelatorio.FormatType = DevExpress.Utils.FormatType.None;
                    lstCamposRelatorio.Add(campoRelatorio);
                    x++;
                }

                GridRelatorio grid = new GridRelatorio();
                // IdSequencia 0 matches the key 0 added to dicCubos below, so the selected grid
                // refers to this default grid.
                grid.IdSequencia = 0;
                grid.IdLayout = idLayout;
                grid.IdRelatorio = idRelatorio;
                grid.TipoRelatorio = dinamico ? ETipoRelatorioCubo.Dinamico : ETipoRelatorioCubo.Sistema;
                grid.Titulo = "Padrão";
                grid.TipoVisualizacao = ETipoVisualizacaoRelatorio.PivotGrid;
                grid.AddCampo(lstCamposRelatorio);

                dicCubos.Add(0, "Padrão");

                Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] = grid;
            }

            DataTable tabelaGrid = ((DataSet)Session["ds" + idSessionPivotGrid]).Tables[tabela];

            ViewBag.ListaCubosLayout = dicCubos;

            //Transforma a lista de Cubos em uma string.
            string listaCuboJSon = string.Empty;

            // Builds "key;title" pairs joined by "|"; for {5: "A", 7: "B"} the result is
            // "5;A|7;B".
            foreach (KeyValuePair<int, string> planos in dicCubos)
            {
                if (listaCuboJSon == string.Empty)
                    listaCuboJSon = planos.Key + ";" + planos.Value;
                else
                    listaCuboJSon = listaCuboJSon + "|" + planos.Key + ";" + planos.Value;
            }

            ViewBag.ListaCubosLayoutJson = listaCuboJSon;
            ViewBag.CuboSelecionado = dicCubos.First().Key;
            ViewBag.Modelo = (GridRelatorio)Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid];
            // The grid's VisualizarTotalTree setting is passed to the view as its integer value.
            ViewBag.TotalSelecionado = (int)(Session["cuboPivotGrid" + ViewBag.IdSessionPivotGrid] as GridRelatorio).ConfiguracaoPivotGrid.VisualizarTotalTree;
            // The selected DataTable is the view model, and the field configuration travels
            // through ViewBag and the session.
            return View("GeraPivotGrid", tabelaGrid);
        }
    }
}
