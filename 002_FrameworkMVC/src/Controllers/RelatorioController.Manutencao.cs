/*
 * Backs the screens for maintaining reports: rule, link, layout, report and parameter editors are
 * served as partial views, and layout edits and layout removal are carried out. Each report lookup
 * goes through GetRepoFactory, where the dinamico flag picks the repository. A found report or
 * layout is turned into a DTO, which reaches the view both as an object and as a JSON string in
 * ViewBag. The id "-1" means a new item, which gets an empty DTO instead of a lookup. Layout edits
 * are handed to ServiceRelatorio, and deletion is done on the loaded report before it is saved
 * back through the same repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Repositorio;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using Newtonsoft.Json;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Services;
using System.Net.Http;
using System.Net.Http.Headers;
using FrameworkMVC.Controllers;
using NHibernate;


namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        #region Partial Views
        [HttpPost]
        public PartialViewResult GetManutencaoRegra(bool dinamico)
        {
            // No data is loaded here; the view only gets the flag that says which kind of report
            // it edits.
            ViewBag.Dinamico = dinamico;
            return PartialView("_manutencaoRegra");
        }

        [HttpPost]
        public PartialViewResult GetManutencaoLigacao(bool dinamico)
        {
            ViewBag.Dinamico = dinamico;
            return PartialView("_manutencaoLigacao");
        }

        [HttpPost]
        public PartialViewResult GetManutencaoLayout(string idRelatorio, string idLayout, bool dinamico)
        {
            // Any id other than "-1" must name an existing layout of the report; "-1" opens an
            // empty layout tied to the report.
            if (idLayout != "-1")
            {
                var repo = GetRepoFactory.NewRepoRelatorio(dinamico);
                var relatorio = repo.GetRelatorio(idRelatorio);
                // The message carries bold markup, so the report id is HTML-encoded before it is
                // placed in it.
                IxviniaWebException.LancarSeNulo<Classes.Relatorio.RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");

                LayoutRelatorioBase layoutSelecionado;
                // The check is on the exact runtime type, so any report that is not exactly
                // Relatorio goes to the RelatorioDinamico branch.
                if (relatorio.GetType() == typeof(FrameworkMVC.Classes.Relatorio.Relatorio))
                {
                    // FirstOrDefault yields null when no layout has the id, which the next check
                    // catches.
                    layoutSelecionado = (relatorio as Classes.Relatorio.Relatorio).LayoutsRelatorio.FirstOrDefault(x => x.Id == idLayout);
                }
                else
                {
                    layoutSelecionado = (relatorio as Classes.Relatorio.RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(x => x.Id == idLayout);
                }
                IxviniaWebException.LancarSeNulo<Classes.Relatorio.LayoutRelatorioBase>(layoutSelecionado, string.Format("O layout: <b>{0}</b> não foi encontrado", idLayout), layoutSelecionado, "");

                var layoutDto = LayoutRelatorioDto.GetDto(layoutSelecionado);

                // The same DTO is given twice: serialized for script on the page and as an object
                // for the Razor markup.
                ViewBag.LayoutJson = JsonConvert.SerializeObject(layoutDto);
                ViewBag.Layout = layoutDto;
            }
            else
            {
                // Even for a new layout the report is loaded, so an unknown report id fails here
                // rather than producing an orphan layout.
                var repo = GetRepoFactory.NewRepoRelatorio(dinamico);
                var relatorio = repo.GetRelatorio(idRelatorio);
                IxviniaWebException.LancarSeNulo<Classes.Relatorio.RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");

                var layoutDto = new LayoutRelatorioDto();
                // Only the owning report id is set, so the new layout knows which report it
                // belongs to.
                layoutDto.IdRelatorio = idRelatorio;

                ViewBag.LayoutJson = JsonConvert.SerializeObject(layoutDto);
                ViewBag.Layout = layoutDto;
            }

            return PartialView("_manutencaoLayout");
        }


        [HttpPost]
        public PartialViewResult GetManutencaoRelatorio(string idRelatorio, bool dinamico)
        {
            // "-1" skips the repository entirely and gives the view an empty report DTO.
            if (idRelatorio != "-1")
            {
                var repo = GetRepoFactory.NewRepoRelatorio(dinamico);
                var relatorio = repo.GetRelatorio(idRelatorio);
                IxviniaWebException.LancarSeNulo<Classes.Relatorio.RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");
                var relatorioDto = RelatorioDto.GetDto(relatorio);
                ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
                ViewBag.Relatorio = relatorioDto;
                ViewBag.Dinamico = dinamico;
            }
            else
            {
                var relatorioDto = new RelatorioDto();
                ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
                ViewBag.Relatorio = relatorioDto;
                ViewBag.Dinamico = dinamico;
            }

            return PartialView("_manutencaoRelatorio");
        }

        [HttpPost]
        public PartialViewResult GetParametrosRelatorio(string idRelatorio, string idLayout, bool dinamico)
        {
            var repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // If the repository chosen by dinamico has no such report, the other repository is
            // tried, so a report from either store can be shown; ViewBag.Dinamico still holds the
            // flag as received.
            var relatorio = repo.GetRelatorio(idRelatorio) ?? GetRepoFactory.NewRepoRelatorio(!dinamico).GetRelatorio(idRelatorio);
            IxviniaWebException.LancarSeNulo<Classes.Relatorio.RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");
            var relatorioDto = RelatorioDto.GetDto(relatorio);
            ViewBag.RelatorioJson = JsonConvert.SerializeObject(relatorioDto);
            ViewBag.Relatorio = relatorioDto;
            // Here Layout is just the layout id string, not a DTO as in GetManutencaoLayout.
            ViewBag.Layout = idLayout;
            ViewBag.Dinamico = dinamico;

            return PartialView("_parametrosRelatorio");
        }
        #endregion

        #region Render, editar e preparar
        public FileResult EditarLayoutRB(string idRelatorio, string idLayout, string listaParametrosRelatorio, bool dinamico)
        {
            try
            {
                var javascriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // The parameters arrive as a JSON array in a string; the "as" cast yields null if
                // the result is not that list type.
                var lstParams = javascriptSerializer.Deserialize(listaParametrosRelatorio, typeof(List<ParametroRelatorio>)) as List<ParametroRelatorio>;

                var serviceRelatorio = new ServiceRelatorio(idRelatorio, idLayout, dinamico);
                var result = serviceRelatorio.EditarLayoutRB(lstParams);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as IxviniaWebException carrying only the original
                // message.
                throw new IxviniaWebException("Erro ao Editar Layout. Erro: " + ex.Message);
            }
        }

        public JsonResult EditarLayout(RelatorioDto relatorioDto, string idLayout, bool dinamico)
        {
            try
            {
                var serviceRelatorio = new ServiceRelatorio(relatorioDto.Id, idLayout, dinamico);
                serviceRelatorio.EditarLayout(relatorioDto);

                // On success the caller receives the current session id as JSON.
                return Json(Session.SessionID, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                throw new IxviniaWebException("Erro ao Editar Layout. Erro: " + ex.Message);
            }
        }
        #endregion

        #region Excluir layout
        [HttpPost]
        public ActionResult ExcluirLayoutRelatorio(string idRelatorio, string idLayout, bool dinamico)
        {
            // This one repository instance is handed to RemoveLayout and then used to save, so
            // removal and save act on the same store.
            var repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            
            //Relatório
            var relatorio = repo.GetRelatorio(idRelatorio);
            IxviniaWebException.LancarSeNulo<Classes.Relatorio.RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", System.Web.HttpUtility.HtmlEncode(idRelatorio)), relatorio, "");

            //Layout
            LayoutRelatorioBase layout;
            // As in GetManutencaoLayout, only an exact Relatorio uses the first branch.
            if (relatorio.GetType() == typeof(FrameworkMVC.Classes.Relatorio.Relatorio))
                layout = (relatorio as Classes.Relatorio.Relatorio).LayoutsRelatorio.FirstOrDefault(x => x.Id == idLayout);
            else
                layout = (relatorio as Classes.Relatorio.RelatorioDinamico).LayoutsRelatorio.FirstOrDefault(x => x.Id == idLayout);

            // If the layout is missing, this check stops the action before anything is removed or
            // saved.
            IxviniaWebException.LancarSeNulo<Classes.Relatorio.LayoutRelatorioBase>(layout, string.Format("O layout: <b>{0}</b> não foi encontrado", idLayout), layout, "");

            //Remover
            if (relatorio.GetType() == typeof(FrameworkMVC.Classes.Relatorio.Relatorio))
                (relatorio as Classes.Relatorio.Relatorio).RemoveLayout(layout as LayoutRelatorio, repo);
            else
                (relatorio as Classes.Relatorio.RelatorioDinamico).RemoveLayout(layout as LayoutRelatorioDinamico, repo);

            // The report is saved only after the layout has been removed from it.
            repo.SaveRelatorio(relatorio);

            // Redirection is done through the generic view, told to show Index.
            return View("ViewGenerica", new ViewGenericaModel() { NomeView = "Index" });
        }
        #endregion
    }
}
