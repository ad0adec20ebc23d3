/*
 * Imports report definitions from an uploaded, URL-encoded XML file and returns a JSON list of
 * report and layout rows for selection. ImportarRelatorios parses each relatorio element into a
 * Relatorio or RelatorioDinamico, depending on the dinamico flag, and attaches its layout
 * elements. Each parsed report contributes one JSON row per layout, or a single placeholder row
 * when it has none. When the form's acao is "Importar", the selecao field picks which reports to
 * keep. The unselected layouts of those reports are removed through the repository, and each
 * chosen report is then saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Models;
using static FrameworkMVC.Models.RelatorioModel;
using FrameworkMVC.Repositorio;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {
        /// <summary>
        /// A StringWriter that reports UTF-8 as its encoding, so an XmlWriter writing into it
        /// declares utf-8 instead of the utf-16 a plain StringWriter reports.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Reads only the first uploaded file. Rows are built from every parsed report before any
        /// import work, so the JSON still lists layouts that the import step later removes. With no
        /// uploaded file the result is an empty JSON array.
        /// </summary>
        [HttpPost]
        public ActionResult ImportarRelatorios(bool dinamico)
        {
            // Anonymous-type rows serialized as the JSON response; one per layout, or one per
            // layout-less report.
            List<object> lista = new List<object>();
            // Parsed reports kept in document order for the optional import pass.
            var lstRelatorios = new List<RelatorioBase>();
            // Comma-separated entries of the form reportId;layoutId, read only when acao is
            // "Importar". It must then be present, because it is split without a null check.
            var selecao = Request.Form["selecao"];
            var acao = Request.Form["acao"];

            if (Request.Files.Count > 0)
            {
                if (Request.Files[0] != null)
                {
                    HttpPostedFileBase postedFile = Request.Files[0];
                    StreamReader testFile = new StreamReader(postedFile.InputStream);
                    string lines = testFile.ReadToEnd();
                    string documentoXML = System.Net.WebUtility.UrlDecode(lines);

                    // DTDs are refused and no external resolver is used, so the parse cannot pull
                    // in outside entities or files.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XElement xmlDePara;
                    using (var reader = XmlReader.Create(new StringReader(documentoXML), settings))
                    {
                        xmlDePara = XElement.Load(reader);
                    }

                    // Descendants matches relatorio elements at any depth, not just direct
                    // children of the root.
                    foreach (XElement xmlRelatorio in xmlDePara.Descendants("relatorio"))
                    {
                        RelatorioBase relatorio;
                        // The dinamico flag fixes both the report type and, further down, the
                        // layout type and repository, so the casts below stay consistent.
                        if (dinamico)
                            relatorio = new RelatorioDinamico();
                        else
                            relatorio = new Relatorio();

                        // The id and Titulo children are required. A missing one makes Element
                        // return null and Value throw, which aborts the whole request.
                        relatorio.Id = xmlRelatorio.Element("id").Value;
                        relatorio.Titulo = xmlRelatorio.Element("Titulo").Value;

                        // The optional fields stay unset when absent. XmlRelacionamentos,
                        // XmlFiltros and Help are copied without restoring the plus marker.
                        if (xmlRelatorio.Element("XmlParametros") != null)
                            relatorio.XmlParametros = xmlRelatorio.Element("XmlParametros").Value.Replace("/*IxviniaAdd*/", "+");
                        if (xmlRelatorio.Element("XmlRegras") != null)
                            relatorio.XmlRegras = xmlRelatorio.Element("XmlRegras").Value.Replace("/*IxviniaAdd*/", "+");
                        if (xmlRelatorio.Element("XmlComandos") != null)
                            relatorio.XmlComandos = xmlRelatorio.Element("XmlComandos").Value.Replace("/*IxviniaAdd*/", "+");
                        if (xmlRelatorio.Element("XsdComandos") != null)
                            relatorio.XsdComandos = xmlRelatorio.Element("XsdComandos").Value.Replace("/*IxviniaAdd*/", "+");
                        if (xmlRelatorio.Element("XmlRelacionamentos") != null)
                            relatorio.XmlRelacionamentos = xmlRelatorio.Element("XmlRelacionamentos").Value;

                        // Layouts are also found at any depth inside the report element.
                        foreach (var xmlLayout in xmlRelatorio.Descendants("layout"))
                        {
                            LayoutRelatorioBase xmlRelatorioLayout;
                            if (dinamico)
                                xmlRelatorioLayout = new LayoutRelatorioDinamico();
                            else
                                xmlRelatorioLayout = new LayoutRelatorio();

                            // layoutId, TituloLayout, TipoSaidaRelatorio and TipoRelatorio are
                            // required in the same way as id and Titulo.
                            xmlRelatorioLayout.Id = xmlLayout.Element("layoutId").Value;
                            xmlRelatorioLayout.Titulo = xmlLayout.Element("TituloLayout").Value;

                            if (xmlLayout.Element("Xml") != null)
                                xmlRelatorioLayout.Xml = xmlLayout.Element("Xml").Value.Replace("/*IxviniaAdd*/", "+");

                            xmlRelatorioLayout.TipoSaidaRelatorio = xmlLayout.Element("TipoSaidaRelatorio").Value;
                            // Matching is case-insensitive, so "pdf" and "PDF" parse alike. A name
                            // that is not an ETipoRelatorio member throws ArgumentException.
                            xmlRelatorioLayout.TipoRelatorio = (LayoutRelatorioBase.ETipoRelatorio)Enum.Parse(typeof(LayoutRelatorioBase.ETipoRelatorio), xmlLayout.Element("TipoRelatorio").Value, true);

                            if (xmlLayout.Element("XmlFiltros") != null)
                                xmlRelatorioLayout.XmlFiltros = xmlLayout.Element("XmlFiltros").Value;
                            if (xmlLayout.Element("XmlCompilado") != null)
                                xmlRelatorioLayout.XmlCompilado = xmlLayout.Element("XmlCompilado").Value.Replace("/*IxviniaAdd*/", "+");
                            if (xmlLayout.Element("Help") != null)
                                xmlRelatorioLayout.Help = xmlLayout.Element("Help").Value;

                            // AddLayout is only on the concrete types, so the report and layout
                            // are cast back to the pair chosen by dinamico.
                            if (dinamico)
                                (relatorio as RelatorioDinamico).AddLayout(xmlRelatorioLayout as LayoutRelatorioDinamico);
                            else
                                (relatorio as Relatorio).AddLayout(xmlRelatorioLayout as LayoutRelatorio);
                        }

                        lstRelatorios.Add(relatorio);

                        if (dinamico)
                        {
                            // A report with layouts yields one row per layout. Otherwise it yields
                            // one row with an empty IdLayout and a message saying only the report
                            // can be selected.
                            if ((relatorio as RelatorioDinamico).LayoutsRelatorio.Count > 0)
                            {
                                foreach (LayoutRelatorioDinamico layout in (relatorio as RelatorioDinamico).LayoutsRelatorio)
                                {
                                    var itemJson = new
                                    {
                                        NomeRelatorio = relatorio.Titulo + " (" + relatorio.Id + ")",
                                        IdLayout = layout.Id,
                                        IdRelatorio = relatorio.Id,
                                        Controle = 1,
                                        NomeLayout = layout.Titulo,
                                        Titulo = relatorio.Titulo
                                    };
                                    lista.Add(itemJson);
                                }
                            }
                            else
                            {
                                var itemJson = new
                                {
                                    NomeRelatorio = relatorio.Titulo + " (" + relatorio.Id + ")",
                                    IdLayout = "",
                                    IdRelatorio = relatorio.Id,
                                    Controle = 1,
                                    NomeLayout = @"Nenhum layout criado. Seleção de apenas relatório",
                                    Titulo = relatorio.Titulo
                                };
                                lista.Add(itemJson);
                            }
                        }
                        else
                        {
                            // The same row shapes as the dynamic branch, built from the
                            // non-dynamic layout list.
                            if ((relatorio as Relatorio).LayoutsRelatorio.Count > 0)
                            {
                                foreach (LayoutRelatorio layout in (relatorio as Relatorio).LayoutsRelatorio)
                                {
                                    var itemJson = new
                                    {
                                        NomeRelatorio = relatorio.Titulo + " (" + relatorio.Id + ")",
                                        IdLayout = layout.Id,
                                        IdRelatorio = relatorio.Id,
                                        Controle = 1,
                                        NomeLayout = layout.Titulo,
                                        Titulo = relatorio.Titulo
                                    };
                                    lista.Add(itemJson);
                                }
                            }
                            else
                            {
                                var itemJson = new
                                {
                                    NomeRelatorio = relatorio.Titulo + " (" + relatorio.Id + ")",
                                    IdLayout = "",
                                    IdRelatorio = relatorio.Id,
                                    Controle = 1,
                                    NomeLayout = @"Nenhum layout criado. Seleção de apenas relatório",
                                    Titulo = relatorio.Titulo
                                };
                                lista.Add(itemJson);
                            }
                        }
                    }

                    //Caso venha da tela de importação de relatórios e tenha algo selecionado para importar.
                    if (acao == "Importar")
                    {
                        // The repository matches the dynamic or static report family and is passed
                        // to RemoveLayout and SaveRelatorio.
                        var repoRelatorio = GetRepoFactory.NewRepoRelatorio(dinamico);
                        // Example: "R1;L1,R1;L3" gives the entries ["R1","L1"] and ["R1","L3"]
                        // once each is split on ';'.
                        string[] dados = selecao.Split(',');
                        foreach (var relatorio in lstRelatorios)
                        {
                            var temRelatorio = false;
                            // A report is imported when any entry's first part equals its Id; the
                            // loop below only records whether the query has a match. Reports with
                            // no matching entry are neither changed nor saved.
                            var relatoriosSelecionados = dados.Select(reg => reg.Split(';')).Where(rel => relatorio.Id == rel[0]);
                            foreach (string[] rel in relatoriosSelecionados)
                            {
                                temRelatorio = true;
                            }

                            if (temRelatorio)
                            {
                                //Remove layout
                                if (relatorio.GetType() == typeof(Relatorio))
                                {
                                    // A layout survives only if some entry names both this report
                                    // and this layout. With the example above, report R1 holding
                                    // L1, L2 and L3 keeps L1 and L3 and has L2 removed.
                                    foreach (var layout in ((Relatorio)relatorio).LayoutsRelatorio)
                                    {
                                        var removerLayout = true;
                                        // Entries are re-split for each layout. Matching uses both
                                        // the first and the second part of each entry.
                                        var layoutsSelecionados = dados.Select(reg => reg.Split(';')).Where(rel => relatorio.Id == rel[0] && layout.Id == rel[1]);
                                        foreach (string[] rel in layoutsSelecionados)
                                        {
                                            removerLayout = false;
                                        }

                                        if (removerLayout)
                                        {
                                            ((Relatorio)relatorio).RemoveLayout(layout, repoRelatorio);
                                        }
                                    }
                                }
                                else
                                {
                                    // The same keep-or-remove rule applied to the layouts of a
                                    // dynamic report.
                                    foreach (var layout in ((RelatorioDinamico)relatorio).LayoutsRelatorio)
                                    {
                                        var removerLayout = true;
                                        var layoutsSelecionados = dados.Select(reg => reg.Split(';')).Where(rel => relatorio.Id == rel[0] && layout.Id == rel[1]);
                                        foreach (string[] rel in layoutsSelecionados)
                                        {
                                            removerLayout = false;
                                        }

                                        if (removerLayout)
                                        {
                                            ((RelatorioDinamico)relatorio).RemoveLayout(layout, repoRelatorio);
                                        }
                                    }
                                }

                                // Saved after the layout removals, so the stored report carries
                                // only the selected layouts.
                                repoRelatorio.SaveRelatorio(relatorio);
                            }
                        }
                    }
                }
            }

            // AllowGet lets the serializer return the array even though the action only accepts
            // POST.
            return Json(lista, JsonRequestBehavior.AllowGet);
        }
    }
}
