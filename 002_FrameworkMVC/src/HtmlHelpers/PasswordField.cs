/*
 * Renders a form field as a password input inside a column div whose width is TamanhoColuna
 * percent, with an optional required marker and a label above it. The name and id are the form id
 * plus the column, with "[]" added on inline forms. The value attribute holds Valor, or the
 * processed initial value when Valor is empty. Query parameters are not supported.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Services;

namespace FrameworkMVC.HtmlHelpers
{
    public class PasswordField : HtmlGenerator
    {
        #region Construtores

        public PasswordField(string valor)
        {
            Valor = valor;
        }

        #endregion Construtores

        public override string ToHtml(CampoFormulario campo)
        {

            // A required field with mask "x" gets the class "x requerido".
            string Mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;

            string disabled = campo.ApenasLeitura ? "disabled='disabled'" : "";
            StringBuilder html = new StringBuilder();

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

            // The processed initial value is stored back into campo before the value attribute is
            // filled, so the caller's object holds it afterwards.
            campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);

            // The value is HTML-encoded. Label and Estilo are written into title and style as
            // given.
            html.Append(string.Format("<input type='password' name='{0}' id='{1}' value='{2}' form='{3}' title='{4}' style='{5}' ",
                campoXhtml,
                campoXhtml,
                HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                campo.Formulario.Id,
                campo.Label,
                campo.Estilo));

            // A Tamanho of 0 leaves maxlength empty, and ApenasLeitura adds disabled. This closes
            // the input tag opened by the previous Append.
            html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));
            html.Append("</div>");

            html.Append("</div>");

            return html.ToString();
        }

        public override string ToHtml(Classes.Consulta.ParametroConsulta parametro)
        {
            // Throws rather than falling back to the base class's text-box rendering.
            throw new NotSupportedException();
        }
    }
}
