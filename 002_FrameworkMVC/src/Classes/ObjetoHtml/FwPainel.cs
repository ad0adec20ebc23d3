/*
 * Defines a container panel: a field-supporting div template with a @camposEnvolvidos token, plus
 * a Posicionamento object that records the rows of components added through AddLinha.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
	public class FwPainel : ObjetoHtml, IObjetoContainer
	{
		protected FwPainel()
		{
			var tipoObjetoHtmlPainel = new TipoObjetoHtml();
			tipoObjetoHtmlPainel.Id = "painel";
			tipoObjetoHtmlPainel.Descricao = "painel";
			tipoObjetoHtmlPainel.Html = "<div id='@id' class='@class' title='@label' style='@estilo'>@camposEnvolvidos</div>";
			tipoObjetoHtmlPainel.TagHtml = "div";
			tipoObjetoHtmlPainel.FlagObjetoSistema = false;
			tipoObjetoHtmlPainel.FlagSuportaCampos = true;
			this.TipoObjetoHtml = tipoObjetoHtmlPainel;
			this.TamanhoColuna = 100;
			this.Posicionamento = new Posicionamento();
		}

		Posicionamento posicionamento;
		public virtual Posicionamento Posicionamento
		{
			get { return posicionamento; }
			set { posicionamento = value; }
		}

		public FwPainel(string id, string titulo)
			: this()
		{
			this.IdObjeto = id;
			this.IdHtml = id;
			this.Label = titulo;
			// Replaces the Posicionamento made by the chained constructor with a new, empty one.
			this.Posicionamento = new Posicionamento();
		}

		public virtual Posicionamento AddLinha(params object[] componentes)
		{
			// The same components go first to the base row list and then to the positioning
			// object; the Posicionamento is returned for further chaining.
			this.AddObjetoLinha(componentes);
			this.Posicionamento.AddLinha(componentes);
			return this.Posicionamento;
		}
	}
}
