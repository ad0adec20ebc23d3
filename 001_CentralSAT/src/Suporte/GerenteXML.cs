using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CentralSAT.Suporte
{
    /// <summary>
    /// Writes an object's public fields and properties as the &lt;config&gt; XML that the SAT
    /// commands take; fields left null are not written.
    /// </summary>
    public static class GerenteXML
    {
        public static string geraXML(object obj, Type tipo, LogFile log)
        {
            try
            {
                var serializador = new XmlSerializer(tipo, new XmlRootAttribute("config"));
                var semNamespace = new XmlSerializerNamespaces();
                semNamespace.Add("", "");
                var texto = new StringWriter();
                using (var escritor = XmlWriter.Create(texto, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    serializador.Serialize(escritor, obj, semNamespace);
                return texto.ToString();
            }
            catch (Exception ex)
            {
                log.write("[GerenteXML.geraXML] FALHA GERANDO XML: ", ex);
                return "";
            }
        }
    }
}
