/*
 * Reads and saves query definitions (ConsultaSimples) and their fields (CampoConsulta) through a
 * single NHibernate session supplied by the caller. Lookups use either the session's Get by key or
 * criteria queries with the query cache turned off, and SaveConsulta wraps SaveOrUpdate in its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FrameworkMVC.Classes.Consulta;
using NHibernate;
using NHibernate.Criterion;

namespace FrameworkMVC.Repositorio
{
    public class RepoConsulta
    {
        private readonly ISession _session;

        public RepoConsulta(ISession session)
        {
            this._session = session;
        }

        public IList<ConsultaSimples> ObterListaConsultas()
        {
            ICriteria crit = _session.CreateCriteria(typeof(ConsultaSimples)).SetCacheable(false);

            var retorno = crit.List<ConsultaSimples>();

            return retorno;
        }

        public ConsultaSimples GetConsulta(int id)
        {
            // Get returns null when no row has that id, so the cast also yields null.
            var consulta = _session.Get(typeof(ConsultaSimples), id);
            return (ConsultaSimples)consulta;
        }

        public ConsultaSimples GetConsulta(string id)
        {
            ICriteria crit = _session.CreateCriteria(typeof(ConsultaSimples)).SetCacheable(false);
            crit.Add(Restrictions.Eq("Id", id)); 
            // UniqueResult returns null when nothing matches and throws when more than one row
            // matches.
            var consulta = crit.UniqueResult();
            return (ConsultaSimples)consulta;
        }

        public CampoConsulta GetCampoConsulta(string idConsulta, string id)
        {
            ICriteria crit = _session.CreateCriteria(typeof(CampoConsulta)).SetCacheable(false);
            // The parent query is loaded by its string id first, and the field is then matched on
            // both that parent and its own id.
            crit.Add(Restrictions.Eq("Consulta", GetConsulta(idConsulta)));
            crit.Add(Restrictions.Eq("IdCampo", id));
            var campo = crit.UniqueResult();
            return (CampoConsulta)campo;
        }

        public void SaveConsulta(ConsultaSimples consulta)
        {
            ITransaction trans = null;
            try
            {
                trans = _session.BeginTransaction();
                _session.SaveOrUpdate(consulta);
                trans.Commit();
            }
            catch (Exception)
            {
                // trans stays null if BeginTransaction itself throws, so a rollback is tried only
                // on a started transaction; the original exception is then rethrown.
                if (trans != null)
                    trans.Rollback();
                throw;
            }
        }
    }
}
