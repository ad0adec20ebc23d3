/*
 * Defines the main grid object: a system-flagged jqxgrid div whose parameterless constructor fixes
 * "jqxgrid" as both ids, sets column size 100 and places it in the PesquisaConteudo render area.
 */
using FrameworkMVC.Classes.ComandoServer;

namespace FrameworkMVC.Classes.ObjetoHtml
{
	public class FwGridPrincipal : ObjetoHtml
	{
		public FwGridPrincipal()
		{
			var tipoObjetoHtmlGrid = new TipoObjetoHtml();
			tipoObjetoHtmlGrid.Id = "jqxgrid";
			tipoObjetoHtmlGrid.Descricao = "jqxgrid";
			tipoObjetoHtmlGrid.Html = "<div id='@id' class='@class'></div>";
			tipoObjetoHtmlGrid.TagHtml = "jqxgrid";
			tipoObjetoHtmlGrid.FlagObjetoSistema = true;
			tipoObjetoHtmlGrid.FlagSuportaCampos = false;
			this.TipoObjetoHtml = tipoObjetoHtmlGrid;
			this.TamanhoColuna = 100;
			IdObjeto = "jqxgrid";
			IdHtml = "jqxgrid";
			LocalRender = FrameworkMVC.Classes.Formulario.ELocalRender.PesquisaConteudo;
		}
	}
}
