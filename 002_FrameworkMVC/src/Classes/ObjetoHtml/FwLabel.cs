/*
 * Builds a span element that shows text through the @label placeholder. The public constructor
 * chains to the protected template setup, then assigns the id and text.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwLabel : ObjetoHtml
    {
        protected FwLabel()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                {
                    Id = "painel",
                    Descricao = "painel",
                    Html = "<span id='@id' class='@class' style='@estilo'>@label</span>",
                    TagHtml = "span",
                    FlagObjetoSistema = false,
                    FlagSuportaCampos = false
                };
        }
        public FwLabel(string id, string label)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            // Label becomes the span's inner content through @label, not an attribute value.
            this.Label = label;
        }
    }
}
