/*
 * Builds three page components on ObjetoHtml. Each sets its markup template and type flags in a
 * protected parameterless constructor, and every public constructor chains to that constructor
 * with this(). FwFormularioIFrame and FwConsultaIFrame render as iframe templates with
 * @-placeholders such as @id, @src, @label, @estilo and @class, and neither of them supports
 * fields. FwFormularioDetail renders as a div with class divDetail and does support fields. The
 * public constructors then store one id as both IdObjeto and IdHtml, along with the label, the
 * referenced form or query, and its cshtml flag.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
	using System.Web;


	public class FwFormularioIFrame : ObjetoHtml
    {
        /// <summary>
        /// Protected, so instances come only from the public constructors, which run this first. It
        /// fixes the iframe template, the form tag and a column size of 100 before any id is
        /// assigned.
        /// </summary>
        protected FwFormularioIFrame()
        {
            TipoObjetoHtml = new TipoObjetoHtml
            {
                Id = "Formulario",
                Descricao = "Formulario",
                Html = "<iframe id='@id' src='@src' title='@label' width='100%' height='auto;' frameborder='0' style='border: none; min-width: 96%; padding-bottom: 10px; @estilo' class='@class'></iframe>",
                TagHtml = "form",
                FlagObjetoSistema = false,
                FlagSuportaCampos = false
            };
            this.TamanhoColuna = 100;
        }

        public FwFormularioIFrame(string id, string titulo, string formulario, bool flagFormularioCshtml)
            : this()
        {
            IdObjeto = id;
            IdHtml = id;
            IdFormularioRef = formulario;
            FlagFormularioCshtml = flagFormularioCshtml;
            Label = titulo;
        }
	}

	public class FwConsultaIFrame : ObjetoHtml
    {
        protected FwConsultaIFrame()
        {
            // Same shape as the form iframe, except that the height attribute comes from an
            // @height placeholder instead of the fixed auto value.
            TipoObjetoHtml = new TipoObjetoHtml
            {
                Id = "Consulta",
                Descricao = "Consulta",
                Html = "<iframe id='@id' src='@src' title='@label' width='100%' height='@height;' frameborder='0' style='border: none; min-width: 96%; padding-bottom: 10px; @estilo' class='@class'></iframe>",
                TagHtml = "form",
                FlagObjetoSistema = false,
                FlagSuportaCampos = false
            };
            this.TamanhoColuna = 100;
        }

        public FwConsultaIFrame(string id, string titulo, string consulta, bool flagConsultaCshtml)
            : this()
        {
            IdObjeto = id;
            IdHtml = id;
            IdConsultaRef = consulta;
            FlagFormularioCshtml = flagConsultaCshtml;
            Label = titulo;
        }
	}

    public class FwFormularioDetail : ObjetoHtml
    {
        protected FwFormularioDetail()
        {
            // Uses the TipoObjetoHtmlFormularioDetail subtype instead of a plain TipoObjetoHtml,
            // so the five-argument constructor can cast back to it and set
            // FlagExcluirAoExcluirRegistroPai.
            TipoObjetoHtmlFormularioDetail auxTipo = new TipoObjetoHtmlFormularioDetail();
            auxTipo.Id = "FormularioDetail";
            auxTipo.Descricao = "FormularioDetail";
            auxTipo.Html = "<div id='@id' title='@label' width='100%' height='100%' style='border: none; min-width: 96%; padding-bottom: 10px; @estilo' class='divDetail @class' rel='@rel'></div>";
            auxTipo.TagHtml = "div";
            auxTipo.FlagObjetoSistema = false;
            auxTipo.FlagSuportaCampos = true;
            this.TipoObjetoHtml = auxTipo;
            this.TamanhoColuna = 100;
        }

        public FwFormularioDetail(string id, string titulo, string formulario, bool flagFormularioCshtml)
            : this()
        {
            IdObjeto = id;
            IdHtml = id;
            IdFormularioRef = formulario;
            FlagFormularioCshtml = flagFormularioCshtml;
            Label = titulo;
        }

        /// <summary>
        /// Same as the four-argument constructor, plus FlagExcluirAoExcluirRegistroPai, which is
        /// stored on the template object and not on the component. The as cast relies on this()
        /// having just assigned the detail subtype.
        /// </summary>
        public FwFormularioDetail(string id, string titulo, string formulario, bool flagFormularioCshtml, bool flagExcluirAoExcluirRegistroPai)
            : this()
        {
            IdObjeto = id;
            IdHtml = id;
            IdFormularioRef = formulario;
            FlagFormularioCshtml = flagFormularioCshtml;
            Label = titulo;
            (this.TipoObjetoHtml as TipoObjetoHtmlFormularioDetail).FlagExcluirAoExcluirRegistroPai = flagExcluirAoExcluirRegistroPai;
        }
    }
}
