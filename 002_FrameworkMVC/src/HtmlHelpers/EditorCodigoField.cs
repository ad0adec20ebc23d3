/*
 * Renders a form field as a codeSrc div that holds the field's text, HTML-encoded, inside a
 * labelled column div. Unlike the input-based fields, it also sets the column's height from
 * Tamanho. The text shown is Valor when it is non-empty, and otherwise the field's ValorInicial.
 */
using System;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class EditorCodigoField : HtmlGenerator
    {
        public EditorCodigoField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            string mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;
            // ApenasLeitura adds a disabled attribute, which here goes on the codeSrc div rather
            // than on an input.
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";

            string campoFormId = "";
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela;
            
            var strbuilder = new StringBuilder();
            // A zero value means unset for both sizes: Tamanho 0 gives height auto and Tamanho 300
            // gives 300px, while TamanhoColuna 0 gives width 100%.
            strbuilder.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna)
                + "%; height: " + (campo.Tamanho == 0 ? "auto" : campo.Tamanho.ToString() + "px")
                + "; background-color: transparent;'>");

            if (campo.Requerido)
                strbuilder.Append("<span class='campo-requerido'>*</span>");
            if (campo.Label != "")
                strbuilder.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>");
            strbuilder.Append("<div class='form-item'>");
            // The id carries the [] suffix for inline forms, just like the name of the input-based
            // fields.
            strbuilder.Append(string.Format("<div id='{0}' style='width: 100%; height: 100%;' class='codeSrc {1}' {2} form='{3}' title='{4}'> ",
                                          campoFormId, mascara, readOnly, campo.Formulario.Id, campo.Label));
            // Encoding keeps code text from being parsed as markup, so '<b>' is shown literally as
            // &lt;b&gt;.
            strbuilder.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor));
            strbuilder.Append("</div>");
            strbuilder.Append("</div>");
            strbuilder.Append("</div>");
            return strbuilder.ToString();
        }
    }
}
