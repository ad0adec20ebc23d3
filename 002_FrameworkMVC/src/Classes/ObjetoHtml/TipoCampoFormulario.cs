/*
 * Data holder pairing a form field type's id and description with HTML markup.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class TipoCampoFormulario
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Html { get; set; }
    }
}
