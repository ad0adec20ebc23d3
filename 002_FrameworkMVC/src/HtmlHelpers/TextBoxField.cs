/*
 * Turns either a form field or a query parameter into an HTML string built with a StringBuilder.
 * For a form field, the class list comes first, built from requiredness, mask and data type. Next
 * the name is derived from the form id and column. The markup then branches on visibility and
 * label position, and a hidden field becomes a single hidden input. Multi-value fields add an
 * operator select, a second input, an add button and an empty list panel. For a query parameter, a
 * range gives start and end inputs, while other parameters get an optional condition select and
 * one input. Values are HTML-encoded, but labels and styles are written as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Services;


namespace FrameworkMVC.HtmlHelpers
{
    /// <summary>
    /// The base class HtmlGenerator creates this type for its default query-parameter rendering, so
    /// subclasses that don't override that method render parameters through the code below.
    /// </summary>
    public class TextBoxField : HtmlGenerator
    {
        #region Construtores

        /// <summary>
        /// Valor is the current value. Wherever it is null or empty, the inputs fall back to
        /// campo.ValorInicial.
        /// </summary>
        public TextBoxField(string valor)
        {
            Valor = valor;
        }

        #endregion Construtores

        public override string ToHtml(CampoFormulario campo)
        {
            StringBuilder html = new StringBuilder();

            // Mascara becomes the class attribute of each input. Required fields append
            // "requerido", so mask "x" gives "x requerido", and a null mask gives " requerido".
            string Mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;
            // decimais goes into the decimal attribute of every input this method writes. It
            // starts as "2".
            string decimais = "2";

            // The date picker classes are added only when no mask is set. Money and numero are
            // appended to any existing mask. A required Date field with an empty mask ends up with
            // " requerido datepicker".
            if (campo.Tipo == CampoFormulario.TipoBanco.Date && string.IsNullOrEmpty(campo.Mascara))
                Mascara += " datepicker";
            else if (campo.Tipo == CampoFormulario.TipoBanco.DateTime && string.IsNullOrEmpty(campo.Mascara))
                Mascara += " datetimepicker";
            else if (campo.Tipo == CampoFormulario.TipoBanco.Decimal)
            {
                Mascara += " money";
                // CasasDecimais of 4 gives "4", while 1 or 0 keeps "2", so fewer than two places
                // is never written out.
                if (campo.CasasDecimais > 2)
                    decimais = Convert.ToString(campo.CasasDecimais);
            }
            else if (campo.Tipo == CampoFormulario.TipoBanco.Inteiro)
            {
                Mascara += " numero";
            }

            string strCampo = "";

            // With form "f1" and column "Nome", an inline form gives "f1_Nome[]" and any other
            // form type gives "f1_Nome". This string is used as both name and id.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                strCampo = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                strCampo = campo.Formulario.Id + "_" + campo.CampoTabela;

            // Invisible fields skip the label, the wrappers and the multi-value controls, and
            // render only the hidden input in the else branch.
            if (campo.Visivel)
            {
                // The disabled attribute is added only for ApenasLeitura. Browsers leave disabled
                // controls out of a form submission.
                string disabled = campo.ApenasLeitura ? "disabled='disabled'" : "";

                // TamanhoColuna is a percentage width, and 0 means 100%. This outer div is closed
                // by the final Append of the visible branch, after either label layout.
                html.Append("<div class='left' style='background-color: transparent; width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%;'>");

                // A left-side label splits the column into two 50% blocks: the label on the left,
                // the input and any multi-value controls on the right. Otherwise the label sits
                // above the input.
                if (campo.PosicaoLabel == CampoFormulario.EPosicao.LadoEsquerdo)
                {
                    html.Append("<div style='width:50%; display: inline-table; float:left;'>");
                    if (campo.Requerido)
                        html.Append("<span class='campo-requerido'>*</span>");
                    // An empty label still gets a span holding a non-breaking space, so the left
                    // block always has content.
                    if (campo.Label != "")
                        html.Append("<span class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "' style='display: table-cell; padding-left: 5px;' >" + campo.Label + "</span>");
                    else
                        html.Append("<span class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "' style='display: table-cell; padding-left: 5px;' >&nbsp;</span>");
                    html.Append("</div>");


                    html.Append("<div style='width:50%; display: inline-table; float:left;'>");
                    html.Append("<div class='form-item'>");

                    // A Decimal field with no initial value starts at "0,00", with a comma as
                    // decimal separator, and skips SetValorInicial. Every other case passes
                    // through ServiceFormulario.SetValorInicial. Either way the result is written
                    // back into campo, so the caller's object keeps it after rendering.
                    if (campo.Tipo == CampoFormulario.TipoBanco.Decimal && String.IsNullOrEmpty(campo.ValorInicial))
                        campo.ValorInicial = "0,00";
                    else
                        campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);

                    // Applies the same naming rule as above, so strCampo keeps the same value.
                    if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                        strCampo = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
                    else
                        strCampo = campo.Formulario.Id + "_" + campo.CampoTabela;


                    // The number input is used only when the mask contains "html5" and the type is
                    // Inteiro. String.Contains is case-sensitive, so "HTML5" does not match. Every
                    // other field gets a text input.
                    if (campo.Mascara != null && campo.Mascara.Contains("html5") && campo.Tipo == CampoFormulario.TipoBanco.Inteiro)
                    {
                        html.Append(string.Format("<input type='number' name='{0}' id='{1}' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                        strCampo,
                        strCampo,
                        HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                        campo.Formulario.Id,
                        campo.Label,
                        decimais,
                        campo.Estilo));
                    }
                    else
                    {
                        html.Append(string.Format("<input type='text' name='{0}' id='{1}' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                        strCampo,
                        strCampo,
                        HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                        campo.Formulario.Id,
                        campo.Label,
                        decimais,
                        campo.Estilo));
                    }

                    // Finishes the tag opened above with class, maxlength and disabled. Decimal
                    // fields get one more than Tamanho, so a Tamanho of 10 gives maxlength 11. A
                    // Tamanho of 0 leaves the attribute empty for any type.
                    if (campo.Tipo == CampoFormulario.TipoBanco.Decimal)
                        html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho + 1), disabled));
                    else
                        html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));


                    // Multi-value fields add controls whose ids all derive from strCampo. For
                    // "f1_Nome" they are "operador_f1_Nome", "f1_Nome_2", "btnAdd_f1_Nome" and
                    // "pnlista_f1_Nome". The select and the button also carry rel set to strCampo.
                    if (campo.FlagMultiValue)
                    {
                        html.AppendFormat("<select name='operador_{0}' id='operador_{0}' rel='{0}' class='operador left' style='height: 20px;'>", strCampo);
                        // Writes one option per defined value of TipoComparacaoEnum. The option
                        // value is the enum member name that String.Format produces, and the text
                        // comes from ParametroRelatorio.GetSinalRender.
                        var tipos = Enum.GetValues(typeof(ParametroRelatorio.TipoComparacaoEnum));
                        for (int i = 0; i < tipos.Length; i++)
                            html.AppendLine(String.Format("<option value='{0}'>{1}</option>", tipos.GetValue(i), ParametroRelatorio.GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)tipos.GetValue(i))));

                        html.AppendLine("</select>");

                        // The second input follows the same number-or-text rule as the first and
                        // starts with the same encoded value.
                        if (campo.Mascara != null && campo.Mascara.Contains("html5") && campo.Tipo == CampoFormulario.TipoBanco.Inteiro)
                        {
                            html.Append(string.Format("<input type='number' name='{0}_2' id='{1}_2' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                            strCampo,
                            strCampo,                            
                            HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                            campo.Formulario.Id,
                            campo.Label,
                            decimais,
                            campo.Estilo));
                        }
                        else
                        {
                            html.Append(string.Format("<input type='text' name='{0}_2' id='{1}_2' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                            strCampo,
                            strCampo,                            
                            HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                            campo.Formulario.Id,
                            campo.Label,
                            decimais,
                            campo.Estilo));
                        }

                        // The second input gets the same class, maxlength and disabled rules,
                        // including the extra character for Decimal.
                        if (campo.Tipo == CampoFormulario.TipoBanco.Decimal)
                            html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho + 1), disabled));
                        else
                            html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));

                        // The add button links to the field through rel and carries campo.Id in
                        // idCampo. Its left offset is always 0px.
                        html.AppendLine(String.Format("<input type='button' class='btnPadrao btnNovo {0}' id='btnAdd_{1}' rel='{1}' style='background-repeat: no-repeat; width: 20px; height: 20px; padding: 0px; cursor: pointer; left: {2}px; top: -9px;' idCampo='{3}'/>", "btnInsere", strCampo, "0", campo.Id));
                        // The empty list panel gets the class "requerido" only for required
                        // fields, and its title is the label.
                        html.AppendLine(String.Format("<div id='pnlista_{0}' class='{1} ehdiv' title='{2}'></div>", strCampo, campo.Requerido ? "requerido" : "", campo.Label));
                    }

                    // Closes the form-item div and then the right-hand 50% block.
                    html.Append("</div>");
                    html.Append("</div>");
                }
                else
                {
                    // Label-above layout: an optional marker and label, then the inputs in a
                    // form-item div, all inside the outer column div.
                    if (campo.Requerido)
                        html.Append("<span class='campo-requerido'>*</span>");
                    if (campo.Label != "")
                        html.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "' >" + campo.Label + "</div>");
                    html.Append("<div class='form-item'>");

                    if (campo.Tipo == CampoFormulario.TipoBanco.Decimal && String.IsNullOrEmpty(campo.ValorInicial))
                        campo.ValorInicial = "0,00";
                    else
                        campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);

                    if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                        strCampo = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
                    else
                        strCampo = campo.Formulario.Id + "_" + campo.CampoTabela;

                    // Here a multi-value field's first input gets a fixed float style in place of
                    // campo.Estilo. Without multi-value, a null Estilo becomes an empty style.
                    if (campo.Mascara != null && campo.Mascara.Contains("html5") && campo.Tipo == CampoFormulario.TipoBanco.Inteiro)
                    {
                        html.Append(string.Format("<input type='number' name='{0}' id='{1}' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                        strCampo,
                        strCampo,
                        HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                        campo.Formulario.Id,
                        campo.Label,
                        decimais,
                        campo.FlagMultiValue ? "float: left; width: auto !important;" : campo.Estilo ?? ""));
                    }
                    else
                    {
                        html.Append(string.Format("<input type='text' name='{0}' id='{1}' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                        strCampo,
                        strCampo,
                        HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                        campo.Formulario.Id,
                        campo.Label,
                        decimais,
                        campo.FlagMultiValue ? "float: left; width: auto !important;" : campo.Estilo ?? ""));
                    }


                    // The same maxlength rule as in the left-label layout: Tamanho + 1 for
                    // Decimal, empty when Tamanho is 0.
                    if (campo.Tipo == CampoFormulario.TipoBanco.Decimal)
                        html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho + 1), disabled));
                    else
                        html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));

                    if (campo.FlagMultiValue)
                    {
                        // This operator select has the same options as in the left-label layout,
                        // but a height of 23px and an auto width.
                        html.AppendFormat("<select name='operador_{0}' id='operador_{0}' rel='{0}' class='operador left' style='height: 23px; width: auto !important;'>", strCampo);
                        var tipos = Enum.GetValues(typeof(ParametroRelatorio.TipoComparacaoEnum));
                        for (int i = 0; i < tipos.Length; i++)
                            html.AppendLine(String.Format("<option value='{0}'>{1}</option>", tipos.GetValue(i), ParametroRelatorio.GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)tipos.GetValue(i))));

                        html.AppendLine("</select>");

                        // In this layout the second input starts hidden with display: none. Its
                        // style is that fixed prefix followed by campo.Estilo, appended as is.
                        if (campo.Mascara != null && campo.Mascara.Contains("html5") && campo.Tipo == CampoFormulario.TipoBanco.Inteiro)
                        {
                            html.Append(string.Format("<input type='number' name='{0}_2' id='{1}_2' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                            strCampo,
                            strCampo,                            
                            HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                            campo.Formulario.Id,
                            campo.Label,
                            decimais,
                            "float: left; display: none; width: auto !important;" + campo.Estilo));
                        }
                        else
                        {
                            html.Append(string.Format("<input type='text' name='{0}_2' id='{1}_2' value='{2}' form='{3}' title='{4}' decimal='{5}' style='{6}' ",
                            strCampo,
                            strCampo,                            
                            HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                            campo.Formulario.Id,
                            campo.Label,
                            decimais,
                            "float: left; display: none; width: auto !important;" + campo.Estilo));
                        }

                        if (campo.Tipo == CampoFormulario.TipoBanco.Decimal)
                            html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho + 1), disabled));
                        else
                            html.Append(string.Format("class='{0}' maxlength='{1}' {2} />", Mascara, campo.Tamanho == 0 ? string.Empty : Convert.ToString(campo.Tamanho), disabled));

                        // The add button and list panel match those of the left-label layout.
                        html.AppendLine(String.Format("<input type='button' class='btnPadrao btnNovo {0}' id='btnAdd_{1}' rel='{1}' style='background-repeat: no-repeat; width: 20px; height: 20px; padding: 0px; cursor: pointer; left: {2}px; top: -9px;' idCampo='{3}'/>", "btnInsere", strCampo, "0", campo.Id));
                        html.AppendLine(String.Format("<div id='pnlista_{0}' class='{1} ehdiv' title='{2}'></div>", strCampo, campo.Requerido ? "requerido" : "", campo.Label));
                    }

                    // Closes the form-item div. The next Append closes the outer column div.
                    html.Append("</div>");
                }

                html.Append("</div>");
            }
            else
            {
                // For a hidden field, name and id are both strCampo. With Valor empty, the value
                // is campo.ValorInicial as received: SetValorInicial and the "0,00" default run
                // only for visible fields. The class still carries Mascara and its picker or money
                // markers.
                html.Append(string.Format("<input type='hidden' name='{0}' id='{0}' class='{1}' decimal='{2}' value='{3}' style='{4}' />",
                    strCampo,
                    Mascara,
                    decimais,
                    HttpUtility.HtmlEncode(string.IsNullOrEmpty(Valor) ? campo.ValorInicial : Valor),
                    campo.Estilo));
            }
            return html.ToString();
        }

        /// <summary>
        /// Builds the query parameter's class from its type. DateTime gives datepicker, Decimal
        /// gives money and Integer gives numero. Any other type leaves the class empty.
        /// </summary>
        public override string ToHtml(ParametroConsulta parametro)
        {
            string Mascara = "";
            switch (parametro.TipoParametro)
            {
                case TipoParametroEnum.DateTime:
                    Mascara = "datepicker";
                    break;
                case TipoParametroEnum.Decimal:
                    Mascara = "money";
                    break;
                case TipoParametroEnum.Integer:
                    Mascara = "numero";
                    break;
            }

            StringBuilder html = new StringBuilder();

            // A range parameter gets two column blocks, each with its own label and input.
            // IdParametro "dt" gives "dtInicial" holding Valor1 and "dtFinal" holding Valor2. The
            // labels get " Inicial" and " Final" appended. No condition select is written here.
            if (parametro.EhBetween)
            {
                string campo = parametro.IdParametro;

                html.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    html.Append("<div class='form-label' >" + parametro.Label + " Inicial</div>");
                html.Append("<div class='form-item'>");
                html.Append(string.Format("<input type='text' name='{0}' id='{1}' value='{2}' style='{3}' ",
                    campo + "Inicial",
                    campo + "Inicial",
                    HttpUtility.HtmlEncode(parametro.Valor1),
                    parametro.Estilo));
                html.Append(string.Format("class='{0}'/>", Mascara));
                html.Append("</div>");
                html.Append("</div>");

                html.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    html.Append("<div class='form-label'>" + parametro.Label + " Final</div>");
                html.Append("<div class='form-item'>");
                html.Append(string.Format("<input type='text' name='{0}' id='{1}' value='{2}' style='{3}' ",
                    campo + "Final",
                    campo + "Final",
                    HttpUtility.HtmlEncode(parametro.Valor2),
                    parametro.Estilo));
                html.Append(string.Format("class='{0}'/>", Mascara));
                html.Append("</div>");
                html.Append("</div>");
            }
            else
            {
                // The condition select appears only when GetCondicoes returns entries. Its block
                // has an auto width rather than TamanhoColuna, and GetCondicoes is called again
                // for each later use.
                if (parametro.GetCondicoes().Count > 0)
                {
                    html.Append("<div class='left' style='width: auto; margin-right: 10px; background-color: transparent;'>");
                    html.Append("<div class='form-label'>Condição</div>");

                    html.Append(String.Format("<select name='Cond-{0}' id= 'Cond-{0}'>", parametro.IdParametro));

                    // When ValorCondicao is set, the matching pair is written first, so it becomes
                    // the option shown initially, and it appears again in the full list below. If
                    // nothing matches, FirstOrDefault returns a default pair whose null key and
                    // value format as an empty option.
                    if (!string.IsNullOrEmpty(parametro.ValorCondicao) && parametro.GetCondicoes().Count > 0)
                    {
                        var item = parametro.GetCondicoes().FirstOrDefault(x => x.Key == parametro.ValorCondicao);
                        html.Append(String.Format("<option value='{0}'>{1}</option>", item.Key, item.Value));
                    }

                    foreach (KeyValuePair<string, string> KeyValue in parametro.GetCondicoes())
                    {
                        html.Append(String.Format("<option value='{0}'>{1}</option>", KeyValue.Key, KeyValue.Value));
                    }

                    html.Append("</select>");

                    html.Append("</div>");
                }

                // The single input block uses TamanhoColuna as a percentage, with 0 meaning 100%.
                html.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>");
                if (!string.IsNullOrEmpty(parametro.Label))
                    html.Append("<div class='form-label'>" + parametro.Label + "</div>");
                html.Append("<div class='form-item'>");
                // DateTime parameters always render an empty value. Other types show Valor1,
                // HTML-encoded.
                html.Append(string.Format("<input type='text' name='{0}' id='{1}' value='{2}' style='{3}' ",
                    parametro.IdParametro,
                    parametro.IdParametro,
                    parametro.TipoParametro == TipoParametroEnum.DateTime ? "" : HttpUtility.HtmlEncode(parametro.Valor1),
                    parametro.Estilo));
                html.Append(string.Format("class='{0}'/>", Mascara));
                html.Append("</div>");
                html.Append("</div>");
            }

            return html.ToString();
        }
    }
}
