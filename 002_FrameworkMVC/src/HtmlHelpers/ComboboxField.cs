/*
 * Renders drop-down fields as HTML, for a form field or a query parameter. For a form field it
 * writes an empty select with no options. Multi-value form fields also get a comparison-operator
 * select, a hidden second select, an add button and a list panel. For a query parameter it writes
 * an optional condition select, then a select whose options come from the preselected Valor1 and
 * from the OpcoesTipoComplexo string.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.Relatorio.ValueObjects;

namespace FrameworkMVC.HtmlHelpers
{
    public class ComboboxField : HtmlGenerator
    {
        public ComboboxField(string valor)
        {
            this.Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            StringBuilder maisHtml = new StringBuilder();

            // A select takes a real disabled attribute, so the whole attribute text is built here,
            // or left empty.
            string disabled = campo.ApenasLeitura ? "disabled='disabled'" : "";
            // Mascara supplies CSS class tokens, and required fields get ' requerido' added, so
            // 'data' becomes 'data requerido'.
            string mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;

            maisHtml.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>"); //css

            if (campo.Requerido)
                maisHtml.Append("<span class='campo-requerido'>*</span>");

            if (campo.Label != "")
                maisHtml.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>"); //css

            maisHtml.Append("<div class='form-item'>");

            string idRender = "";

            // Inline forms give the id a '[]' suffix, so every row shares one array-style name:
            // 'f1_Uf[]' instead of 'f1_Uf'.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela;
            // No options are written into this select. Multi-value fields have their style forced
            // to float left at auto width, in place of Estilo; otherwise a null Estilo becomes an
            // empty style.
            maisHtml.Append(string.Format("<select id='{0}' name='{1}' class='pesquisaCombo {2}' form='{3}' title='{4}' {5} style='{6}'>", idRender, idRender, mascara, campo.Formulario.Id, campo.Label, disabled, campo.FlagMultiValue ? "float: left; width: auto !important;" : (campo.Estilo ?? "")));

            maisHtml.Append("</select>");

            if (campo.FlagMultiValue)
            {
                // rel ties the operator select back to the field id. Each option has the enum
                // value as its value and the sign from GetSinalRender as its text.
                maisHtml.AppendFormat("<select name='operador_{0}' id='operador_{0}' rel='{0}' class='operador left' style='height: 23px; width: auto !important;'>", idRender);

                // Every TipoComparacaoEnum value becomes an option, in the order Enum.GetValues
                // returns them.
                var values = Enum.GetValues(typeof(ParametroRelatorio.TipoComparacaoEnum));

                for (int i = 0; i < values.Length; i++)
                {
                    maisHtml.AppendLine(string.Format("<option value='{0}'>{1}</option>", values.GetValue(i), ParametroRelatorio.GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)values.GetValue(i))));
                }

                maisHtml.AppendLine("</select>");

                // '_2' is appended after idRender, so the inline id 'f1_Uf[]' becomes 'f1_Uf[]_2'.
                // This select starts hidden and shares the first select's classes and disabled
                // state.
                maisHtml.Append(string.Format("<select id='{0}_2' name='{1}_2' class='pesquisaCombo {2}' form='{3}' title='{4}' {5} style='height: 23px;float: left; display: none;width: auto !important;'>", idRender, idRender, mascara, campo.Formulario.Id, campo.Label, disabled));

                // A value passed to the constructor is HTML-encoded and becomes the single
                // selected option of the second select.
                if (!string.IsNullOrEmpty(Valor))
                {
                    maisHtml.Append(string.Format("<option value='{0}' selected='selected'>{0}</option>", HttpUtility.HtmlEncode(Valor)));
                }

                maisHtml.AppendLine("</select>");

                // The add button gets the class btnInsere, the field id in rel and the
                // CampoFormulario Id in idCampo; its left offset is fixed at 0px.
                maisHtml.AppendLine(string.Format("<input type='button' class='btnPadrao btnNovo {0}' id='btnAdd_{1}' rel='{1}' style='background-repeat: no-repeat; width: 20px; height: 20px; padding: 0px; cursor: pointer; left: {2}px; top: -9px;' idCampo='{3}'/>", "btnInsere", idRender, "0", campo.Id));

                // The list panel takes the requerido class when the field is required, so it is
                // marked like the other required inputs.
                maisHtml.AppendLine(string.Format("<div id='pnlista_{0}' class='{1} ehdiv' title='{2}'></div>", idRender, campo.Requerido ? "requerido" : "", campo.Label));
            }

            // These close the form-item div and then the outer column div.
            maisHtml.Append("</div>");

            maisHtml.Append("</div>");


            return maisHtml.ToString();
        }

        public override string ToHtml(ParametroConsulta parametro)
        {
            StringBuilder maisHtml = new StringBuilder();

            if (parametro.GetCondicoes().Count > 0)
            {
                maisHtml.Append("<div class='left' style='width: auto; margin-right: 10px; background-color: transparent;'>"); //css

                maisHtml.Append("<div class='form-label'>Condição</div>");
                maisHtml.Append(string.Format("<select name='Cond-{0}' id= 'Cond-{0}'>", parametro.IdParametro));

                if (!string.IsNullOrEmpty(parametro.ValorCondicao) || parametro.GetCondicoes().Count > 0)
                {
                    // The entry matching ValorCondicao is emitted first so it shows as chosen; the
                    // loop below then lists every condition, that one included.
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

            if (!string.IsNullOrEmpty(parametro.Label))
                maisHtml.Append("<div class='form-label'>" + parametro.Label + "</div>"); //css

            maisHtml.Append("<div class='form-item'>");


            // id and name are both IdParametro, so the chosen value posts under the parameter's
            // own name.
            maisHtml.Append(string.Format("<select id='{0}' name='{0}' style='{1}'>", parametro.IdParametro, parametro.Estilo));
            // A current Valor1 goes first as the selected option, HTML-encoded.
            if (!string.IsNullOrEmpty(parametro.Valor1))
            {
                maisHtml.Append(string.Format("<option value='{0}' selected='selected'>{0}</option>'", HttpUtility.HtmlEncode(parametro.Valor1)));
            }

            if (!string.IsNullOrEmpty(parametro.OpcoesTipoComplexo))
            {
                // OpcoesTipoComplexo holds entries separated by '#', each 'value=text' or just
                // 'value'. 'A=Ativo#I=Inativo#X' gives the options A/Ativo, I/Inativo and X/X. An
                // entry with two or more '=' is skipped, and an empty entry, such as after a
                // trailing '#', yields an empty option.
                string[] ops = parametro.OpcoesTipoComplexo.Split('#');

                foreach (string op in ops)
                {
                    string[] ops2 = op.Split('=');

                    if (ops2.Length == 1)
                    {
                        maisHtml.Append(string.Format("<option value='{0}'>{0}</option>", op));
                    }
                    else if (ops2.Length == 2)
                    {
                        maisHtml.Append(string.Format("<option value='{0}'>{1}</option>", ops2[0], ops2[1]));
                    }
                }
            }

            maisHtml.Append("</select>");
            maisHtml.Append("</div>");
            maisHtml.Append("</div>");
            return maisHtml.ToString();
        }
    }
}
