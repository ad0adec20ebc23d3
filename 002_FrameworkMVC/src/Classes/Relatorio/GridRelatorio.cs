/*
 * Holds one saved report layout and keeps its field list and pivot-grid settings as XML strings,
 * which are the stored values. The typed views ListaCamposRelatorio and ConfiguracaoPivotGrid
 * deserialize those strings on every read, and AddCampo and SetConfiguracao serialize typed values
 * back into them. XmlConfiguracao is shared: State exposes it for the Grid view and
 * ConfiguracaoPivotGrid parses it for the PivotGrid view, so TipoVisualizacao decides how the same
 * string is read. Identity rests on IdSequencia alone.
 */
#region Usings

using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

#endregion

namespace FrameworkMVC.Classes.Relatorio
{
    public class GridRelatorio
    {
        #region Atributos

        /// <summary>
        /// Kept static because an XmlSerializer built with an XmlRootAttribute is not cached by the
        /// framework. The getter and AddCampo both create it with root ListaCampos, so whichever
        /// runs first builds it for every instance.
        /// </summary>
        private static XmlSerializer serializadorCampos;

        /// <summary>
        /// Caches the ConfiguracaoPivotGrid serializer in the same way; its getter and
        /// SetConfiguracao share it.
        /// </summary>
        private static XmlSerializer serializadorConfiguracao;

        #region Propriedades

        public virtual int IdSequencia { get; set; }

        public virtual ETipoRelatorioCubo TipoRelatorio { get; set; }

        public virtual ETipoVisualizacaoRelatorio TipoVisualizacao { get; set; }

        public virtual string Titulo { get; set; }

        public virtual string IdRelatorio { get; set; }

        public virtual string IdLayout { get; set; }

        public virtual string Tabela { get; set; }

        /// <summary>
        /// Returns the XML only when TipoVisualizacao is Grid, so in PivotGrid mode it yields an
        /// empty string even when XmlConfiguracao is set. The setter writes XmlConfiguracao
        /// whatever the mode.
        /// </summary>
        public virtual string State
        {
            get { return !string.IsNullOrEmpty(XmlConfiguracao) && TipoVisualizacao == ETipoVisualizacaoRelatorio.Grid ? XmlConfiguracao : string.Empty; }
            set { XmlConfiguracao = value; }
        }

        public virtual string XmlConfiguracao { get; set; }

        public virtual string XmlCampos { get; set; }

        /// <summary>
        /// Each read builds a new list from XmlCampos, so changing the returned list changes
        /// nothing that is stored; pass the list to AddCampo to keep it. The setter discards its
        /// value.
        /// </summary>
        public virtual List<CampoRelatorio> ListaCamposRelatorio
        {
            get
            {
                if (!string.IsNullOrEmpty(XmlCampos))
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ListaCampos";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;

                    StringReader stringReader = new StringReader(XmlCampos);
                    XmlReader reader = XmlReader.Create(stringReader);
                    XDocument document = XDocument.Load(reader);
                    // The text is loaded and written back out, and the serializer then reads this
                    // reformatted copy rather than the raw string.
                    string requestString = document.ToString(SaveOptions.None);

                    XmlSerializer serializer = serializadorCampos ?? (serializadorCampos = new XmlSerializer(typeof(List<CampoRelatorio>), xRoot));
                    XmlReader readerDocumento = XDocument.Parse(requestString).CreateReader();
                    // Closes only the first reader; the serializer still reads from readerDocumento,
                    // which is built on the reparsed document.
                    reader.Close();

                    return (List<CampoRelatorio>)serializer.Deserialize(readerDocumento);
                }

                // Null or empty XmlCampos yields an empty list, never null.
                return new List<CampoRelatorio>();
            }

            set { }
        }

