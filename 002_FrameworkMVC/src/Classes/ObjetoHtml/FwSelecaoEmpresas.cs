/*
 * Defines a field-supporting object of type SelecaoEmpresas with tag fwSelecaoEmpresas and an
 * empty template string; the protected constructor sets the type, and the public one copies the
 * given id into both IdObjeto and IdHtml.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwSelecaoEmpresas : ObjetoHtml
    {
        protected FwSelecaoEmpresas()
        {
            var tipoObjetoHtmlSelecaoEmpresas = new TipoObjetoHtml();
            tipoObjetoHtmlSelecaoEmpresas.Id = "SelecaoEmpresas";
            tipoObjetoHtmlSelecaoEmpresas.Descricao = "SelecaoEmpresas";
            tipoObjetoHtmlSelecaoEmpresas.Html = "";
            tipoObjetoHtmlSelecaoEmpresas.TagHtml = "fwSelecaoEmpresas";
            tipoObjetoHtmlSelecaoEmpresas.FlagObjetoSistema = false;
            tipoObjetoHtmlSelecaoEmpresas.FlagSuportaCampos = true;
            this.TipoObjetoHtml = tipoObjetoHtmlSelecaoEmpresas;
        }
        public FwSelecaoEmpresas(string id)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
        }
    }
}
