using System;
using FrameworkMVC.Code;
using FrameworkMVC.ServiceLog.Modelo;
using NHibernate;

namespace FrameworkMVC.ServiceLog.Repositorio
{
    public class RepoLogAplicacao
    {
        private readonly ISession _session;

        public RepoLogAplicacao(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Saves in its own transaction. On failure it rolls back and throws IxviniaWebException
        /// carrying only the inner message, so the original stack trace is lost.
        /// </summary>
        public void Salvar(LogAplicacao logAplicacao)
        {
            ITransaction transacao = null;
            try
            {
                transacao = _session.BeginTransaction();
                _session.SaveOrUpdate(logAplicacao);
                transacao.Commit();
            }
            catch(Exception e)
            {
                if(transacao != null) transacao.Rollback();
                throw new IxviniaWebException($"Ocorreram problemas ao salvar o log da aplicação.{Environment.NewLine}Exceção: {e.Message}");
            }
        }
    }
}
