namespace FrameworkMVC.Classes.ObjetoHtml
{
    /// <summary>
    /// Form-object type used for detail forms.
    /// </summary>
    public class TipoObjetoHtmlFormularioDetail : TipoObjetoHtml
    {
        /// <summary>
        /// Flag que indica se deve excluir o registro atual caso seja excluído o registro
        /// pai. Diz respeito sempre a registros de detalhes.
        /// </summary>
        public virtual bool FlagExcluirAoExcluirRegistroPai { get; set; }
    }
}
