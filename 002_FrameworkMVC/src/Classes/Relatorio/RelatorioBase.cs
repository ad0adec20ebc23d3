/*
 * Holds a report definition whose commands, parameters, rules and relationships are stored as XML
 * strings and exposed as typed lists. Each Add method serializes a list into its XML property, or
 * clears it when given null. Each list property deserializes its XML back into objects. Commands
 * and parameters are cached in private lists that are loaded only while the cache is empty. Rules
 * and relationships are rebuilt from XML on every read. SetComandoConfiguracaoGeral adds a general
 * configuration command, the company and user system parameters if they are absent, and custom
 * images, taken from the application-wide report configuration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;
using DevExpress.XtraReports.UI;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using System.Data;

using System.Web.Mvc;
using System.Dynamic;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

using System.ServiceModel;
using System.ServiceModel.Channels;
using Griffin.MvcContrib;
using System.Web;
using FrameworkMVC.Relatorios.Models;

namespace FrameworkMVC.Classes.Relatorio
{
    public abstract class RelatorioBase
    {
        /// <summary>
        /// Serializers are built once and shared, because an XmlSerializer created with an
        /// XmlRootAttribute is not cached by the framework, and building one per call would
        /// generate a new assembly each time.
        /// </summary>
        private static readonly XmlSerializer SerializadorComandos = CriarSerializador(typeof(List<ComandoRelatorio>), "ListaComandos");
        private static readonly XmlSerializer SerializadorParametros = CriarSerializador(typeof(List<ParametroRelatorio>), "ListaParametros");
        private static readonly XmlSerializer SerializadorRegras = CriarSerializador(typeof(List<RegraRelatorio>), "ListaRegras");
        private static readonly XmlSerializer SerializadorLigacoes = CriarSerializador(typeof(List<LigacaoRelatorio>), "ListaRelacionamentos");

        /// <summary>
        /// The root name must match the outer element of the stored XML, such as ListaComandos;
        /// otherwise deserialization throws. The empty namespace lets elements without an xmlns be
        /// read.
        /// </summary>
        private static XmlSerializer CriarSerializador(Type tipo, String raiz)
        {
            XmlRootAttribute xRoot = new XmlRootAttribute();
            xRoot.ElementName = raiz;
            xRoot.Namespace = "";
            xRoot.IsNullable = true;
            return new XmlSerializer(tipo, xRoot);
        }

        private String _Id;
        public virtual String Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        private String _Titulo;
        public virtual String Titulo
        {
            get { return this._Titulo; }
            set { this._Titulo = value; }
        }

        /// <summary>
        /// Serialized form of the parameter list, written by AddParametros with a ListaParametros
        /// root; null or empty means no parameters are loaded from XML.
        /// </summary>
        private String _XmlParametros;
        public virtual String XmlParametros
        {
            get { return this._XmlParametros; }
            set { this._XmlParametros = value; }
        }

        private String _XmlRegras;
        public virtual String XmlRegras
        {
            get { return this._XmlRegras; }
            set { this._XmlRegras = value; }
        }

        private String _XmlComandos;
        public virtual String XmlComandos
        {
            get { return this._XmlComandos; }
            set { this._XmlComandos = value; }
        }

        private String _XmlRelacionamentos;
        public virtual String XmlRelacionamentos
        {
            get { return this._XmlRelacionamentos; }
            set { this._XmlRelacionamentos = value; }
        }

        private String _XsdComandos;
        public virtual String XsdComandos
        {
            get { return this._XsdComandos; }
            set { this._XsdComandos = value; }
        }

        /// <summary>
        /// Set to an empty list by the constructor and replaced wholesale by
        /// SetComandoConfiguracaoGeral.
        /// </summary>
        private List<ImagemRelatorio> _Imagens;
        public virtual List<ImagemRelatorio> Imagens
        {
            get { return this._Imagens; }
            set { this._Imagens = value; }
        }

        /// <summary>
        /// Cache behind ListaComandosRelatorio; the constructor sets it to an empty list, which the
        /// getter treats as "not loaded yet".
        /// </summary>
        private List<ComandoRelatorio> listaComandosRelatorio;
        public virtual List<ComandoRelatorio> ListaComandosRelatorio
        {
            get 
            {
                // Loads from XML only while the cache is empty, so once it holds commands, later
                // changes to XmlComandos through AddComandos are not picked up by this getter.
                if (!String.IsNullOrEmpty(XmlComandos) && listaComandosRelatorio.Count == 0)
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ListaComandos";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;
                    // The XML is parsed into an XDocument, written back to text and parsed again,
                    // and the serializer reads from that second document's reader.
                    XmlReader xReader = XmlReader.Create(new StringReader(XmlComandos));
                    XDocument document = XDocument.Load(xReader);
                    String xmlDocString = document.ToString(SaveOptions.None);
                    XmlSerializer s = SerializadorComandos;
                    XmlReader reader = XDocument.Parse(xmlDocString).CreateReader();
                    xReader.Close();
                    listaComandosRelatorio = ((List<ComandoRelatorio>)s.Deserialize(reader));
                }
                
                // Returns the cached list itself, so adding to the result, as
                // SetComandoConfiguracaoGeral does, changes the stored commands without touching
                // XmlComandos.
                return listaComandosRelatorio; }
            set { listaComandosRelatorio = value; }
        }

        /// <summary>
        /// Cache behind ListaParametrosRelatorio, loaded from XmlParametros under the same
        /// empty-cache rule as the command list.
        /// </summary>
        private List<ParametroRelatorio> listaParametrosRelatorio;
        public virtual List<ParametroRelatorio> ListaParametrosRelatorio
        {
            get 
            {
                if (!String.IsNullOrEmpty(XmlParametros) && listaParametrosRelatorio.Count == 0)
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ListaParametros";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;
                    XmlReader xReader = XmlReader.Create(new StringReader(XmlParametros));
                    XDocument document = XDocument.Load(xReader);
                    String xmlDocString = document.ToString(SaveOptions.None);
                    XmlSerializer s = SerializadorParametros;
                    XmlReader reader = XDocument.Parse(xmlDocString).CreateReader();
                    xReader.Close();
                    listaParametrosRelatorio = (((List<ParametroRelatorio>)s.Deserialize(reader)));
                }

                // Returns a new list sorted by Ordem, so items added to the result are lost; for
                // Ordem values 3, 1, 2 it yields 1, 2, 3, and equal values keep their stored
                // order.
                return listaParametrosRelatorio.OrderBy(x => x.Ordem).ToList();
            }
            set { listaParametrosRelatorio = value; }
        }

        /// <summary>
        /// Every read deserializes XmlRegras again, so edits to a returned list are not kept and
        /// assignments are discarded; only AddRegras changes the stored rules.
        /// </summary>
        public virtual List<RegraRelatorio> ListaRegrasRelatorio
        {
            get
            {
                // A null or empty XmlRegras gives a new empty list rather than null.
                if(!String.IsNullOrEmpty(XmlRegras))
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ListaRegras";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;
                    XmlReader xReader = XmlReader.Create(new StringReader(XmlRegras));
                    XDocument document = XDocument.Load(xReader);
                    String xmlDocString = document.ToString(SaveOptions.None);
                    XmlSerializer s = SerializadorRegras;
                    XmlReader reader = XDocument.Parse(xmlDocString).CreateReader();
                    xReader.Close();
                    return ((List<RegraRelatorio>)s.Deserialize(reader));
                }
                else
                {
                    return new List<RegraRelatorio>();
                }
            }
            set
            {}
        }
        
        /// <summary>
        /// Works like ListaRegrasRelatorio: rebuilt from XmlRelacionamentos on each read, an empty
        /// list when there is no XML, and assignments are discarded.
        /// </summary>
        public virtual List<LigacaoRelatorio> ListaLigacoesRelatorio
        {
            get
            {
                if (!String.IsNullOrEmpty(XmlRelacionamentos))
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ListaRelacionamentos";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;
                    XmlReader xReader = XmlReader.Create(new StringReader(XmlRelacionamentos));
                    XDocument document = XDocument.Load(xReader);
                    String xmlDocString = document.ToString(SaveOptions.None);
                    XmlSerializer s = SerializadorLigacoes;
                    XmlReader reader = XDocument.Parse(xmlDocString).CreateReader();
                    xReader.Close();
                    return ((List<LigacaoRelatorio>)s.Deserialize(reader));
                }
                else
                {
                    return new List<LigacaoRelatorio>();
                }
            }
            set
            { }
        }

        /// <summary>
        /// Starts the command and parameter caches as empty lists so the getters' Count checks can
        /// run; all XML strings stay null until they are set.
        /// </summary>
        protected RelatorioBase()
        {
            ListaParametrosRelatorio = new List<ParametroRelatorio>();
            ListaRegrasRelatorio = new List<RegraRelatorio>();
            ListaComandosRelatorio = new List<ComandoRelatorio>();
            Imagens = new List<ImagemRelatorio>();
        }

        /// <summary>
        /// Only the XML string is replaced; if the parameter cache already holds items,
        /// ListaParametrosRelatorio keeps returning them.
        /// </summary>
        public virtual void AddParametros(List<ParametroRelatorio> parametros)
        {
            if (parametros != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ListaParametros";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer xSer = SerializadorParametros;
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // xsi and xsd namespace declarations to the root element.
                XmlSerializerNamespaces xEmptyNamespaces = new XmlSerializerNamespaces();
                xEmptyNamespaces.Add("", "");

                xSer.Serialize(writer, parametros, xEmptyNamespaces);
                // The writer must be closed before sw.ToString() so that buffered output is
                // flushed into the string.
                writer.Close();

                XmlParametros = sw.ToString();
            }
            else
            {
                // Null clears the stored parameters; after that the getter falls back to whatever
                // is in the cache.
                XmlParametros = null;
            }

        }

        /// <summary>
        /// Same serialization steps as AddParametros, with a ListaComandos root; null clears
        /// XmlComandos.
        /// </summary>
        public virtual void AddComandos(List<ComandoRelatorio> comandosRelatorio)
        {
            if (comandosRelatorio != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ListaComandos";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer xSer = SerializadorComandos;
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                XmlSerializerNamespaces xEmptyNamespaces = new XmlSerializerNamespaces();
                xEmptyNamespaces.Add("", "");

                xSer.Serialize(writer, comandosRelatorio, xEmptyNamespaces);
                writer.Close();

                XmlComandos = sw.ToString();
            }
            else
            {
                XmlComandos = null;
            }
        }

        /// <summary>
        /// The rules are copied into a new list before serializing; a null argument skips the copy
        /// loop through the empty fallback and clears XmlRegras.
        /// </summary>
        public virtual void AddRegras(List<RegraRelatorio> regrasRelatorio)
        {
            List<RegraRelatorio> lista = new List<RegraRelatorio>();

            foreach (RegraRelatorio regra in regrasRelatorio ?? new List<RegraRelatorio>())
            {
                lista.Add(regra);
            }

            if (regrasRelatorio != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ListaRegras";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer xSer = SerializadorRegras;
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                XmlSerializerNamespaces xEmptyNamespaces = new XmlSerializerNamespaces();
                xEmptyNamespaces.Add("", "");

                xSer.Serialize(writer, lista, xEmptyNamespaces);
                writer.Close();

                XmlRegras = sw.ToString();
            }
            else
            {
                XmlRegras = null;
            }
        }

        /// <summary>
        /// Serializes relationships under a ListaRelacionamentos root, which is the root name that
        /// ListaLigacoesRelatorio expects when reading them back.
        /// </summary>
        public virtual void AddLigacao(List<LigacaoRelatorio> ligacoesRelatorio)
        {
            if (ligacoesRelatorio != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ListaRelacionamentos";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer xSer = SerializadorLigacoes;
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                XmlSerializerNamespaces xEmptyNamespaces = new XmlSerializerNamespaces();
                xEmptyNamespaces.Add("", "");

                xSer.Serialize(writer, ligacoesRelatorio, xEmptyNamespaces);
                writer.Close();

                XmlRelacionamentos = sw.ToString();
            }
            else
            {
                XmlRelacionamentos = null;
            }
        }

        /// <summary>
        /// Does nothing unless the application has a report configuration. The added command goes
        /// only into the cached list, not into XmlComandos.
        /// </summary>
        public virtual void SetComandoConfiguracaoGeral() 
        {
            if (MvcApplication.Configuracao.ConfiguracaoRelatorio != null) 
            {
                ComandoRelatorio comando = new ComandoRelatorio();
                comando.FlagExecucao = false;
                // Ordem -1 puts this command below any command numbered from zero upward;
                // FlagExecucao is false and Id is the fixed text ConfiguracaoRelatorio.
                comando.Ordem = -1;
                comando.Id = "ConfiguracaoRelatorio";
                comando.Comando = MvcApplication.Configuracao.ConfiguracaoRelatorio.GetComandoSql();
                // Reading ListaComandosRelatorio first loads any commands from XmlComandos, so the
                // new command is appended to them rather than replacing them.
                ListaComandosRelatorio.Add(comando);

                // The check reads through the property, which also loads the parameter cache from
                // XML. A parameter is added only when no existing one has the id IdEmpresa, so a
                // second call does not duplicate it.
                if (ListaParametrosRelatorio.All(x => x.IdParametro != "IdEmpresa")) 
                {
                    ParametroRelatorio parametro = new ParametroRelatorio();
                    parametro.IdParametro = "IdEmpresa";
                    parametro.TipoParametro = ParametroRelatorio.TipoParametroEnum.Sistema;
                    parametro.TipoCampo = ParametroRelatorio.TipoCampoEnum.Inteiro;
                    parametro.ParametroSistema = ParametroRelatorio.ParametroSistemaEnum.EmpresaLogada;
                    parametro.FlagValorUnico = true;

                    // Adds to the private field, because the property returns a sorted copy and an
                    // item added there would be dropped.
                    listaParametrosRelatorio.Add(parametro);
                }

                // Same rule for IdUsuario, this time filled from the logged-in user instead of the
                // company.
                if (ListaParametrosRelatorio.All(x => x.IdParametro != "IdUsuario")) 
                {
                    ParametroRelatorio parametro = new ParametroRelatorio();
                    parametro.IdParametro = "IdUsuario";
                    parametro.TipoParametro = ParametroRelatorio.TipoParametroEnum.Sistema;
                    parametro.TipoCampo = ParametroRelatorio.TipoCampoEnum.Inteiro;
                    parametro.ParametroSistema = ParametroRelatorio.ParametroSistemaEnum.UsuarioLogado;
                    parametro.FlagValorUnico = true;

                    listaParametrosRelatorio.Add(parametro);
                }

                // Replaces any images already on the report with the configuration's custom
                // images.
                Imagens = MvcApplication.Configuracao.ConfiguracaoRelatorio.GetImagensPersonalizadas();
            }
        }
    }
}
