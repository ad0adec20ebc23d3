/*
 * Describes a calendar element as an empty div template with @id and @estilo placeholders. The
 * public constructor chains to the protected one, which sets the template, and then stores the id.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwCalendario : ObjetoHtml
    {
        protected FwCalendario()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                {
                    Id = "Calendario",
                    Descricao = "Calendario",
                    Html = "<div id='@id' class='calendario' style='@estilo'></div>",
                    TagHtml = "div",
                    FlagObjetoSistema = false,
                    FlagSuportaCampos = false
                };

        }

        /// <summary>
        /// The same id is used for both the object id and the HTML id. Chaining first means the
        /// template already exists before these fields are assigned.
        /// </summary>
        public FwCalendario(string id) : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
        }
    }
}
