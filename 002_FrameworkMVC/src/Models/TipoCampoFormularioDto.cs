/*
 * Copies a field type's id, description and HTML into a transfer object that holds the same three
 * values.
 */
namespace FrameworkMVC.Models
{
    public class TipoCampoFormularioDto
    {
        #region Propriedades

        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Html { get; set; }

        #endregion Propriedades

        #region Metodos

        /// <summary>
        /// Builds a new DTO on each call; a null argument throws, since its members are read
        /// directly.
        /// </summary>
        public static TipoCampoFormularioDto GetDto(Classes.ObjetoHtml.TipoCampoFormulario tipoCampoFormulario)
        {
            return new TipoCampoFormularioDto
            {
                Id = tipoCampoFormulario.Id,
                Descricao = tipoCampoFormulario.Descricao,
                Html = tipoCampoFormulario.Html
            };
        }

        #endregion Metodos
    }
}
