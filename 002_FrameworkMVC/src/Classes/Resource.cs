/*
 * Turns the XML text stored with a resource into a list of configuration items, using an
 * XmlSerializer whose root element is ListaConfiguracao with no namespace. The list is rebuilt
 * from XmlConfiguracao on every read, so the caller always gets a fresh list.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes
{
    public class Resource
    {
        public int IdResource { get; set; }
        public Formulario Formulario { get; set; }
        public string XmlConfiguracao { get; set; }

        public virtual List<ItemConfiguracao> ListaConfiguracao
        {
            get
            {
                // Null or empty XML gives an empty list instead of an error; malformed XML makes
                // XDocument.Load throw.
                if (!string.IsNullOrEmpty(XmlConfiguracao))
                {
                    var root = new XmlRootAttribute();
                    root.ElementName = "ListaConfiguracao";
                    root.Namespace = "";
                    root.IsNullable = true;
                    var sreader = new StringReader(XmlConfiguracao);
                    var reader = XmlReader.Create(sreader);
                    var doc = XDocument.Load(reader);
                    // The XML is loaded, written back to text and parsed again, so the serializer
                    // reads from a new XDocument reader rather than the original string reader.
                    string s = doc.ToString(SaveOptions.None);
                    // The custom root makes the serializer expect a ListaConfiguracao element in
                    // place of the default ArrayOfItemConfiguracao root.
                    var ser = new XmlSerializer(typeof(List<ItemConfiguracao>), root);
                    XmlReader read = XDocument.Parse(s).CreateReader();
                    reader.Close();
                    return (List<ItemConfiguracao>)ser.Deserialize(read);
                }
                return new List<ItemConfiguracao>();
            }
            set {}
        }
    }
}
