namespace FrameworkMVC.Classes.ObjetoHtml
{
    /// <summary>
    /// Tipo de objeto HTML: o modelo (Html) com os marcadores @id, @label, @estilo, @class...
    /// que cada objeto do formulário substitui ao ser renderizado.
    /// </summary>
    public class TipoObjetoHtml
    {
        public virtual string Id { get; set; }

        public virtual string Descricao { get; set; }

        public virtual string Html { get; set; }

        public virtual string TagHtml { get; set; }

        /// <summary>
        /// Objeto do sistema (botões padrão, grid) que não é oferecido na montagem de formulários.
        /// </summary>
        public virtual bool FlagObjetoSistema { get; set; }

        /// <summary>
        /// Objeto que pode envolver campos (painéis, abas, group box).
        /// </summary>
        public virtual bool FlagSuportaCampos { get; set; }
    }
}
