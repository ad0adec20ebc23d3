/*
 * Copies an EventoObjeto's four event fields into a flat EventoObjetoDto; EventoObjetoModel
 * declares no members.
 */
using FrameworkMVC.Classes.ObjetoHtml;
using System.Web;

namespace FrameworkMVC.Models
{
    public class EventoObjetoModel
    {

    }

	public class EventoObjetoDto
	{
		public int IdEvento { get; set; }
		public string NomeEvento { get; set; }
		public string MetodoSistema { get; set; }
		public string MetodoCliente { get; set; }

		/// <summary>
		/// Copies each property by plain assignment; a null eventoObjeto throws
		/// NullReferenceException.
		/// </summary>
		public static EventoObjetoDto GetDto(EventoObjeto eventoObjeto) {
			return new EventoObjetoDto() {
				IdEvento = eventoObjeto.IdEvento,
				NomeEvento = eventoObjeto.NomeEvento,
				MetodoSistema = eventoObjeto.MetodoSistema,
				MetodoCliente = eventoObjeto.MetodoCliente
			};
		}
	}

}
