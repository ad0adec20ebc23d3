namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    /// <summary>
    /// Comando SQL de um relatório; Id é o nome da tabela do DataSet do relatório.
    /// </summary>
    public class ComandoRelatorio
    {
        public string Id { get; set; }

        public string Comando { get; set; }

        public int Ordem { get; set; }

        /// <summary>
        /// Indica se o comando é executado ao gerar o relatório.
        /// </summary>
        public bool FlagExecucao { get; set; }
    }
}
