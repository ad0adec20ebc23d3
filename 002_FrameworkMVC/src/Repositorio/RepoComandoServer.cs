/*
 * Runs NHibernate reads and writes for ComandoServer records over one session supplied by the
 * caller, plus raw SQL queries; lookups bypass the query cache and saves run in their own
 * transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkMVC.Classes.ComandoServer;
using NHibernate;
using NHibernate.Criterion;

namespace FrameworkMVC.Repositorio
{
    public class RepoComandoServer
    {
        private readonly ISession _session;

        public RepoComandoServer(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Executes the text as native SQL, without parameters, and returns the rows untyped.
        /// </summary>
        public IList GetRegistros(string sql)
        {
            ISQLQuery consulta = _session.CreateSQLQuery(sql);
            return consulta.List();
        }

        /// <summary>
        /// Retorna null quando não existe o comando no grupo informado.
        /// </summary>
        public ComandoServer GetComando(string grupoComando, string nomeComando)
        {
            // Disabling the query cache makes every lookup hit the database; UniqueResult throws
            // if the group and name match more than one row.
            ICriteria criteria = _session.CreateCriteria(typeof(ComandoServer)).SetCacheable(false);
            criteria.Add(Restrictions.Eq("GrupoComando", grupoComando));
            criteria.Add(Restrictions.Eq("NomeComando", nomeComando));
            return criteria.UniqueResult<ComandoServer>();
        }

        public IList<ComandoServer> GetTodosComandos()
        {
            return _session.CreateCriteria(typeof(ComandoServer)).SetCacheable(false).List<ComandoServer>();
        }

        public void SalvarComandoServer(ComandoServer comandoServer)
        {
            ITransaction transacao = null;
            try
            {
                // BeginTransaction can itself throw and leave transacao null, which is why the
                // rollback checks it; SaveOrUpdate inserts or updates depending on the entity's
                // identifier.
                transacao = _session.BeginTransaction();
                _session.SaveOrUpdate(comandoServer);

                transacao.Commit();
            }
            catch (Exception)
            {
                //Desfazer a transacao caso tenha algo errado.
                if (transacao != null)
                    transacao.Rollback();
                throw;
            }
        }
    }
}
