using FrameworkMVC.Classes;
using NHibernate;

namespace FrameworkMVC.Repositorio
{
    public class RepoConexaoBanco
    {
        private readonly ISession _session;

        public RepoConexaoBanco(ISession session)
        {
            this._session = session;
        }

        /// <summary>
        /// Retorna null quando não existe conexão com o id informado.
        /// </summary>
        public ConexaoBanco ObterPorId(int id)
        {
            return _session.Get<ConexaoBanco>(id);
        }
    }
}
