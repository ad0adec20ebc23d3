using System.Data;
using System.Data.SqlClient;
using System.Web;
using FrameworkMVC.Classes.ComandoServer;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Log dos comandos (ComandoServer / ComandoFormulario). Com o log de usuário ligado, o comando
    /// recebe um número de log (@idLog), que o próprio comando usa nas linhas que grava, e o
    /// cabeçalho do log (usuário, empresa, máquina) é gravado com esse número depois da execução.
    /// </summary>
    public class GravacaoLogComandoBase
    {
        private readonly ComandoBase _comandoBase;
        private readonly SqlConnection _conexao;

        public GravacaoLogComandoBase(ComandoBase comandoBase, SqlConnection conexao)
        {
            _comandoBase = comandoBase;
            _conexao = conexao;
        }

        /// <summary>
        /// Próximo número de log, ou 0 quando o log de usuário está desligado.
        /// </summary>
        public int GetIdLog()
        {
            if (!MvcApplication.Configuracao.ParametrosSistema.GravarLogUsuario)
                return 0;

            return MvcApplication.GravacaoLogFormulario.GetSequenciaLog(GetCommand());
        }

        public void ProcessarGravarLog(int idLog)
        {
            var abriuConexao = _conexao.State == ConnectionState.Closed;
            var command = GetCommand();
            MvcApplication.GravacaoLogFormulario.InsereCabecalhoLog(idLog, command, "");
            if (abriuConexao)
                _conexao.Close();
        }

        /// <summary>
        /// Comando na conexão do executor, dentro da transação da sessão quando ela é dessa conexão.
        /// </summary>
        private SqlCommand GetCommand()
        {
            var transacao = HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["SqlTransaction"] as SqlTransaction : null;
            return new SqlCommand
            {
                Connection = _conexao,
                Transaction = transacao != null && transacao.Connection == _conexao ? transacao : null,
                CommandTimeout = 0
            };
        }
    }
}
