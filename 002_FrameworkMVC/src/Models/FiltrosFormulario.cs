namespace FrameworkMVC.Models
{
    /// <summary>
    /// Filtro informado na grid: campo, operador ("Igual", "Contenha", "No Intervalo"...) e valores.
    /// </summary>
    public class FiltrosFormulario
    {
        public string Campo { get; set; }

        public string Operador { get; set; }

        /// <summary>
        /// Valor do filtro; vários valores separados por vírgula.
        /// </summary>
        public string Valor { get; set; }

        /// <summary>
        /// Limite final dos filtros "No Intervalo".
        /// </summary>
        public string Valor2 { get; set; }
    }
}
