/*
 * Empty base class whose XmlInclude attributes let XmlSerializer handle the three listed derived
 * types.
 */
namespace FrameworkMVC.Classes
{
    [System.Xml.Serialization.XmlInclude(typeof(Consulta.ConsultaSimples))]
    [System.Xml.Serialization.XmlInclude(typeof(Formulario))]
    [System.Xml.Serialization.XmlInclude(typeof(Menu))]
    public class ObjetoBase
    {
    }
}
