/*
 * Holds the application's expected database version as static major, minor and patch numbers and
 * checks them against the version a RepoVersaoSistema reads through a given connection string.
 * VersaoSistemaEhValida resets and then fills the shared static results Mensagem, AtualizarBanco,
 * VersaoValida and Conexao, so they describe only the latest check. SetVersaoSistema must run
 * before it for anything other than the 1.4.3 defaults to be compared.
 */
namespace FrameworkMVC.Code
{
    using FrameworkMVC.Classes;
    using FrameworkMVC.Repositorio;

    public class ConfiguracaoVersaoSistema
    {
        public static int Versao = 1;

        public static int SubVersao = 4;

        public static int Patch = 3;

        public static string Mensagem;

        public static bool AtualizarBanco = false;

        public static bool VersaoValida = false;

        public static string Conexao;

        public static bool AtualizarBancoCliente;

        /// <summary>
        /// Shared by GetVersao and GetVersaoCliente and replaced by a new repository on every call.
        /// </summary>
        private static RepoVersaoSistema _repoVersao;

        public static void SetVersaoSistema(int versao, int subversao, int patch)
        {
            Versao = versao;
            SubVersao = subversao;
            Patch = patch;
        }

        /// <summary>
        /// Wraps any repository failure in a IxviniaWebException carrying only the original
        /// message, so the inner exception and stack trace are lost.
        /// </summary>
        public static VersaoSistema GetVersao(string connectionStringBanco)
        {
            try
            {
                _repoVersao = new RepoVersaoSistema(connectionStringBanco);
                var versao = _repoVersao.GetVersaoAtual();

                return versao;
            }
            catch (System.Exception ex)
            {
                throw new IxviniaWebException(string.Format("Ocorreram problemas ao obter a versão do banco de dados. {0}", ex.Message));
            }
        }

        public static VersaoSistema GetVersaoCliente(string connectionStringBanco)
        {
            try
            {
                _repoVersao = new RepoVersaoSistema(connectionStringBanco);
                var versao = _repoVersao.GetVersaoAtualBancoCliente();
                
                return versao;
            }
            catch (System.Exception ex)
            {
                throw new IxviniaWebException(string.Format("Ocorreram problemas ao obter a versão do banco de dados do cliente. {0}", ex.Message));
            }
        }

        public static bool VersaoSistemaEhValida(string connectionStringBanco)
        {
            Mensagem = string.Empty;
            AtualizarBanco = false;
            // Flags are cleared first, so if GetVersao throws they stay false and Conexao keeps
            // its previous value.
            VersaoValida = false;

            var versao = GetVersao(connectionStringBanco);
            Conexao = connectionStringBanco;

            if (versao.Versao == Versao
                && versao.SubVersao == SubVersao
                && versao.Patch == Patch)
            {
                VersaoValida = true;
                return true;
            }

            // Lexicographic comparison of major, then minor, then patch: database 1.3.9 against
            // system 1.4.3 sets AtualizarBanco because 3 < 4, while a newer database such as 1.5.0
            // leaves it false yet still fails the check.
            if (versao.Versao < Versao
                || (versao.Versao == Versao && versao.SubVersao < SubVersao)
                || (versao.Versao == Versao && versao.SubVersao == SubVersao && versao.Patch < Patch))
            {
                AtualizarBanco = true;
            }

            // The message contains HTML bold tags and is set whenever the versions differ, whether
            // the database is older or newer.
            Mensagem = string.Format(@"<b>Versão do Banco ({0}.{1}.{2})</b> está diferente da <b>Versão do Sistema ({3}.{4}.{5})</b>",
                            versao.Versao, versao.SubVersao, versao.Patch, Versao, SubVersao, Patch);
            return false;
        }
    }
}
