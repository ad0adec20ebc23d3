/*
 * Declares the identifier, form kind and search kind that a form exposes, each tagged as an XML
 * element.
 */
using System.Xml.Serialization;

namespace FrameworkMVC.Classes
{
    public interface IFormulario
    {
        [XmlElement()]
        string Id
        { get; set; }

        [XmlElement()]
        TipoFormulario TipoFormulario
        { get; set; }

        [XmlElement()]
        Formulario.ETipoPesquisa TipoPesquisa
        { get; set; }
    }
}
