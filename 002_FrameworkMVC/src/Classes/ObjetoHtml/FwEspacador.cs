/*
 * Builds a spacer: a div holding a non-breaking space, with a height placeholder. The protected
 * constructor sets the template and a default line size. The public constructors chain to it and
 * then set the id and, optionally, a different size.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwEspacador : ObjetoHtml
    {
        protected FwEspacador()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                {
                    Id = "painel",
                    Descricao = "painel",
                    Html = "<div id='@id' class='@class' style='height: @height; width=100%; @estilo' >&nbsp;</div>",
                    TagHtml = "div",
                    FlagObjetoSistema = false,
                    FlagSuportaCampos = false
                };
            // 15 is the default line size. The one-argument constructor keeps it.
            this.TamanhoLinha = 15;
        }

        public FwEspacador(string  id) : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
        }

        /// <summary>
        /// altura overwrites the default after chaining. For example, new FwEspacador("x", 30) ends
        /// with TamanhoLinha 30 instead of 15.
        /// </summary>
        public FwEspacador(string id, int altura)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            this.TamanhoLinha = altura;
        }
    }
}
