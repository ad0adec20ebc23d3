using System;
using FrameworkMVC.Code;
using FrameworkMVC.ServiceLog.Modelo;
using NHibernate;

namespace FrameworkMVC.ServiceLog.Repositorio
{
    public class RepoLogUsuario
    {
        private readonly ISession _session;

        /// <summary>
        /// The session belongs to the caller; this class never opens or disposes it.
        /// </summary>
        public RepoLogUsuario(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Saves in its own transaction; any failure rolls back and is rethrown as
        /// IxviniaWebException holding only the original message.
        /// </summary>
        public void Salvar(LogUsuario logUsuario)
        {
            ITransaction transaction = null;
            try
            {
                transaction = _session.BeginTransaction();
                _session.SaveOrUpdate(logUsuario);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // transaction stays null when BeginTransaction itself throws, so there is nothing
                // to roll back.
                if (transaction != null)
                    transaction.Rollback();
                throw new IxviniaWebException(string.Format("Erro ao salvar log usuário: {0}", ex.Message));
            }
        }

    }
}
