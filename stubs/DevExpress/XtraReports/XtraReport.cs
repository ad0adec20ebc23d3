// Stand-in for DevExpress.XtraReports.UI.XtraReport: keeps the layout XML; prints the bound data as plain text and exports it
// as its layout lays it out (Renderizacao.cs): HTML, text, PDF, CSV, XLS/XLSX (NPOI).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DevExpress.Comum;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        XDocument layout;
        string documento;

        public string Name { get; set; }
        public string ScriptReferencesString { get; set; }
        public string DataSourceSchema { get; set; }
        public object DataSource { get; set; }
        public string PrinterName { get; set; }
        public bool ShowPrintStatusDialog { get; set; }
        public bool ShowPrintMarginsWarning { get; set; }
        public Dictionary<string, string> Extensions { get; } = new Dictionary<string, string>();

        public static XtraReport FromFile(string path, bool loadState)
        {
            using (var arquivo = File.OpenRead(path))
                return FromStream(arquivo, loadState);
        }

        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            var report = new XtraReport();
            report.LoadLayout(stream);
            return report;
        }

        // Reads the report name, script references and extensions of the layout; a layout that is
        // not XML is taken as empty.
        public void LoadLayout(Stream stream)
        {
            try { layout = XDocument.Load(stream); }
            catch (System.Xml.XmlException) { layout = null; return; }
            var raiz = layout.Root;
            Name = (string)raiz.Attribute("Name") ?? Name;
            ScriptReferencesString = (string)raiz.Attribute("ScriptReferencesString") ?? ScriptReferencesString;
            var extensoes = raiz.Element("Extensions");
            if (extensoes != null)
                foreach (var item in extensoes.Elements())
                    Extensions[(string)item.Attribute("Key") ?? ""] = (string)item.Attribute("Value");
        }

        public void SaveLayout(Stream stream)
        {
            // Once a layout has been loaded, that XML is written back unchanged, so a Name, script
            // reference or extension set afterwards is not saved; DevExpress serializes the
            // report's current state instead.
            var doc = layout;
            if (doc == null)
            {
                var raiz = new XElement("XtraReportsLayoutSerializer", new XAttribute("Name", Name ?? ""),
                    new XAttribute("ScriptReferencesString", ScriptReferencesString ?? ""));
                if (Extensions.Count > 0)
                    raiz.Add(new XElement("Extensions", Extensions.Select((e, i) =>
                        new XElement("Item" + (i + 1), new XAttribute("Key", e.Key), new XAttribute("Value", e.Value ?? "")))));
                doc = new XDocument(raiz);
            }
            doc.Save(stream);
        }

        public void SaveLayoutToXml(string fileName)
        {
            using (var arquivo = File.Create(fileName))
                SaveLayout(arquivo);
        }

        // Renders the bound data now; printing and exports use this rendering until it is made again.
        public void CreateDocument()
        {
            documento = Tabela.TextoCampos(Name, Tabela.DeDados(DataSource));
        }

        internal string Documento
        {
            get
            {
                if (documento == null) CreateDocument();
                return documento;
            }
        }

        // The exports: the bound data laid out as the layout says (header, rows, totals).
        internal DocumentoRelatorio Relatorio
        {
            get { return DocumentoRelatorio.Montar(layout, Name, DataSource); }
        }

        string Html()
        {
            return Tabela.HtmlPagina(Relatorio.Titulo, Relatorio.Html());
        }

        public void ExportToPdf(Stream stream) { Comum.Documento.Pdf(stream, Relatorio.Texto()); }

        public void ExportToPdf(string path)
        {
            using (var arquivo = File.Create(path)) ExportToPdf(arquivo);
        }

        public void ExportToText(Stream stream) { Comum.Documento.Gravar(stream, Relatorio.Texto()); }
        public void ExportToCsv(Stream stream) { Comum.Documento.Gravar(stream, Relatorio.Csv()); }
        public void ExportToXls(Stream stream) { Relatorio.Planilha(stream, false); }
        public void ExportToXlsx(Stream stream) { Relatorio.Planilha(stream, true); }
        /// <summary>
        /// The options are ignored in this stub, unlike DevExpress, where ExportMode and the other
        /// options shape the XLSX it writes.
        /// </summary>
        public void ExportToXlsx(Stream stream, XlsxExportOptions options) { Relatorio.Planilha(stream, true); }
        public void ExportToHtml(Stream stream) { Comum.Documento.Gravar(stream, Html()); }
        public void ExportToMht(Stream stream) { Comum.Documento.Mht(stream, Html()); }
        public void ExportToRtf(Stream stream) { Comum.Documento.Rtf(stream, Relatorio.Texto()); }
        public void ExportToImage(Stream stream) { Comum.Documento.Png(stream, Relatorio.Texto()); }
    }

    public class XRSubreport
    {
        public XtraReport RootReport { get; internal set; }
    }
}
