using System;
using System.Collections;
using FrameworkMVC.Classes.ComandoServer;
using FrameworkMVC.Classes.ReferenciaTabela;
using NHibernate;

namespace FrameworkMVC.Repositorio
{
    public class RepoComandoServer
    {
        private readonly ISession _session;

        public RepoComandoServer(ISession session)
        {
            _session = session;
        }

        public IList GetRegistros(string sql)
        {
            // Runs the SQL as given, with no parameters.
            ISQLQuery consulta = _session.CreateSQLQuery(sql);
            return consulta.List();
        }

        public void SalvarComandoServer(ComandoServer comandoServer)
        {
            ITransaction transacao = null;
            try
            {
                transacao = _session.BeginTransaction();
                _session.SaveOrUpdate(comandoServer);

                transacao.Commit();
            }
            catch (Exception)
            {
                //Desfazer a transacao caso tenha algo errado.
                if (transacao != null)
                    transacao.Rollback();
                // Rethrows with "throw;" so the caller sees the original stack trace.
                throw;
            }
        }
    }
}
