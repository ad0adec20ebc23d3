/*
 * Builds an img element whose template places @label in the src attribute. The public constructor
 * chains to the protected one, which sets the template and a column size of 100, then assigns the
 * id and image.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwImagem : ObjetoHtml
    {
        protected FwImagem()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                {
                    Id = "Imagem",
                    Descricao = "Imagem",
                    Html = "<img src='@label' class='@class' id='@id' style='@estilo'/>",
                    TagHtml = "img",
                    FlagObjetoSistema = false,
                    FlagSuportaCampos = true
                };
            TamanhoColuna = 100;
        }

        public FwImagem(string id, string imagem)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            // The image value goes into Label because the template's @label placeholder sits in
            // src, so Label holds the image path or URL.
            this.Label = imagem;
        }
    }
}
