/*
 * Switches one pivot grid instance to a different cube. It loads the cube definition, picks the
 * matching table from the DataSet already cached in the session, and drops the previous layout
 * state. It then renders the GeraPivotGrid view with that table. Session keys carry the
 * idSessionPivotGrid suffix, so this call reads and resets only that instance's entries, and a
 * DataSet must already be stored under "ds" plus that suffix.
 */
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        public ActionResult AlterarCubo(int idCubo, string idSessionPivotGrid, string idRelatorio, string idLayout, bool dinamico)
        {
            ViewBag.IdSessionPivotGrid = idSessionPivotGrid;

            var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            var cubo = repoRelatorio.GetGrid(idCubo);

            Session["cuboPivotGrid" + idSessionPivotGrid] = cubo;

            // A missing session entry gives null here, and the Tables access below then throws.
            var ds = (DataSet) Session["ds" + idSessionPivotGrid];

            // i stays 0 when no table name equals cubo.Tabela, so the first table is used. With
            // tables "A" and "B" and Tabela "B", i becomes 1. If names repeat, the last match
            // wins.
            int i = 0;

            if (ds.Tables.Count > 0)
            {
                var dcTables = new Dictionary<int, string>();

                int i1 = 0;
                foreach (DataTable t in ds.Tables)
                {
                    if (t.TableName == cubo.Tabela)
                        i = i1;

                    dcTables.Add(i1, t.TableName);

                    i1++;
                }

                ViewBag.Tabelas = dcTables;
            }
            else
            {
                Session["dtPivotGrid" + idSessionPivotGrid] = null;
            }

            ViewBag.DataSet = ds.Tables[i];

            Session["dtPivotGrid" + idSessionPivotGrid] = ds.Tables[i];
            // Resetting the saved settings and the data, column, filter, row and hidden-field
            // lists removes the previous cube's layout from this instance.
            Session["pivotGridSettings" + idSessionPivotGrid] = null;
            Session["lDataArea" + idSessionPivotGrid] = null;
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

            Session["cuboPivotGrid" + idSessionPivotGrid] = cubo;

            // The selected table's name narrows the cubes listed for this report and layout.
            var dictGrids = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout, ds.Tables[i].TableName, dinamico, ETipoVisualizacaoRelatorio.PivotGrid);
            var dtDataSource = ((DataSet)Session["ds" + idSessionPivotGrid]).Tables[i];

            ViewBag.ListaCubosLayout = dictGrids;
            string listaCubosLayoutJson = string.Empty;
            // Joins entries as "key;value" separated by "|". For example, {1:"Vendas", 2:"Custos"}
            // gives "1;Vendas|2;Custos", and an empty dictionary leaves an empty string.
            foreach (KeyValuePair<int, string> pair in dictGrids)
            {
                if (listaCubosLayoutJson == string.Empty)
                    listaCubosLayoutJson = pair.Key + ";" + pair.Value;
                else
                    listaCubosLayoutJson += "|" + pair.Key + ";" + pair.Value;
            }

            ViewBag.ListaCubosLayoutJson = listaCubosLayoutJson;

            ViewBag.CuboSelecionado = idCubo;
            ViewBag.TabelaSelecionada = i;
            ViewBag.Modelo = (GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid];
            // The total-tree setting is cast to int for the view.
            ViewBag.TotalSelecionado = (int)(Session["cuboPivotGrid" + idSessionPivotGrid] as GridRelatorio).ConfiguracaoPivotGrid.VisualizarTotalTree;

            return View("GeraPivotGrid", dtDataSource);
        }
    }
}
