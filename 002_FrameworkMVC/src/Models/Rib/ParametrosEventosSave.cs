namespace FrameworkMVC.Models.Rib
{
    /// <summary>
    /// Carries one event's script settings, with separate functions for the system side and the
    /// client side.
    /// </summary>
    public class ParametrosEventosSave
    {

        /// <summary>
        /// Id do Evento do Objeto
        /// </summary>
        public int IdEvento { get; set; }


        /// <summary>
        /// Nome do Evento do Objeto
        /// </summary>
        public string NomeEvento { get; set; }


        /// <summary>
        /// Ação Script do Sistema
        /// </summary>
        public string FuncaoJavascriptSistema { get; set; }


        /// <summary>
        /// Ação Script do Cliente
        /// </summary>
        public string FuncaoJavascriptCliente { get; set; }

    }
}
