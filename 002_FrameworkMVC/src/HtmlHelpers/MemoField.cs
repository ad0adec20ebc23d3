/*
 * Renders a form field as a four-row textarea inside a column div whose width is TamanhoColuna
 * percent, with an optional required marker and a label above it. The name and id come from the
 * form id and the column, with "[]" added on inline forms. The content is Valor, or the processed
 * initial value when Valor is empty. Rendering a query parameter is not supported.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Services;

namespace FrameworkMVC.HtmlHelpers
{
    public class MemoField : HtmlGenerator
    {
        #region Construtores

        public MemoField(string valor)
        {
            Valor = valor;
        }

        #endregion Construtores

        public override string ToHtml(CampoFormulario campo)
        {

            // Required fields add "requerido" after the mask in the class list, so mask "x"
            // becomes "x requerido".
            string Mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;

            string disabled = campo.ApenasLeitura ? "disabled='disabled'" : "";
            StringBuilder html = new StringBuilder();

            // A TamanhoColuna of 0 means full width, so the column is 100%.
            html.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>");

            if (campo.Requerido)
                html.Append("<span class='campo-requerido'>*</span>");

            if (campo.Label != "")
                html.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>");

            html.Append("<div class='form-item'>");
            string campoXhtml = "";

            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoXhtml = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoXhtml = campo.Formulario.Id + "_" + campo.CampoTabela;

            html.Append(string.Format("<textarea rows='4' name='{0}' id='{1}' form='{2}' title='{3}' style='{4}' ",
                campoXhtml,
                campoXhtml,
                campo.Formulario.Id,
                campo.Label,
                campo.Estilo));

            // A Tamanho of 0 leaves the maxlength attribute empty. ApenasLeitura adds the disabled
            // attribute.
            html.Append(string.Format("class='col100 {0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));

            // The processed initial value is written back into campo, so the caller's object keeps
            // it after the call. This runs even when Valor is used.
            campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);
            // The text between the tags is HTML-encoded. An empty Valor falls back to the initial
            // value.
            html.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor));
            html.Append("</textarea>");

            html.Append("</div>");

            html.Append("</div>");

            return html.ToString();
        }

        public override string ToHtml(Classes.Consulta.ParametroConsulta parametro)
        {
            // Throws instead of using the base class's text-box fallback, so this field cannot
            // render a query parameter.
            throw new NotSupportedException();
        }
    }
}
