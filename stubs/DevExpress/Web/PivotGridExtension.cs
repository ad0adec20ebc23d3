// Stand-in for the DevExpress MVC pivot grid: renders the summarized table and its fields by area as plain HTML, and exports it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using DevExpress.Comum;
using DevExpress.PivotGridCalculo;
using DevExpress.Utils;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.Internal;
using DevExpress.XtraPivotGrid;

namespace DevExpress.Web.Internal
{
    /// <summary>
    /// Renders the pivot as plain HTML tables instead of the library's client-side grid, and shows
    /// the customization form only as a table naming the fields in each area. The field layout is
    /// kept in the session between requests. Preparar calls the settings' event handlers on each
    /// render or export. Exports go through the same calculation and write text-based files.
    /// </summary>
    public interface IRelatedControl
    {
        object MasterControl { get; }
    }
}

namespace DevExpress.Web.Mvc
{
    public class MVCxPivotGridField : PivotGridField
    {
    }

    public class MVCxPivotGridFieldCollection : List<PivotGridField>
    {
        public MVCxPivotGridField Add(Action<MVCxPivotGridField> method)
        {
            var campo = new MVCxPivotGridField();
            method(campo);
            Add(campo);
            return campo;
        }
    }

    public class MVCxPivotGrid
    {
        internal MVCxPivotGrid() { }

        public MVCxPivotGridFieldCollection Fields { get; } = new MVCxPivotGridFieldCollection();
        public PivotGridOptionsChartDataSource OptionsChartDataSource { get; } = new PivotGridOptionsChartDataSource();
        public PivotGridOptionsView OptionsView { get; } = new PivotGridOptionsView();

        // Nothing is drawn until the grid renders, so a batch of field changes needs no holding back.
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    class ControleCustomizacao : IRelatedControl
    {
        public object MasterControl { get; set; }
    }

    public class PivotGridExtension
    {
        readonly PivotGridSettings settings;
        object dados;

        public PivotGridExtension(PivotGridSettings settings)
        {
            this.settings = settings;
        }

        public PivotGridExtension Bind(object dataObject)
        {
            dados = dataObject;
            return this;
        }

        // The field layout of a grid lives in the session under its name and callback route, as
        // the browser would keep it between callbacks; without a session it stays on the settings.
        static string ChaveEstado(PivotGridSettings s)
        {
            return "PivotGridCampos:" + s.Name + ":" + string.Join("&", new RouteValueDictionary(s.CallbackRouteValues).Select(v => v.Key + "=" + v.Value));
        }

        static List<PivotGridField> Estado(PivotGridSettings s)
        {
            var sessao = HttpContext.Current != null ? HttpContext.Current.Session : null;
            return sessao != null ? sessao[ChaveEstado(s)] as List<PivotGridField> : s.Campos;
        }

        static void GuardarEstado(PivotGridSettings s, List<PivotGridField> campos)
        {
            var sessao = HttpContext.Current != null ? HttpContext.Current.Session : null;
            if (sessao != null) sessao[ChaveEstado(s)] = campos;
            s.Campos = campos;
        }

        // Runs the grid's events in the order of a page render (a callback when the request comes
        // from script) and keeps the resulting field layout.
        static MVCxPivotGrid Preparar(PivotGridSettings s, bool renderizar)
        {
            var pivot = new MVCxPivotGrid();
            var estado = Estado(s);
            if (estado != null) pivot.Fields.AddRange(estado);
            pivot.OptionsView.RowTotalsLocation = s.OptionsView.RowTotalsLocation;
            pivot.OptionsView.ShowFilterHeaders = s.OptionsView.ShowFilterHeaders;
            var requisicao = HttpContext.Current != null ? HttpContext.Current.Request : null;
            if (renderizar && requisicao != null && requisicao.Headers["X-Requested-With"] == "XMLHttpRequest")
            {
                if (s.AfterPerformCallback != null) s.AfterPerformCallback(pivot, EventArgs.Empty);
                if (s.BeforeGetCallbackResult != null) s.BeforeGetCallbackResult(pivot, EventArgs.Empty);
            }
            if ((renderizar || estado == null) && s.PreRender != null) s.PreRender(pivot, EventArgs.Empty);
            if (renderizar && !string.IsNullOrEmpty(s.PivotCustomizationExtensionSettings.Name) && s.PivotCustomizationExtensionSettings.PreRender != null)
                s.PivotCustomizationExtensionSettings.PreRender(new ControleCustomizacao { MasterControl = pivot }, EventArgs.Empty);
            GuardarEstado(s, pivot.Fields.ToList());
            return pivot;
        }

        static DataTable TabelaDados(object dataObject)
        {
            var ds = dataObject as DataSet;
            if (ds != null) return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            return dataObject as DataTable ?? new DataTable();
        }

        static string Filtros(MVCxPivotGrid pivot)
        {
            var filtros = CalculoPivot.NaArea(pivot.Fields, PivotArea.FilterArea);
            return filtros.Count == 0 ? "" : "Filtro: " + string.Join(", ", filtros.Select(f => f.Titulo));
        }

