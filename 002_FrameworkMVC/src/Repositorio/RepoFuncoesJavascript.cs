using System.Collections;
using NHibernate;

namespace FrameworkMVC.Repositorio
{
	public class RepoFuncoesJavascript
	{
		private readonly ISession _session;

		public RepoFuncoesJavascript(ISession session)
		{
			_session = session;
		}

		/// <summary>
		/// A null tag is sent as empty text; results come from dbo.fwGetEventos, ordered by
		/// descricao.
		/// </summary>
		public IList GetEventos(string tagHtml)
		{
			var query = _session.CreateSQLQuery("Select descricao From dbo.fwGetEventos(:tagHtml) Order by descricao");
			query.SetString("tagHtml", tagHtml ?? string.Empty);

			return query.List();

		}

	}
}
