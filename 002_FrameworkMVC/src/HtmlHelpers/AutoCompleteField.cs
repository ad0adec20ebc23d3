/*
 * Renders a form field as a text input with the autocomplete CSS class, inside a column div with
 * an optional required asterisk and label. The markup is appended to a StringBuilder in document
 * order, so every div opened above must be matched by the closing appends at the end.
 */
using System;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class AutoCompleteField : HtmlGenerator
    {
        public AutoCompleteField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            // Required fields get the extra class requerido after the mask classes; for example,
            // mask 'data' becomes 'data requerido'.
            string mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";

            var strbuilder = new StringBuilder();
            // A column width of 0 means unset and falls back to 100%; for example, 50 gives width:
            // 50%.
            strbuilder.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna)
                + "%; background-color: transparent;'>");
            
            if (campo.Requerido)
                strbuilder.Append("<span class='campo-requerido'>*</span>");
            if (campo.Label != "")
                strbuilder.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "' >" + campo.Label + "</div>");
            
            strbuilder.Append("<div class='form-item'>");

            string campoId = "";
            // Inline forms repeat rows, so the name gets a [] suffix: form 'f1' with field 'nome'
            // yields 'f1_nome[]' instead of 'f1_nome'.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela;

            strbuilder.Append(string.Format("<input type='text' name='{0}' id='{1}' form='{2}' title='{3}'",
                                              campoId, campoId, campo.Formulario.Id, campo.Label));
            strbuilder.Append(string.Format("class='autocomplete {0}' {1} />", mascara, readOnly));
            
            strbuilder.Append("</div>");
            strbuilder.Append("</div>");
            return strbuilder.ToString();
        }
    }
}
