/*
 * Holds an operation's result (success flag, message code, optional payload and custom text), and
 * ToObject resolves the code into a formatted message from the application configuration.
 */
using FrameworkMVC.Configs;
using System.Linq;

namespace FrameworkMVC.Classes
{
    public class ConfirmEvento
    {
        #region Propriedades


        public bool Sucesso { get; set; }
        public string CodMensagem { get; set; }
        /// <summary>
        /// Null until ToObject is called, and still null afterwards if no configured message
        /// matches the code.
        /// </summary>
        public Mensagem Mensagem { get; private set; }
        public object Objeto { get; set; }
        public string MensagemPersonalizada { get; set; }
        #endregion

        public ConfirmEvento()
        {
            Sucesso = true;
            CodMensagem = "";
            MensagemPersonalizada = "";
        }

        public ConfirmEvento(string codMensagem)
            : this()
        {
            Sucesso = true;
            CodMensagem = codMensagem;
            MensagemPersonalizada = "";
        }
        public void ToObject()
        {
            // Codes are compared case-insensitively under the invariant culture, and if several
            // messages share a code, the first listed one wins.
            Mensagem = MvcApplication.Configuracao.MensagensFormatadas.FirstOrDefault(x => x.Codigo.Equals(CodMensagem, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
