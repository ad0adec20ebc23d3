/*
 * Renders a checkbox-style field as HTML, for either a form field or a query parameter. The
 * checkbox is a div, not an input element: its class, title and rel attributes carry its look,
 * label and initial value. The form overload also handles read-only state, required marking, label
 * position and inline forms. The query overload can put a select of conditions in front of the
 * checkbox.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class CheckBoxField : HtmlGenerator
    {
        public CheckBoxField(string valor)
        {
            this.Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            StringBuilder maisHtml = new StringBuilder(); 

            // Because the checkbox is a div, read-only state becomes a 'disabled' class token
            // rather than an attribute.
            string disabled =  campo.ApenasLeitura ? "disabled" : "";

            // A TamanhoColuna of 0 means full width, so 0 gives 'width: 100%' and 40 gives 'width:
            // 40%'.
            maisHtml.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>"); //css

            if (campo.Requerido)
                maisHtml.Append("<span class='campo-requerido' style='margin-top: 25px;'>*</span>");

            maisHtml.Append("<div class='form-item'>");

            string idRender = "";

            // Inline forms repeat fields per row, so the id gets a '[]' suffix: form 'f1' and
            // column 'Ativo' give 'f1_Ativo[]', and 'f1_Ativo' otherwise.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela;

            // The branches differ only in class: chkLabelEsquerdo for a left label, chk otherwise.
            // The initial value is HTML-encoded into rel, while the label goes unencoded into both
            // title and content.
            if (campo.PosicaoLabel == CampoFormulario.EPosicao.LadoEsquerdo)
                maisHtml.Append(string.Format("<div id='{0}' name='{1}' class='chkLabelEsquerdo {4}' title='{2}' rel='{3}' style='{5}' >{2}", idRender, idRender, campo.Label, HttpUtility.HtmlEncode(campo.ValorInicial), disabled, campo.Estilo));
            else
                maisHtml.Append(string.Format("<div id='{0}' name='{1}' class='chk {4}' title='{2}' rel='{3}' style='{5}' >{2}", idRender, idRender, campo.Label, HttpUtility.HtmlEncode(campo.ValorInicial), disabled, campo.Estilo));

            // These close, in order, the checkbox div, the form-item div and the outer column div.
            maisHtml.Append("</div>");
            maisHtml.Append("</div>");
            maisHtml.Append("</div>");

            return maisHtml.ToString();
        }

        public override string ToHtml(ParametroConsulta parametro)
        {
            StringBuilder maisHtml = new StringBuilder();

            // The condition select is written only when the parameter offers conditions; its name
            // and id are 'Cond-' plus IdParametro.
            if (parametro.GetCondicoes().Count > 0)
            {
                maisHtml.Append("<div class='left' style='width: auto; margin-right: 10px; background-color: transparent;'>"); //css

                maisHtml.Append("<div class='form-label'>Condição</div>");
                maisHtml.Append(string.Format("<select name='Cond-{0}' id='Cond-{0}'>", parametro.IdParametro));

                if (!string.IsNullOrEmpty(parametro.ValorCondicao) && parametro.GetCondicoes().Count > 0)
                {
                    // The entry matching ValorCondicao goes first so the browser shows it
                    // selected; the loop below lists it again.
                    var cond = parametro.GetCondicoes().FirstOrDefault(x => x.Key == parametro.ValorCondicao);

                    maisHtml.Append(string.Format("<option value='{0}'>{1}</option>", cond.Key, cond.Value));
                }

                foreach (var combo in parametro.GetCondicoes())
                {
                    maisHtml.Append(string.Format("<option value='{0}'>{1}</option>", combo.Key, combo.Value));
                }

                maisHtml.Append("</select>");
                maisHtml.Append("</div>");
            }

            maisHtml.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>"); //css

            maisHtml.Append("<div class='form-item'>");
            // The query checkbox has an empty rel, so it starts with no initial value.
            maisHtml.Append(string.Format("<div id='{0}' name='{1}' class='chk'  rel='' style='{3}' >{2}</div>", parametro.IdParametro, parametro.IdParametro, parametro.Label, parametro.Estilo));

            maisHtml.Append("</div>");
            maisHtml.Append("</div>");

            return maisHtml.ToString();
        }
    }
}
