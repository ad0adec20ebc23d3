/*
 * Loads Usuario and Empresa entities by integer key through the NHibernate session supplied by the
 * caller.
 */
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes;
using NHibernate;
using NHibernate.Criterion;

namespace FrameworkMVC.Repositorio
{
    public class RepoGenerico
    {
        private readonly ISession _session;

        public RepoGenerico(ISession session)
        {
            this._session = session;
        }

        public Usuario GetUsuario(int idUsuario)
        {
            // Get returns null when no entity has that key, and it may return an instance the
            // session already holds without querying.
            var usuario = _session.Get<Usuario>(idUsuario);
            return usuario;
        }

        public Empresa GetEmpresa(int idEmpresa)
        {
            return _session.Get<Empresa>(idEmpresa);
        }
    }
}
