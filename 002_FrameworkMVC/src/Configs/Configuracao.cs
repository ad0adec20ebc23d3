/*
 * Loads, refreshes and saves the application settings (system parameters, menu tree and formatted
 * messages) as XML in Configs/Config.xml under the application base directory. ObterConfig reads
 * that file into a new instance and falls back to an empty Configuracao when the file is absent.
 * AtualizarMenu rereads the file and copies only the menu into the shared
 * MvcApplication.Configuracao. The layout getters read master page names from ParametrosSistema,
 * and SalvarConfig writes the current instance back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace FrameworkMVC.Configs
{
    public class Configuracao : ICloneable
    {

        // Gets and sets 

        public ParametrosSistema ParametrosSistema { get; set; }

        public List<MenuConfig> MenuAplicacao { get; set; }

        public List<Mensagem> MensagensFormatadas { get; set; }

        /// <summary>
        /// Not serialized, so this is null after ObterConfig and is left out of the file written by
        /// SalvarConfig.
        /// </summary>
        [XmlIgnore]
        public Classes.Relatorio.ConfiguracaoRelatorio ConfiguracaoRelatorio { get; set; }

        /// <summary>
        /// Ignores the state of the instance it is called on and returns a separate object.
        /// </summary>
        public Configuracao ObterConfig()
        {
            // Obtem as configuracoes da aplicacao

            var config = new Configuracao();

            var directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            var file = Path.Combine(directoryPath, "Config.xml");


            // The folder is created even when no file exists, in which case an empty configuration
            // is returned.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            if (File.Exists(file))
            {
                using (XmlReader xmlReader = XmlReader.Create(file))
                {
                    try
                    {
                        var xmlSerializer = new XmlSerializer(typeof(Configuracao));
                        config = xmlSerializer.Deserialize(xmlReader) as Configuracao;
                        xmlReader.Close();
                    }
                    catch (Exception)
                    {
                        xmlReader.Close();
                        // Malformed XML is rethrown, so the empty-configuration fallback only
                        // covers a missing file or a null result.
                        throw;
                    }
                }
            }

            if (config != null)
                return config;
            else
                return new Configuracao();
        }

        /// <summary>
        /// Atualiza o menu no app.
        /// </summary>
        public static void AtualizarMenu()
        {
            // Obtem as configuracoes da aplicacao

            var directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            var file = Path.Combine(directoryPath, "Config.xml");

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            Configuracao config = null;
            if (File.Exists(file))
            {
                using (XmlReader xmlReader = XmlReader.Create(file))
                {
                    try
                    {
                        var xmlSerializer = new XmlSerializer(typeof(Configuracao));
                        config = xmlSerializer.Deserialize(xmlReader) as Configuracao;
                        xmlReader.Close();
                    }
                    catch (Exception)
                    {
                        xmlReader.Close();
                        throw;
                    }
                }
            }

            // When the file is missing, the shared menu keeps its current value.
            if (config != null)
            {
                MvcApplication.Configuracao.MenuAplicacao = config.MenuAplicacao;
                // Needs a live HTTP request, since HttpContext.Current is used; clearing the
                // cached per-session menu keeps the old one from being served.
                HttpContext.Current.Session["MenuUsuario"] = null;
            }
        }

        public virtual string ObterMasterPagePadrao()
        {
            // Throws a NullReferenceException when ParametrosSistema is null, as in an empty
            // fallback configuration.
            return ParametrosSistema.MasterPagePadrao;
        }

        public virtual string ObterMasterPageConsultaPadrao()
        {
            return ParametrosSistema.MasterPageConsultaPadrao;
        }

        public virtual string ObterMasterPageDetailPadrao()
        {
            return ParametrosSistema.MasterPageDetailPadrao;
        }

        /// <summary>
        /// For example, detail true returns the detail master page and false returns the default
        /// one; subclass overrides of the Obter methods also apply here.
        /// </summary>
        public virtual string GetLayoutPadrao(bool detail)
        {
            // Caso a tela siga o padrão de detail...
            if (detail)
                return ObterMasterPageDetailPadrao();

            return ObterMasterPagePadrao();
        }

        public virtual string GetLayoutConsultaPadrao()
        {
            return ObterMasterPageConsultaPadrao();
        }

        public void SalvarConfig()
        {
            // The Configs folder is not created here, and an existing file is overwritten.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs/Config.xml");

            using (XmlWriter xmlWriter = XmlWriter.Create(path))
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(Configuracao));
                    var ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps the default xsi and
                    // xsd declarations off the root element.
                    ns.Add("", "");
                    xmlSerializer.Serialize(xmlWriter, this, ns);
                    xmlWriter.Close();
                }
                catch (Exception)
                {
                    xmlWriter.Close();
                    throw;
                }
            }
        }

        public object Clone()
        {
            // Shallow copy: the lists and ParametrosSistema are shared with the original.
            return this.MemberwiseClone();
        }
    }
}
