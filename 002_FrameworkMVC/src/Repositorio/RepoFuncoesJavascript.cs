using System.Collections;
using FrameworkMVC.Classes.ObjetoHtml;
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

		/// <summary>
		/// Returns null when no function has that id.
		/// </summary>
		public FuncaoJavascript GetFuncao(string id)
		{
			return _session.Get<FuncaoJavascript>(id);
		}

		/// <summary>
		/// Returns null when no event has that id.
		/// </summary>
		public EventoObjeto GetEvento(int idEvento)
		{
			return _session.Get<EventoObjeto>(idEvento);
		}

	}
}
