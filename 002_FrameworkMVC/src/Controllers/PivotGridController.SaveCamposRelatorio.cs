/*
 * Rebuilds a report's field list from the pivot grid's current layout and renders the pivot view
 * again. The field list arrives as JSON. Each field gets its area, position and visibility from a
 * PivotGridHelper built for the same session suffix, and the GridRelatorio cached in session is
 * overwritten with the result. The action then picks the DataSet table that matches the grid's
 * table and clears the cached layout entries for that suffix. Finally it loads the saved layouts
 * from the repository and returns the "GeraPivotGrid" view over that table. Earlier requests must
 * already have stored "cuboPivotGrid" and "ds" session entries under the same suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DevExpress.Utils;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPivotGrid;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using System.Data;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        public ActionResult SaveCamposRelatorio(int idCubo, string idSessionPivotGrid, string idRelatorio,
            string idLayout, bool dinamico, string camposRelatorio)
        {
            var ph = new PivotGridHelper(idSessionPivotGrid, dinamico);

            // The areas are concatenated in data, column, filter, row order, so a name found in
            // more than one area resolves to the first match in that order.
            var gridFields = new List<PivotGridField>();
            gridFields.AddRange(ph.lDataArea);
            gridFields.AddRange(ph.lColumnArea);
            gridFields.AddRange(ph.lFilterArea);
            gridFields.AddRange(ph.lRowArea);

            var oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var camposDeserializado = (List<CampoRelatorio>) oSerializer.Deserialize(camposRelatorio, typeof (List<CampoRelatorio>));

            var grid = (GridRelatorio) Session["cuboPivotGrid" + idSessionPivotGrid];
            var camposRelatorioTemp = new List<CampoRelatorio>();
            foreach (var item in camposDeserializado)
            {
                var nomePropriedade = item.NomePropriedade;
                // A field is visible unless its name appears in the helper's hidden list.
                item.Visible = !ph.lHiddenFields.Any(field => field.FieldName.Equals(nomePropriedade));
                // A field found in no area keeps its posted PivotArea and gets Ordem 0. A field at
                // index 2 of the column area gets that area and Ordem 2.
                item.PivotArea = !gridFields.Any(field => field.FieldName.Equals(nomePropriedade)) ? item.PivotArea : gridFields.First(field => field.FieldName.Equals(nomePropriedade)).Area;
                item.Ordem = !gridFields.Any(field => field.FieldName.Equals(nomePropriedade)) ? 0 : gridFields.First(field => field.FieldName.Equals(nomePropriedade)).AreaIndex;
                camposRelatorioTemp.Add(item);
            }

            // Clearing first makes AddCampo replace the field list rather than append duplicates.
            grid.ListaCamposRelatorio.Clear();

            grid.AddCampo(camposRelatorioTemp);
            Session["cuboPivotGrid" + idSessionPivotGrid] = grid;
            
            ViewBag.IdSessionPivotGrid = idSessionPivotGrid;
            
            var ds = (DataSet)Session["ds" + idSessionPivotGrid];
            var id = 0;
            if (ds.Tables.Count > 0)
            {
                var tabelas = new Dictionary<int, string>();
                var i = 0;
                // id ends as the index of the last table named grid.Tabela. It stays 0 if no table
                // matches, so the first table is used.
                foreach (DataTable dt in ds.Tables)
                {
                    if (dt.TableName == grid.Tabela)
                        id = i;

                    tabelas.Add(i, dt.TableName);
                    i++;
                }

                ViewBag.Tabelas = tabelas;
            }
            else
            {
                // With no tables, only the cached table is cleared and an empty result returned,
                // so the layout resets below are skipped.
                Session["dtPivotGrid" + ViewBag.IdSessionPivotGrid] = null;
                return new EmptyResult();
            }

            // Only reached when the DataSet holds at least one table.
            ViewBag.DataSet = ds.Tables[id];
            Session["dtPivotGrid" + idSessionPivotGrid] =
                ((DataSet)Session["ds" + idSessionPivotGrid]).Tables[id];

            // IsReloadLayout, idRelatorio and idLayout are stored without the suffix, so they are
            // shared across every grid in the session.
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

            var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);

            var listaGridsLayout = repoRelatorio.GetListaGridsLayout(idRelatorio, idLayout,
                    ds.Tables[id].TableName, dinamico, ETipoVisualizacaoRelatorio.PivotGrid);
            var dt2 = ((DataSet) Session["ds" + idSessionPivotGrid]).Tables[id];

            ViewBag.ListaCubosLayout = listaGridsLayout;

            var listaCubosLayout = string.Empty;
            foreach (var item in listaGridsLayout)
            {
                // Joins entries as "key;value" separated by "|". For example, {1:"A"} and {2:"B"}
                // give "1;A|2;B". An empty list leaves an empty string.
                listaCubosLayout = listaCubosLayout == string.Empty
                    ? item.Key + ";" + item.Value
                    : listaCubosLayout + "|" + item.Key + ";" + item.Value;
            }

            ViewBag.ListaCubosLayoutJson = listaCubosLayout;

            ViewBag.CuboSelecionado = idCubo;
            ViewBag.TabelaSelecionada = id;
            ViewBag.Modelo = (GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid];
            // VisualizarTotalTree is cast to int before it goes to the view.
            ViewBag.TotalSelecionado = (int)((GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid]).ConfiguracaoPivotGrid.VisualizarTotalTree;

            return View("GeraPivotGrid", dt2);
        }
    }
}
