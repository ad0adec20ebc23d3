/*
 * Keeps a report layout's settings and its list of filters, whose stored form is the XML string
 * XmlFiltros. AddFiltro serializes a list into XmlFiltros and makes that list the current one.
 * ListaFiltrosRelatorio reads XmlFiltros back through the shared serializer whenever the in-memory
 * list is empty. The private list is never null, because the constructor and the setter both put
 * an empty list in its place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Services;

namespace FrameworkMVC.Classes.Relatorio
{
    /// <summary>
    /// Base dos layouts de relatório (estático e dinâmico). Os filtros ficam como XML em XmlFiltros
    /// (elemento raiz "ListaFiltros").
    /// </summary>
    public abstract class LayoutRelatorioBase
    {
        public enum ETipoRelatorio
        {
            Matricial = 0,
            Grafico = 1,
            GraficoReportBuilder = 2
        }

        public virtual string Id { get; set; }

        public virtual string Titulo { get; set; }

        public virtual string Xml { get; set; }

        public virtual string XmlCompilado { get; set; }

        public virtual string XmlFiltros { get; set; }

        public virtual string TipoSaidaRelatorio { get; set; }

        public virtual string Help { get; set; }

        public virtual ETipoRelatorio TipoRelatorio { get; set; }

        public virtual int QtdLinhas { get; set; }

        public virtual int QtdColunas { get; set; }

        public virtual EModeloImpressora ModeloImpressoraPadrao { get; set; }

        public virtual ECpp CppPadrao { get; set; }

        public virtual ELpp LppPadrao { get; set; }

        private List<FiltroRelatorio> listaFiltrosRelatorio;

        /// <summary>
        /// Built once and shared because an XmlSerializer created with a root override generates a
        /// new serialization assembly each time it is constructed; GetRoot supplies that override.
        /// </summary>
        private static readonly XmlSerializer SerializadorFiltros = new XmlSerializer(typeof(List<FiltroRelatorio>), GetRoot());

        /// <summary>
        /// Lido de XmlFiltros enquanto a lista estiver vazia; devolve a própria lista.
        /// </summary>
        public virtual List<FiltroRelatorio> ListaFiltrosRelatorio
        {
            get
            {
                // If XmlFiltros holds no filters, the result is an empty list, so the XML is
                // parsed again on each get.
                if (!String.IsNullOrEmpty(XmlFiltros) && listaFiltrosRelatorio.Count == 0)
                {
                    XmlSerializer s = SerializadorFiltros;
                    using (var reader = new StringReader(XmlFiltros))
                        listaFiltrosRelatorio = (List<FiltroRelatorio>)s.Deserialize(reader);
                }
                return listaFiltrosRelatorio;
            }
            set { listaFiltrosRelatorio = value ?? new List<FiltroRelatorio>(); }
        }

        protected LayoutRelatorioBase()
        {
            listaFiltrosRelatorio = new List<FiltroRelatorio>();
        }

        /// <summary>
        /// Grava os filtros em XmlFiltros (null limpa) e passa a usá-los como lista atual.
        /// </summary>
        public virtual void AddFiltro(List<FiltroRelatorio> filtros)
        {
            if (filtros != null)
            {
                XmlSerializer xSer = SerializadorFiltros;
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                XmlSerializerNamespaces xEmptyNamespaces = new XmlSerializerNamespaces();
                // Registering only the empty prefix keeps the xmlns:xsi and xmlns:xsd declarations
                // off the root element.
                xEmptyNamespaces.Add("", "");

                xSer.Serialize(writer, filtros, xEmptyNamespaces);
                // Closing flushes the writer, and reading sw before this can give cut-short XML.
                // The declaration says utf-16, which is the encoding of a StringWriter.
                writer.Close();

                XmlFiltros = sw.ToString();
            }
            else
            {
                XmlFiltros = null;
            }
            // Keeps the very list passed in, so later changes to that list show here without
            // touching XmlFiltros.
            listaFiltrosRelatorio = filtros ?? new List<FiltroRelatorio>();
        }

        private static XmlRootAttribute GetRoot()
        {
            return new XmlRootAttribute { ElementName = "ListaFiltros", Namespace = "", IsNullable = true };
        }
    }
}
