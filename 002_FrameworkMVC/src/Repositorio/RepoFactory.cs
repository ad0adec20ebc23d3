/*
 * Hands out repositories that share one NHibernate session, chosen at construction between the
 * origin database and the destination database named by
 * ConfigurationApplication.ConexaoBancoAtual. Each session is opened lazily and stored in
 * HttpContext.Current.Items, so every factory and repository within the same HTTP request reuses
 * it. A session passed to the constructor takes the origin role and is not stored in the request
 * items. Without an injected session, the code needs a current HTTP request.
 */
using System.Web;
using FrameworkMVC.Code;
using NHibernate;

namespace FrameworkMVC.Repositorio
{
    public class RepoFactory
    {
        /// <summary>
        /// Fixed at construction; decides for every New* call which of the two sessions is used.
        /// </summary>
        private readonly bool _usarConexaoBancoDestino;
        private ISession _sessionOrigem;
        private ISession GetSessionOrigem()
        {
            // Lookup order: the injected or previously opened session, then the request item; only
            // when both are missing is a new session opened.
            ISession retorno = _sessionOrigem ?? (HttpContext.Current.Items["NHibernate_SessionOrigem"] as ISession);

            if (retorno == null)
            {
                var sessionFactory = NHibernateHelper.GetSessionFactory();
                // A null factory surfaces as IxviniaWebSessionException asking for a page reload
                // and a new login.
                if (sessionFactory == null)
                    throw new IxviniaWebSessionException("Sessão expirada. O servidor necessita que a página seja atualizada. Por favor informe novamente os dados de login.");
                retorno = sessionFactory.OpenSession();
                HttpContext.Current.Items["NHibernate_SessionOrigem"] = retorno;
                _sessionOrigem = retorno;
            }
            return retorno;
        }

        private ISession GetSessionDestino()
        {
            // Unlike the origin, the destination session is cached only in the request items, not
            // in a field.
            ISession retorno = (HttpContext.Current.Items["NHibernate_SessionDestino"] as ISession);

            if (retorno == null)
            {
                var sessionFactory = NHibernateHelper.GetSessionFactoryDestino(ConfigurationApplication.ConexaoBancoAtual);
                retorno = sessionFactory.OpenSession();
                HttpContext.Current.Items["NHibernate_SessionDestino"] = retorno;
            }
            return retorno;
        }

        private ISession GetSession()
        {
            return _usarConexaoBancoDestino ? GetSessionDestino() : GetSessionOrigem();
        }

        public RepoFactory()
        {
            _usarConexaoBancoDestino = false;
        }

        public RepoFactory(bool usarConexaoBancoDestino)
        {
            _usarConexaoBancoDestino = usarConexaoBancoDestino;
        }

        /// <summary>
        /// Lets callers supply the origin session; as long as it is non-null, GetSessionOrigem
        /// never touches HttpContext.
        /// </summary>
        public RepoFactory(ISession session)
        {
            _sessionOrigem = session;
            _usarConexaoBancoDestino = false;
        }

        public RepoFormulario NewRepoFormulario()
        {
            return new RepoFormulario(GetSession());
        }

        public RepoConsulta NewRepoConsulta()
        {
            return new RepoConsulta(GetSession());
        }

        public RepoTipoObjetoHtml NewRepoTipoObjetoHtml()
        {
            return new RepoTipoObjetoHtml(GetSession());
        }

        public RepoMenu NewRepoMenu()
        {
            return new RepoMenu(GetSession());
        }

        public RepoConexaoBanco NewRepoConexao()
        {
            return new RepoConexaoBanco(GetSession());
        }

        public RepoFramework NewRepoFramework()
        {
            return new RepoFramework(GetSession());
        }

        public RepoFuncoesJavascript NewRepoFuncoesJavascript()
        {
            return new RepoFuncoesJavascript(GetSession());
        }

        public RepoComandoServer NewRepoMetodosServer()
        {
            return new RepoComandoServer(GetSession());
        }

        public RepoGenerico NewRepoGenerico()
        {
            return new RepoGenerico(GetSession());
        }
        
        public RepoRelatorio NewRepoRelatorio(bool dinamico)
        {
            return new RepoRelatorio(GetSession(), dinamico);
        }

        public RepoRelatorio NewRepoRelatorio()
        {
            return new RepoRelatorio(GetSession(), false);
        }
    }
}
