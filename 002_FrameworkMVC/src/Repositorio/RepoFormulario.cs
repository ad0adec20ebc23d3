/*
 * Reads and saves form definitions, their validations, triggers and search fields through one
 * NHibernate session handed in at construction. Reads build criteria queries with the query cache
 * turned off. Each save method wraps SaveOrUpdate in its own transaction, commits on success, and
 * on any exception rolls back and rethrows. GetListaValidacao reuses GetFormulario(string) to load
 * the form entity before filtering validations by it.
 */
using System.Collections;
using System.Collections.Generic;
using FrameworkMVC.Classes;
using NHibernate;
using NHibernate.Criterion;
using Validacao = FrameworkMVC.Classes.ObjetoHtml.Validacao;

namespace FrameworkMVC.Repositorio
{
    public class RepoFormulario
    {
        /// <summary>
        /// Every query and save here goes through this one session, so they share its first-level
        /// cache and any changes it still holds.
        /// </summary>
        private readonly ISession _session;

        public RepoFormulario(ISession session)
        {
            _session = session;
        }

        public IList<Classes.Formulario> ObterListaFormularios()
        {
            // SetCacheable(false) keeps the result out of the second-level query cache, so each
            // call reads the forms from the database.
            var criteria = _session.CreateCriteria(typeof(Classes.Formulario)).SetCacheable(false);
            IList<Classes.Formulario> retorno = criteria.List<Classes.Formulario>();
            return retorno;
        }

        public void SaveValidacoes(IEnumerable<Validacao> validacoes)
        {
            // Declared outside the try so the catch can tell whether BeginTransaction got as far
            // as returning a transaction; if BeginTransaction itself threw, t stays null and no
            // rollback is tried.
            ITransaction t = null;
            try
            {
                t = _session.BeginTransaction();
                // All validations are saved in one transaction, so a failure on any of them rolls
                // back the ones already saved.
                foreach (Validacao validacao in validacoes)
                {
                    _session.SaveOrUpdate(validacao);
                }
                t.Commit();
            }
            catch (System.Exception)
            {
                if (t != null) t.Rollback();
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }

        }

        public void SaveFormulario(Formulario formulario)
        {
            ITransaction t = null;
            try
            {
                t = _session.BeginTransaction();
                _session.SaveOrUpdate(formulario);
                t.Commit();
            }
            catch (System.Exception)
            {
                if (t != null) t.Rollback();
                throw;
            }

        }

        public void SaveTrigger(TriggerFormulario trigger)
        {
            ITransaction t = null;
            try
            {
                t = _session.BeginTransaction();
                _session.SaveOrUpdate(trigger);
                t.Commit();
            }
            catch (System.Exception)
            {
                if (t != null) t.Rollback();
                throw;
            }

        }


        /// <summary>
        /// Triggers of the form, in Ordem order.
        /// </summary>
        public IList<TriggerFormulario> GetTriggers(string idFormulario)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(TriggerFormulario)).SetCacheable(false);
            // The alias joins the Formulario association, so the restriction below can compare the
            // related form's Id.
            criteria.CreateAlias("Formulario", "f");
            criteria.Add(Restrictions.Eq("f.Id", idFormulario));
            criteria.AddOrder(Order.Asc("Ordem"));
            return criteria.List<TriggerFormulario>();
        }

        /// <summary>
        /// Search field with that id, or null; the first one when several forms use the same id.
        /// </summary>
        public CampoFormularioPesquisa GetCampoPesquisa(string idCampo)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(CampoFormularioPesquisa)).SetCacheable(false);
            criteria.Add(Restrictions.Eq("Id", idCampo));
            // With only one row fetched, UniqueResult never sees duplicates and does not throw for
            // them.
            criteria.SetMaxResults(1);
            return criteria.UniqueResult<CampoFormularioPesquisa>();
        }

        public Formulario GetFormulario(int id)
        {
            // Session.Get looks up by primary key and returns null when no form has that key.
            var retorno = (Formulario)_session.Get(typeof(Formulario), id);
            return retorno;
        }

        public Formulario GetFormulario(string id)
        {
            ICriteria criteriaFormulario = _session.CreateCriteria(typeof(Formulario)).SetCacheable(false);
            criteriaFormulario.Add(Restrictions.Eq("Id", id));
            // UniqueResult returns null when no form matches and throws when more than one form
            // has this Id.
            var retorno = (Formulario)criteriaFormulario.UniqueResult();
            return retorno;
        }

        /// <summary>
        /// Obtem a Lista de Validações por Formulario a partir do IdFormulario
        /// </summary>
        /// <param name="idFormulario">Id do Formulario a ser procurado lista de validação</param>
        /// <returns>Lista de Validações</returns>
        public IList<Validacao> GetListaValidacao(string idFormulario)
        {
            // The restriction below compares the Formulario association with an entity, so the
            // form is loaded first and matched through its identifier.
            Formulario objFormulario = GetFormulario(idFormulario);
            ICriteria criteriaValidacao = _session.CreateCriteria(typeof(Validacao)).SetCacheable(false);
            criteriaValidacao.Add(Restrictions.Eq("Formulario", objFormulario));

            var retorno = criteriaValidacao.List<Validacao>();

            return retorno;
        }

    }
}
