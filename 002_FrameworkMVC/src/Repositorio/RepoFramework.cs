/*
 * Executes caller-written native SQL through an NHibernate session, binding named parameters from
 * a dictionary, both for reads that return untyped rows and for writes that report whether any row
 * changed.
 */
using System.Collections;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Transform;

namespace FrameworkMVC.Repositorio
{
    public class RepoFramework
    {
        private ISession _session;

        public RepoFramework(ISession session)
        {
            _session = session;
        }

        public IList Select(string comandoSql)
        {
            return Select(comandoSql, null);
        }

        public IList Select(string comandoSql, Dictionary<string, object> parametros)
        {
            // Every '@' becomes ':', NHibernate's named-parameter prefix, so 'WHERE id = @id'
            // turns into ':id' and is bound by the key 'id'.
            comandoSql = comandoSql.Replace("@", ":");
            ISQLQuery consulta = _session.CreateSQLQuery(comandoSql);
            if (parametros != null)
            {
                foreach (var kvp in parametros)
                {
                    consulta.SetParameter(kvp.Key, kvp.Value);
                }
            }
            var lista = consulta.List();
            return lista;
        }

        public bool InsertUpdate(string comandoSql, Dictionary<string, object> parametros)
        {
            comandoSql = comandoSql.Replace("@", ":");
            ISQLQuery consulta = _session.CreateSQLQuery(comandoSql);
            if (parametros != null)
            {
                foreach (var kvp in parametros)
                {
                    consulta.SetParameter(kvp.Key, kvp.Value);
                }
            }

            var retorno = consulta.ExecuteUpdate();
            // ExecuteUpdate returns the affected-row count; 3 gives true, 0 gives false.
            return retorno > 0;
        }
    }
}
