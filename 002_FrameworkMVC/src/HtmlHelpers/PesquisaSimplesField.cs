/*
 * Renders single-value lookup widgets, each a code text box and a search button beside a disabled
 * description box, for either a form field or a query parameter. Elements share one id suffix
 * under the prefixes IdParam, idIdParam, btnIdParam and dscIdParam, so each one can be found from
 * the others. A query parameter marked EhBetween gets two widgets with the suffixes Inicial and
 * Final, and both point rel at the same parameter id. A form field that is not a
 * CampoFormularioPesquisa produces an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Services;

namespace FrameworkMVC.HtmlHelpers
{
    public class PesquisaSimplesField : HtmlGenerator
    {
        public PesquisaSimplesField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            var strbuilder = new StringBuilder();
            // Required lookups get requerido_pesquisa on the container, and the code box gets its
            // own requerido class below.
            string classCss = campo.Requerido ? "pesquisasimples requerido_pesquisa" : "pesquisasimples";
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";

            String campoFormId = String.Empty;
            // Inline forms add [] so that repeated rows share names; for example, 'f1_cli[]' gives
            // 'idIdParamf1_cli[]'.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela;

            // Any field other than a CampoFormularioPesquisa skips all markup and returns the
            // empty builder.
            var campoPesquisa = campo as CampoFormularioPesquisa;
            if (campoPesquisa != null)
            {
                // The field's ValorInicial is replaced with the result of
                // ServiceFormulario.SetValorInicial before it is used, so calling ToHtml changes
                // the field object itself.
                campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);
                strbuilder.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>");
                if (campo.Requerido)
                    strbuilder.Append("<span class='campo-requerido'>*</span>");

                if (campo.Label != "")
                    strbuilder.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>");

                // Multi-value fields get a narrower 43% floated item with the suffix _1 on its id,
                // just as in the list widget.
                if (campo.FlagMultiValue)
                    strbuilder.AppendLine(string.Format("<div class='form-item' style='width: 43%; left: 10px; float: left;' id='{0}_1'>", campoFormId));
                else
                    strbuilder.Append("<div class='form-item'>");

                // Here rel is campoPesquisa.Id, whereas the list widget points rel at the linked
                // form.
                strbuilder.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", campoFormId, campoPesquisa.Id, classCss));
                strbuilder.Append("<div style='width:120px; float:left;'>");
                // The two branches differ only in the requerido class on the code box; the mask
                // classes follow, with a null Mascara treated as empty, and the initial value is
                // HTML-encoded into value.
                if (campo.Requerido)
                    strbuilder.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' style='width: 50%;' class='requerido {5}' form='{1}' title='{2}' value='{3}' {4} />", campoFormId, campo.Formulario.Id, campo.Label, HttpUtility.HtmlEncode(campo.ValorInicial), readOnly, campo.Mascara ?? ""));
                else
                    strbuilder.Append(string.Format("<input type='text' id='idIdParam{0}' name='idIdParam{0}' style='width: 50%;' form='{1}' class='{5}' title='{2}' value='{3}' {4} />", campoFormId, campo.Formulario.Id, campo.Label, HttpUtility.HtmlEncode(campo.ValorInicial), readOnly, campo.Mascara ?? ""));
                // The search button is disabled together with the code box when the field is
                // read-only.
                strbuilder.Append(string.Format("<input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;' form='{1}' title='{2}' {3} />", campoFormId, campo.Formulario.Id, campo.Label, readOnly));
                strbuilder.Append("</div>");
                strbuilder.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                // The description box is always disabled, so it is display-only and, being a
                // disabled control, is not submitted with the form.
                strbuilder.Append(string.Format("<input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;' form='{1}' title='{2}'/>", campoFormId, campo.Formulario.Id, campo.Label));
                strbuilder.Append("</div>");
                // Closes the IdParam container and the form-item; the next line closes the outer
                // column div.
                strbuilder.Append("</div></div>");
                strbuilder.Append("</div>");
            }

            return strbuilder.ToString();
        }


        /// <summary>
        /// Parameter widgets have no required marker, disabled state, form attribute or initial
        /// value.
        /// </summary>
        public override string ToHtml(ParametroConsulta parametro)
        {
            var resultado = new StringBuilder();
            string classCss = "pesquisasimples";

            // For example, EhBetween parameter 'dt' gives the ids idIdParamdtInicial and
            // idIdParamdtFinal, both with rel 'dt', and the labels get the suffixes ' Inicial' and
            // ' Final'.
            if (parametro.EhBetween)
            {
                resultado.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna)
                    + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    resultado.Append("<div class='form-label'>" + parametro.Label + " Inicial</div>");
                resultado.Append("<div class='form-item'>");
                resultado.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro + "Inicial", parametro.IdParametro, classCss));
                resultado.Append("<div style='width:120px; float:left;'>");
                resultado.Append(string.Format("<input type='text' id='idIdParam{0}' name='idIdParam{0}' style='width: 50%;' />", parametro.IdParametro + "Inicial"));
                resultado.Append(string.Format("<input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro + "Inicial"));
                resultado.Append("</div>");
                resultado.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                resultado.Append(string.Format("<input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro + "Inicial"));
                resultado.Append("</div>");
                resultado.Append("</div></div>");
                resultado.Append("</div>");

                // The second widget repeats the first with the Final suffix, and each of the two
                // columns uses the full TamanhoColuna width.
                resultado.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna)
                    + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    resultado.Append("<div class='form-label'>" + parametro.Label + " Final</div>");
                resultado.Append("<div class='form-item'>");
                resultado.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro + "Final", parametro.IdParametro, classCss));
                resultado.Append("<div style='width:120px; float:left;'>");
                resultado.Append(string.Format("<input type='text' id='idIdParam{0}' name='idIdParam{0}' style='width: 50%;' />", parametro.IdParametro + "Final"));
                resultado.Append(string.Format("<input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro + "Final"));
                resultado.Append("</div>");
                resultado.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                resultado.Append(string.Format("<input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro + "Final"));
                resultado.Append("</div>");
                resultado.Append("</div></div>");
                resultado.Append("</div>");
            }
            else
            {
                // Without a range, a single widget is written and its label has no suffix.
                resultado.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna)
                    + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    resultado.Append("<div class='form-label'>" + parametro.Label + "</div>");
                resultado.Append("<div class='form-item'>");
                // Here the id suffix and rel are both just IdParametro.
                resultado.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro, parametro.IdParametro, classCss));
                resultado.Append("<div style='width:120px; float:left;'>");
                resultado.Append(string.Format("<input type='text' id='idIdParam{0}' name='idIdParam{0}' style='width: 50%;' />", parametro.IdParametro));
                resultado.Append(string.Format("<input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro));
                resultado.Append("</div>");
                resultado.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                resultado.Append(string.Format("<input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro));
                resultado.Append("</div>");
                resultado.Append("</div></div>");
                resultado.Append("</div>");
            }

            return resultado.ToString();
        }
    }
}
