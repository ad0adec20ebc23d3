/*
 * Controller actions that save, delete and list pivot-grid layouts ("cubos") of reports.
 * SaveCuboLayout takes the current field placement from a PivotGridHelper built for the session
 * id. It merges that placement into the GridRelatorio held in Session under "cuboPivotGrid" plus
 * that id, then saves the grid through a RepoRelatorio from GetRepoFactory. GetCamposCubo reads
 * the same session entry, so both actions need it stored earlier under that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using DevExpress.Web.ASPxPivotGrid;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Controllers
{
    public partial class PivotGridController : BaseController
    {
        #region Actions

        [System.Web.Mvc.HttpPost]
        public JsonResult SaveCuboLayout(string idSessionPivotGrid, string idRelatorio, string idLayout, int idSequencia, string titulo, string tabela, bool dinamico)
        {
            PivotGridHelper helper = new PivotGridHelper(idSessionPivotGrid, dinamico);
            
            /// Uni as 4 áreas em uma só lista no aux para pegar o área e o index correto para eles
            List<PivotGridField> aux = new List<PivotGridField>();
            aux.AddRange(helper.lDataArea);
            aux.AddRange(helper.lColumnArea);
            aux.AddRange(helper.lFilterArea);
            aux.AddRange(helper.lRowArea);

            ConfirmResult resultado = new ConfirmResult();

            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // The grid must already be in Session under this key; the assignments below change
            // that session object in place, so the new metadata stays on it for later requests.
            GridRelatorio grid = ((GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid]);
            
            grid.IdSequencia = idSequencia;
            grid.IdLayout = idLayout;
            grid.IdRelatorio = idRelatorio;
            grid.Titulo = titulo;
            grid.Tabela = tabela;
            grid.TipoRelatorio = (dinamico ? ETipoRelatorioCubo.Dinamico : ETipoRelatorioCubo.Sistema);
            grid.TipoVisualizacao = ETipoVisualizacaoRelatorio.PivotGrid;

            List<CampoRelatorio> camposNaGrid = new List<CampoRelatorio>();
            foreach (var campo in grid.ListaCamposRelatorio)
            {
                // A field is hidden when any hidden pivot field has the same name.
                campo.Visible = !helper.lHiddenFields.Any(f => f.FieldName == campo.Campo);
                // A field found in no area keeps its previous PivotArea but gets Ordem 0; if a
                // name is in several areas, First takes the earliest in the order data, column,
                // filter, row.
                campo.PivotArea = (aux.Any(f => f.FieldName == campo.Campo) ? aux.First(f => f.FieldName == campo.Campo).Area : campo.PivotArea);
                campo.Ordem = (aux.Any(f => f.FieldName == campo.Campo) ? aux.First(f => f.FieldName == campo.Campo).AreaIndex : 0);
                camposNaGrid.Add(campo);
            }
            grid.ListaCamposRelatorio.Clear();
            grid.AddCampo(camposNaGrid);

            // The returned sequence id goes back as a string in resultado.Id so the client can
            // refer to the saved layout.
            int idSequenciaCubo = repo.SaveGrid(grid);

            resultado.Sucesso = true;
            resultado.Mensagem = "Cubo salvo com sucesso";
            resultado.Id = Convert.ToString(idSequenciaCubo);

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }

        [System.Web.Mvc.HttpPost]
        public void ExcluirCuboLayout(int idSequencia)
        {
            // This always uses the non-dynamic repository (false), whatever kind of layout the
            // sequence belongs to.
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(false);
            repo.ExcluirGrid(idSequencia);
        }

        public JsonResult GetCubosTabela(string tabela, string idRelatorio, string idLayout, bool dinamico)
        {
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);

            Dictionary<int, string> lista = repo.GetListaGridsLayout(idRelatorio, idLayout, tabela, dinamico, ETipoVisualizacaoRelatorio.PivotGrid);

            // With no saved layouts, a single entry with Id 0 labelled "Padrão" is returned, so
            // the client always has one option.
            if (lista.Count == 0)
                lista.Add(0, "Padrão");

            // Each pair becomes an {Id, Descricao} object; for example, key 5 with "Vendas" gives
            // {Id: 5, Descricao: "Vendas"}.
            List<object> itens = lista.Select(cubo => new { Id = cubo.Key, Descricao = cubo.Value }).Cast<object>().ToList();

            return Json(itens, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetCamposCubo(string idSessionPivotGrid)
        {
            GridRelatorio grid = ((GridRelatorio)Session["cuboPivotGrid" + idSessionPivotGrid]);

            // The fields are returned with the Visible, PivotArea and Ordem values last set by
            // SaveCuboLayout in this session.
            return Json(grid.ListaCamposRelatorio, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
