/*
 * Defines two container components, a group box and a tab control, that hold other components in
 * rows. Each creates its markup template and a Posicionamento in a protected constructor. AddLinha
 * passes the same components first to the base AddObjetoLinha and then to Posicionamento.AddLinha,
 * and returns the Posicionamento for further calls.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
	using System;
	using System.Web;
	using System.Security.Principal;


	public class FwGroupBox : ObjetoHtml, IObjetoContainer
    {
        private Posicionamento posicionamento;
        protected FwGroupBox()
        {
            TipoObjetoHtml = new TipoObjetoHtml
            {
                Id = "GroupBox",
                Descricao = "GroupBox",
                Html = "<div id='@id' class='expander' style='@estilo'><div>@label</div><div>@camposEnvolvidos</div></div>",
                TagHtml = "div",
                FlagObjetoSistema = false,
                FlagSuportaCampos = true
            };
            this.TamanhoColuna = 100;
            this.Posicionamento = new Posicionamento();
        }

        /// <summary>
        /// Virtual, so a subclass override is what AddLinha writes rows into and returns.
        /// </summary>
        public virtual Posicionamento Posicionamento
        {
            set { posicionamento = value; }
            get { return posicionamento; }
        }

        public FwGroupBox(string id, string titulo)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            this.Label = titulo;
        }

        /// <summary>
        /// When simples is true, the template Html is replaced by a panel div. This must happen
        /// after this(), which assigns the default expander template.
        /// </summary>
        public FwGroupBox(string id, string titulo, bool simples)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            this.Label = titulo;

            if (simples)
                this.TipoObjetoHtml.Html = "<div id='@id' class='@class panel' title='@label' style='@estilo'><span class='labelPanel'>@label</span>@camposEnvolvidos</div>";
        }

        /// <summary>
        /// Registers the row with the base object first and then with Posicionamento; the same
        /// params array is passed to both.
        /// </summary>
        public virtual Posicionamento AddLinha(params Object[] componentes)
        {
            this.AddObjetoLinha(componentes);

            this.Posicionamento.AddLinha(componentes);

            return this.Posicionamento;
        }
    }

    public class FwTabControl : ObjetoHtml, IObjetoContainer
    {
        private Posicionamento posicionamento;
        protected FwTabControl()
        {
            TipoObjetoHtml = new TipoObjetoHtml
            {
                Id = "TabControl",
                Descricao = "TabControl",
                Html = "<div id='@id' class='tabControl @class' style='height: @height; margin-top: 15px; @estilo' >@camposEnvolvidos</div>",
                TagHtml = "div",
                FlagObjetoSistema = false,
                FlagSuportaCampos = true
            };
            this.TamanhoColuna = 100;
            this.Posicionamento = new Posicionamento();
        }

        public virtual Posicionamento Posicionamento
        {
            set { posicionamento = value; }
            get { return posicionamento; }
        }

        /// <summary>
        /// Assigns a fresh Posicionamento after this() has already created one. Nothing is added
        /// between the two, so the tab control starts with an empty layout either way.
        /// </summary>
        public FwTabControl(string id)
            : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
            
            this.Posicionamento = new Posicionamento();
        }

        public virtual Posicionamento AddLinha(params Object[] componentes)
        {
            this.AddObjetoLinha(componentes);

            this.Posicionamento.AddLinha(componentes);

            return this.Posicionamento;
        }
	}
}
