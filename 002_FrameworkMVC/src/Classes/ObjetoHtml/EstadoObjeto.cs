/*
 * Data holder pairing a form id and an object id with a state string.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class EstadoObjeto
    {
        public string IdFormulario { get; set; }
        public string IdObjeto { get; set; }
        public string Estado { get; set; }
    }
}