        public MvcHtmlString GetHtml()
        {
            var pivot = Preparar(settings, true);
            var tabela = CalculoPivot.Calcular(TabelaDados(dados), pivot.Fields, pivot.OptionsView.RowTotalsLocation, new OpcoesCabecalho());
            var html = new StringBuilder("<div id=\"" + WebUtility.HtmlEncode(settings.Name) + "\" class=\"pivotgrid\"");
            if (settings.CallbackRouteValues != null && HttpContext.Current != null)
                html.Append(" data-callback=\"" + WebUtility.HtmlEncode(new UrlHelper(HttpContext.Current.Request.RequestContext)
                    .RouteUrl(new RouteValueDictionary(settings.CallbackRouteValues))) + "\"");
            html.Append(">");
            // Filter area fields show only as a line of their captions; the library draws headers
            // with filter buttons.
            if (pivot.OptionsView.ShowFilterHeaders && Filtros(pivot).Length > 0)
                html.Append("<div style=\"" + settings.Styles.FilterAreaStyle.Css() + "\">" + WebUtility.HtmlEncode(Filtros(pivot)) + "</div>");
            if (!string.IsNullOrEmpty(settings.PivotCustomizationExtensionSettings.Name))
            {
                var areas = new Tabela { Cabecalho = new[] { "Filtro", "Colunas", "Linhas", "Dados", "Ocultos" } };
                Func<IEnumerable<PivotGridField>, string> nomes = cs => string.Join(", ", cs.Select(c => c.Titulo));
                areas.Linhas.Add(new[] {
                    nomes(CalculoPivot.NaArea(pivot.Fields, PivotArea.FilterArea)), nomes(CalculoPivot.NaArea(pivot.Fields, PivotArea.ColumnArea)),
                    nomes(CalculoPivot.NaArea(pivot.Fields, PivotArea.RowArea)), nomes(CalculoPivot.NaArea(pivot.Fields, PivotArea.DataArea)),
                    nomes(pivot.Fields.Where(c => !c.Visible)) });
                html.Append("<div id=\"" + WebUtility.HtmlEncode(settings.PivotCustomizationExtensionSettings.Name) + "\">" + Comum.Tabela.HtmlTabela(areas, settings.Styles.HeaderStyle.Css()) + "</div>");
            }
            html.Append(Comum.Tabela.HtmlTabela(tabela, settings.Styles.CellStyle.Css()));
            html.Append("</div>");
            return MvcHtmlString.Create(html.ToString());
        }

        static ActionResult Exportar(PivotGridSettings settings, object dataObject, string extensao, string tipo, Action<Stream, Tabela, string> gravar)
        {
            var pivot = Preparar(settings, false);
            var impressao = settings.SettingsExport.OptionsPrint;
            var cab = new OpcoesCabecalho
            {
                Linhas = impressao.PrintRowHeaders != DefaultBoolean.False,
                Colunas = impressao.PrintColumnHeaders != DefaultBoolean.False,
                Dados = impressao.PrintDataHeaders != DefaultBoolean.False
            };
            var tabela = CalculoPivot.Calcular(TabelaDados(dataObject), pivot.Fields, pivot.OptionsView.RowTotalsLocation, cab);
            string titulo = impressao.PrintFilterHeaders != DefaultBoolean.False ? Filtros(pivot) : "";
            var saida = new MemoryStream();
            gravar(saida, tabela, titulo);
            return new FileContentResult(saida.ToArray(), tipo) { FileDownloadName = (settings.Name ?? "pivotGrid") + extensao };
        }

        static string Html(Tabela tabela, string titulo)
        {
            return Comum.Tabela.HtmlPagina(titulo, (titulo.Length > 0 ? "<p>" + WebUtility.HtmlEncode(titulo) + "</p>" : "") + Comum.Tabela.HtmlTabela(tabela, null));
        }

        public static ActionResult ExportToPdf(PivotGridSettings settings, object dataObject)
        {
            // The PDF holds the table as aligned Courier text, not the library's drawn grid.
            return Exportar(settings, dataObject, ".pdf", "application/pdf", (s, t, titulo) => Documento.Pdf(s, Comum.Tabela.TextoAlinhado(titulo, new[] { t })));
        }

        public static ActionResult ExportToXls(PivotGridSettings settings, object dataObject)
        {
            // The library writes an Excel workbook here; this stub gives CSV text with a .csv name
            // and the text/csv type.
            return Exportar(settings, dataObject, ".csv", "text/csv", (s, t, titulo) => Documento.Gravar(s, Comum.Tabela.Csv(new[] { t })));
        }

        public static ActionResult ExportToMht(PivotGridSettings settings, object dataObject)
        {
            return Exportar(settings, dataObject, ".mht", "message/rfc822", (s, t, titulo) => Documento.Mht(s, Html(t, titulo)));
        }

        public static ActionResult ExportToRtf(PivotGridSettings settings, object dataObject)
        {
            return Exportar(settings, dataObject, ".rtf", "application/rtf", (s, t, titulo) => Documento.Rtf(s, Comum.Tabela.TextoAlinhado(titulo, new[] { t })));
        }

        public static ActionResult ExportToText(PivotGridSettings settings, object dataObject)
        {
            return Exportar(settings, dataObject, ".txt", "text/plain", (s, t, titulo) => Documento.Gravar(s, Comum.Tabela.TextoAlinhado(titulo, new[] { t })));
        }

        public static ActionResult ExportToHtml(PivotGridSettings settings, object dataObject)
        {
            return Exportar(settings, dataObject, ".html", "text/html", (s, t, titulo) => Documento.Gravar(s, Html(t, titulo)));
        }
    }
}
