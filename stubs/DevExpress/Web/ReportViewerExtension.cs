// Stand-in for the DevExpress MVC report viewer and the Html.DevExpress() helpers: plain HTML of the bound data, exports as files.
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DevExpress.Comum;
using DevExpress.XtraReports.UI;

namespace DevExpress.Web.Mvc
{
    public static class ReportViewerExtension
    {
        // The format comes from the request ("format": pdf, xls, xlsx, rtf, mht, html, txt, csv, png); pdf by default.
        public static ActionResult ExportTo(XtraReport report)
        {
            string formato = ((HttpContext.Current != null ? HttpContext.Current.Request["format"] : null) ?? "pdf").ToLowerInvariant();
            var saida = new MemoryStream();
            string tipo;
            switch (formato)
            {
                case "xls": report.ExportToXls(saida); tipo = "application/vnd.ms-excel"; break;
                case "xlsx": report.ExportToXlsx(saida); tipo = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"; break;
                case "csv": report.ExportToCsv(saida); tipo = "text/csv"; break;
                case "rtf": report.ExportToRtf(saida); tipo = "application/rtf"; break;
                case "mht": report.ExportToMht(saida); tipo = "message/rfc822"; break;
                case "html": report.ExportToHtml(saida); tipo = "text/html"; break;
                case "txt": report.ExportToText(saida); tipo = "text/plain"; break;
                case "png": report.ExportToImage(saida); tipo = "image/png"; break;
                default: report.ExportToPdf(saida); tipo = "application/pdf"; formato = "pdf"; break;
            }
            return new FileContentResult(saida.ToArray(), tipo) { FileDownloadName = (report.Name ?? "relatorio") + "." + formato };
        }
    }
}

namespace DevExpress.Web.Mvc.UI
{
    public class ExtensionsFactory
    {
        public PivotGridExtension PivotGrid(PivotGridSettings settings)
        {
            return new PivotGridExtension(settings);
        }

        public MvcHtmlString ReportViewer(XtraReport report)
        {
            // The whole report goes out at once as the static HTML of its laid-out tables inside
            // one div. The DevExpress viewer instead renders an interactive, paged view with a
            // toolbar driven by callbacks.
            return MvcHtmlString.Create("<div class=\"reportviewer\">" + report.Relatorio.Html() + "</div>");
        }
    }

    public static class HtmlHelperExtension
    {
        public static ExtensionsFactory DevExpress(this HtmlHelper html)
        {
            return new ExtensionsFactory();
        }
    }
}
