/*
 * Supplies the HTML element types a form can use, read through the caller's NHibernate session and
 * with the query cache off. Callers can get the fixed set of standard form buttons and the grid, a
 * single type by string key, or every type not flagged as a system object.
 */
using System.Collections.Generic;
using System.Web;
using FrameworkMVC.Classes.ObjetoHtml;
using NHibernate;
using NHibernate.Criterion;

namespace FrameworkMVC.Repositorio
{
    public class RepoTipoObjetoHtml
    {
        private readonly ISession _session;

        public RepoTipoObjetoHtml(ISession session)
        {
            this._session = session;
        }

        public IList<TipoObjetoHtml> ObterobjetosPadraoFormulario()
        {
            ICriteria crit = _session.CreateCriteria(typeof(TipoObjetoHtml)).SetCacheable(false);
            // Only types whose TagHtml equals one of these eight values are returned, so a new
            // standard form element must be added to this array.
            crit.Add(Restrictions.In("TagHtml", new[] { "btnNovo", "BtnCancelar", "BtnGravar", "BtnGravarDuplicar"
                                                           , "BtnGravarNovo", "BtnExcluir", "BtnSelecionar","jqxgrid" }));

            var retorno = crit.List<TipoObjetoHtml>();

            return retorno;
        }

        /// <summary>
        /// Returns null when no element type has that id.
        /// </summary>
        public TipoObjetoHtml GetTipoObjetoHtml(string id)
        {
            return _session.Get<TipoObjetoHtml>(id);
        }

        public IList<TipoObjetoHtml> ObterobjetosDisponiveisFormulario()
        {
            ICriteria crit = _session.CreateCriteria(typeof(TipoObjetoHtml)).SetCacheable(false);
            // Rows with FlagObjetoSistema true are excluded, and no ordering is added, so the list
            // comes back in whatever order the database returns.
            crit.Add(Restrictions.Eq("FlagObjetoSistema", false));
            var retorno = crit.List<TipoObjetoHtml>();
            return retorno;
        }
    }
}
