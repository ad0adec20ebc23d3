/*
 * Switches where row totals appear in a pivot grid kept in session and re-renders it through the
 * GeraPivotGrid view. The GridRelatorio and DataSet stored under keys suffixed with
 * idSessionPivotGrid are read, the cube gets a fresh ConfiguracaoPivotGrid with the chosen totals
 * location, and the table whose name matches the cube's Tabela is selected. Cached settings and
 * area layouts are cleared and IsReloadLayout is set, then the layout's grid list comes from the
 * repository and goes to the view with that table.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.SqlClient;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Repositorio;
using FrameworkMVC.Controllers;
using FrameworkMVC.Models;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        public ActionResult AlteraVisualizacaoTotal(int idCubo, string idSessionPivotGrid, string idRelatorio, string idLayout, bool dinamico, int tipoVisualizacao)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            
            Session["ApenasTotais"] = true;
            // If no cube is stored under this key, cub is null and SetConfiguracao throws a
            // NullReferenceException.
            GridRelatorio cub = (GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid];
            ConfiguracaoPivotGrid conf = new ConfiguracaoPivotGrid();
            // Values 0, 1 and 2 map to Near, Far and Tree; any other value leaves
            // VisualizarTotalTree as a new ConfiguracaoPivotGrid initializes it.
            switch (tipoVisualizacao)
            {
                case 0:
                        conf.VisualizarTotalTree = DevExpress.XtraPivotGrid.PivotRowTotalsLocation.Near;
                    break;
                case 1:
                        conf.VisualizarTotalTree = DevExpress.XtraPivotGrid.PivotRowTotalsLocation.Far;
                    break;
                case 2:
                        conf.VisualizarTotalTree = DevExpress.XtraPivotGrid.PivotRowTotalsLocation.Tree;
                    break;
            }
            cub.SetConfiguracao(conf);
            Session["cuboPivotGrid" + idSessionPivotGrid] = cub;

            ViewBag.IdSessionPivotGrid = idSessionPivotGrid;
            ds = (DataSet)Session["ds" + idSessionPivotGrid];
            int indiceTabela = 0;
            if (ds.Tables.Count > 0)
            {
                Dictionary<int, string> Tabelas = new Dictionary<int, string>();

                //se tiver tabelas insere a lista de tabelas na view
                int cont = 0;
                foreach (DataTable tab in ds.Tables)
                {
                    // Falls back to index 0 when no name matches, and the last match wins if names
                    // repeat; for tables "A" and "B" with Tabela "B", indiceTabela becomes 1.
                    if (tab.TableName == cub.Tabela) indiceTabela = cont;
                    Tabelas.Add(cont, tab.TableName);
                    cont++;
                }
                ViewBag.Tabelas = Tabelas;

            }
            else
            {
                // ViewBag.IdSessionPivotGrid equals idSessionPivotGrid here, so this clears the
                // cached table for the same session key before returning nothing.
                Session["dtPivotGrid" + ViewBag.IdSessionPivotGrid] = null;
                return new EmptyResult();
            }

            //Recupera o datatable certo para exibir
            ViewBag.DataSet = ds.Tables[indiceTabela];

            //Limpa as variaveis de cache
            Session["dtPivotGrid" + idSessionPivotGrid] = ((System.Data.DataSet)Session["ds" + idSessionPivotGrid]).Tables[indiceTabela];
            
            //Configuracoes
            Session["pivotGridSettings" + idSessionPivotGrid] = null;

            //layout
            Session["lDataArea" + idSessionPivotGrid] = null;
            // Nulling the stored area layouts goes with IsReloadLayout below, so the layout kept
            // for this grid is not carried into the new render.
            Session["lColumnArea" + idSessionPivotGrid] = null;
            Session["lFilterArea" + idSessionPivotGrid] = null;
            Session["lRowArea" + idSessionPivotGrid] = null;
            Session["lHiddenFields" + idSessionPivotGrid] = null;

            Session["IsReloadLayout"] = true;

            ViewBag.IdRelatorio = idRelatorio;
            ViewBag.IdLayout = idLayout;
            ViewBag.Dinamico = dinamico;
            Session["idRelatorio"] = idRelatorio;
            Session["idLayout"] = idLayout;

            //insere os dados correspondentes aos cubos que o relatorio possui na view
            var repoLayout = GetRepoFactory.NewRepoRelatorio(dinamico);

            Dictionary<int, string> dic = repoLayout.GetListaGridsLayout(idRelatorio, idLayout, ds.Tables[indiceTabela].TableName,dinamico ,ETipoVisualizacaoRelatorio.PivotGrid);
            var dt = ((DataSet)Session["ds" + idSessionPivotGrid]).Tables[indiceTabela];

            ViewBag.ListaCubosLayout = dic;

            string listaCubosJson = string.Empty;
            foreach (var item in dic)
            {
                // Builds pipe-separated key;value pairs rather than JSON: {3:"Vendas", 5:"Custos"}
                // gives "3;Vendas|5;Custos", and an empty dictionary gives an empty string.
                if (listaCubosJson == string.Empty)
                    listaCubosJson = item.Key + ";" + item.Value;
                else
                    listaCubosJson = listaCubosJson + "|" + item.Key + ";" + item.Value;
            }

            ViewBag.ListaCubosLayoutJson = listaCubosJson;

            ViewBag.CuboSelecionado = idCubo;
            ViewBag.TabelaSelecionada = indiceTabela;
            ViewBag.Modelo = (GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid];
            // The cube is read back from session, so this is the totals location just set, passed
            // to the view as its enum's integer value.
            ViewBag.TotalSelecionado = (int)((GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid]).ConfiguracaoPivotGrid.VisualizarTotalTree;

            return View("GeraPivotGrid", dt);
        }
    }
}
