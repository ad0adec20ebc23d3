/*
 * Builds an anchor element. The protected constructor leaves the HTML empty, and the public
 * constructor writes a template for each instance from its link, click and new-page arguments.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwLink : ObjetoHtml
    {
        protected FwLink()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                {
                    Id = "link",
                    Descricao = "link",
                    Html = "",
                    TagHtml = "a",
                    FlagObjetoSistema = false,
                    FlagSuportaCampos = false
                };
        }
        public FwLink(string id, string label,string link, string comandoClick, bool abrirOutraPagina)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            this.Label = label;
            // A null or empty link becomes '#'. target='_blank' is added only when
            // abrirOutraPagina is true, and onClick only when comandoClick is non-empty. For
            // example, a null link with comandoClick "f()" yields href='#' ... onClick = 'f()'.
            // The @id, @class, @estilo and @label placeholders stay in the template.
            this.TipoObjetoHtml.Html = 
                $"<a href='{(string.IsNullOrEmpty(link) ? "#" : link)}' {(abrirOutraPagina ? "target='_blank'" : "")} {(string.IsNullOrEmpty(comandoClick) ? "" : "onClick = '" + comandoClick + "'")} id='@id' class='@class' style='@estilo'>@label</a>";
        }
    }
}