        public virtual ConfiguracaoPivotGrid ConfiguracaoPivotGrid
        {
            get
            {
                // Parses the shared string only in PivotGrid mode. In Grid mode the same string
                // holds grid state and is left alone.
                if (!string.IsNullOrEmpty(XmlConfiguracao) && TipoVisualizacao == ETipoVisualizacaoRelatorio.PivotGrid)
                {
                    XmlRootAttribute xRoot = new XmlRootAttribute();
                    xRoot.ElementName = "ConfiguracaoPivotGrid";
                    xRoot.Namespace = "";
                    xRoot.IsNullable = true;

                    StringReader stringReader = new StringReader(XmlConfiguracao);
                    XmlReader reader = XmlReader.Create(stringReader);
                    XDocument document = XDocument.Load(reader);
                    string requestString = document.ToString(SaveOptions.None);

                    XmlSerializer serializer = serializadorConfiguracao ?? (serializadorConfiguracao = new XmlSerializer(typeof(ConfiguracaoPivotGrid), xRoot));
                    XmlReader readerDocumento = XDocument.Parse(requestString).CreateReader();
                    reader.Close();

                    return (ConfiguracaoPivotGrid)serializer.Deserialize(readerDocumento);
                }
                else
                {
                    // In every other case this returns a fresh default object, and edits to it are
                    // lost unless it is passed to SetConfiguracao.
                    ConfiguracaoPivotGrid c = new ConfiguracaoPivotGrid();
                    return c;
                }
            }

            set { }
        }
        
        /// <summary>
        /// Replaces XmlCampos with the whole serialized list rather than appending to it. Null
        /// clears XmlCampos to null, and the getter then returns an empty list.
        /// </summary>
        public virtual void AddCampo(List<CampoRelatorio> camposRelatorio)
        {
            if (camposRelatorio != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ListaCampos";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer serializer = serializadorCampos ?? (serializadorCampos = new XmlSerializer(typeof(List<CampoRelatorio>), xRoot));
                StringWriter textWriter = new StringWriter();
                XmlWriter writer = XmlWriter.Create(textWriter);
                var ns = new XmlSerializerNamespaces();
                // Registering an empty prefix and namespace keeps the serializer from adding the
                // xsi and xsd declarations to the root element.
                ns.Add("", "");
                serializer.Serialize(writer, camposRelatorio, ns);
                writer.Close();

                XmlCampos = textWriter.ToString();
            }
            else
                XmlCampos = null;
        }
        
        /// <summary>
        /// Overwrites XmlConfiguracao, the same string State returns, so calling this in Grid mode
        /// replaces the grid state.
        /// </summary>
        public virtual void SetConfiguracao(ConfiguracaoPivotGrid configuracaoPivotGrid)
        {
            if (configuracaoPivotGrid != null)
            {
                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "ConfiguracaoPivotGrid";
                xRoot.Namespace = "";
                xRoot.IsNullable = true;

                XmlSerializer serializer = serializadorConfiguracao ?? (serializadorConfiguracao = new XmlSerializer(typeof(ConfiguracaoPivotGrid), xRoot));
                StringWriter textWriter = new StringWriter();
                XmlWriter writer = XmlWriter.Create(textWriter);
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, configuracaoPivotGrid, ns);
                writer.Close();

                XmlConfiguracao = textWriter.ToString();
            } else
                XmlConfiguracao = null;
        }

        /// <summary>
        /// Both setters are empty, so these assignments store nothing; XmlCampos and
        /// XmlConfiguracao stay null until they are set.
        /// </summary>
        public GridRelatorio()
        {
            ListaCamposRelatorio = new List<CampoRelatorio>();
            ConfiguracaoPivotGrid = new ConfiguracaoPivotGrid();
        }

        #endregion

        #endregion

        #region Métodos Sobrescritos
        /// <summary>
        /// Compares IdSequencia only and requires the exact GridRelatorio type, so a subclass
        /// instance never equals a plain one. Two unsaved objects that both have IdSequencia 0
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj) 
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(GridRelatorio)) return false; 
            return IdSequencia == ((GridRelatorio) obj).IdSequencia;
        }

        /// <summary>
        /// Matches Equals, so IdSequencia must not change while the object sits in a hash-based
        /// collection.
        /// </summary>
        public override int GetHashCode() 
        {
            return IdSequencia;
        }

        #endregion
    }
}
