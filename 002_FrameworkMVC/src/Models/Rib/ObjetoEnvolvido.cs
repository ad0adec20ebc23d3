namespace FrameworkMVC.Models.Rib
{
    /// <summary>
    /// Campo ou objeto colocado dentro de um container (painel, aba) no editor de formulários.
    /// </summary>
    public class ObjetoEnvolvido
    {
        public string Id { get; set; }

        /// <summary>
        /// "campo" para campos do formulário; os demais são objetos HTML.
        /// </summary>
        public string Tipo { get; set; }

        public int Linha { get; set; }

        public int Coluna { get; set; }
    }
}
