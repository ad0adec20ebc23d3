/*
 * Renders lookup fields as HTML: a code input, a search button and a disabled description input,
 * wrapped in a div whose rel holds the id of the lookup form or query. The form overload renders
 * only CampoFormularioPesquisa instances and returns an empty string for any other field. It can
 * size the code input from a 'tamanho' token in Mascara. Multi-value fields also get a
 * comparison-operator select, a hidden second lookup, an add button and a list panel. The query
 * overload renders one lookup, or an initial and a final lookup when the parameter is a range.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Services;

namespace FrameworkMVC.HtmlHelpers
{
    public class PesquisaField : HtmlGenerator
    {
        public PesquisaField(string valor)
        {
            this.Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            StringBuilder maisHtml = new StringBuilder();

            string disabled = campo.ApenasLeitura ? "disabled='disabled'" : "";
            // The wrapper div's class is 'pesquisa', plus 'requerido_pesquisa' for required
            // fields; Mascara goes separately onto the code input.
            string mascara = campo.Requerido ? "pesquisa requerido_pesquisa" : "pesquisa";

            string tamanho = string.Empty;

            // Finds the width token in Mascara, ignoring case. 'numero Tamanho80' splits into
            // 'numero' and 'tamanho80', leaving '80', so the code input gets 'width: 80px'. If
            // several tokens match, the last one wins; if none do, tamanho stays empty and 50px is
            // used.
            if (!string.IsNullOrEmpty(campo.Mascara) && campo.Mascara.ToLower().Contains("tamanho"))
            {
                var spl = campo.Mascara.Split(' ');

                foreach (var t in spl)
                    if (t.ToLower().Contains("tamanho")) tamanho = t.ToLower().Replace("tamanho", string.Empty);
            }

            // Only a CampoFormularioPesquisa carries the lookup target; any other field skips the
            // block and the method returns an empty string.
            var pesquisa = campo as CampoFormularioPesquisa;

            if (pesquisa != null)
            {
                // Overwrites the field's ValorInicial with the result of
                // ServiceFormulario.SetValorInicial before rendering, so the new value stays on
                // the campo object after this call.
                campo.ValorInicial = ServiceFormulario.SetValorInicial(campo.ValorInicial);

                maisHtml.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>"); //css

                if (campo.Requerido)
                    maisHtml.Append("<span class='campo-requerido'>*</span>");

                if (campo.Label != "")
                    maisHtml.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>"); //css

                string idRender = "";

                // Inline forms add '[]' to the id, so 'f1_Cliente' becomes 'f1_Cliente[]'.
                if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                    idRender = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
                else
                    idRender = campo.Formulario.Id + "_" + campo.CampoTabela;

                // A multi-value field gets a floating container, 43% wide, whose id ends in '_1';
                // it pairs with the '_2' container below. Single fields use a plain form-item.
                if (campo.FlagMultiValue)
                    maisHtml.AppendLine(string.Format("<div class='form-item' style='width: 43%; float: left;' id='{0}_1'>", idRender));
                else
                    maisHtml.Append("<div class='form-item'>");

                // rel takes the id of the loaded FormularioPesquisa, or IdFormularioPesquisa when
                // that reference is null.
                maisHtml.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", idRender, pesquisa.FormularioPesquisa != null ? pesquisa.FormularioPesquisa.Id : pesquisa.IdFormularioPesquisa, mascara));
                maisHtml.Append("<div style='width:auto; float:left;'>");

                // The four input variants differ in two ways. A required field gets the
                // 'requerido' class and takes its value from campo.ValorInicial, while other
                // fields take the constructor's Valor. A parsed tamanho sets the width in pixels,
                // otherwise the width is 50px.
                if (campo.Requerido)
                {
                    if (tamanho != string.Empty)
                    {
                        maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: {4}px;' class='requerido {6}' form='{2}' title='{3}' {5} />", idRender, HttpUtility.HtmlEncode(campo.ValorInicial), campo.Formulario.Id, campo.Label, tamanho, disabled, campo.Mascara ?? ""));
                    }
                    else
                    {
                        maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: 50px;' class='requerido {5}' form='{2}' title='{3}' {4} />", idRender, HttpUtility.HtmlEncode(campo.ValorInicial), campo.Formulario.Id, campo.Label, disabled, campo.Mascara ?? ""));
                    }
                }
                else
                {
                    if (tamanho != string.Empty)
                    {
                        maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: {4}px;' class='{6}' form='{2}' title='{3}' {5} />", idRender, HttpUtility.HtmlEncode(Valor), campo.Formulario.Id, campo.Label, tamanho, disabled, campo.Mascara ?? ""));
                    }
                    else
                    {
                        maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: 50px;' class='{5}' form='{2}' title='{3}' {4} />", idRender, HttpUtility.HtmlEncode(Valor), campo.Formulario.Id, campo.Label, disabled, campo.Mascara ?? ""));
                    }
                }


                // The ids reuse idRender behind fixed prefixes: field 'f1_Cliente' yields
                // idIdParamf1_Cliente, btnIdParamf1_Cliente and dscIdParamf1_Cliente.
                maisHtml.Append(string.Format(" <input type='button' class='btnBusca' id='btnIdParam{0}' form='{1}' {2} />", idRender, campo.Formulario.Id, disabled));
                maisHtml.Append("</div>");
                maisHtml.Append("<div style='width:65%; float:left; margin-left: 3px;'>");
                // The description input is disabled, so browsers do not submit it; it only
                // displays text next to the code.
                maisHtml.Append(string.Format(" <input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;' form='{1}'/>", idRender, campo.Formulario.Id));
                maisHtml.Append("</div>");
                // These close the IdParam wrapper and then the form-item container.
                maisHtml.AppendLine("</div>");
                maisHtml.Append("</div>");

                if (campo.FlagMultiValue)
                {
                    // The operator select sits between the two lookups, and rel ties it to the
                    // field id.
                    maisHtml.AppendFormat("<select name='operador_{0}' id='operador_{0}' rel='{0}' class='operador left' style='height: 23px;'>", idRender);

                    // Every TipoComparacaoEnum value becomes an option, with GetSinalRender's sign
                    // as its text.
                    var values = Enum.GetValues(typeof(ParametroRelatorio.TipoComparacaoEnum));

                    for (int i = 0; i < values.Length; i++)
                    {
                        maisHtml.AppendLine(string.Format("<option value='{0}'>{1}</option>", values.GetValue(i), ParametroRelatorio.GetSinalRender((ParametroRelatorio.TipoComparacaoEnum)values.GetValue(i))));
                    }

                    maisHtml.AppendLine("</select>");


                    // The second lookup starts hidden and repeats the first, with '_2' appended to
                    // each id (idIdParamf1_Cliente_2). It uses the same rules for value, width and
                    // required class.
                    maisHtml.AppendLine(string.Format("<div class='form-item' style='width: 43%; left: 10px; float: left; display: none;' id='{0}_2'>", idRender));
                    maisHtml.Append(string.Format("<div id='IdParam{0}_2' rel='{1}' class='{2}'>", idRender, pesquisa.FormularioPesquisa != null ? pesquisa.FormularioPesquisa.Id : pesquisa.IdFormularioPesquisa, mascara));
                    maisHtml.Append("<div style='width:auto; float:left;'>");

                    if (campo.Requerido)
                    {
                        if (tamanho != string.Empty)
                        {
                            maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}_2' name='idIdParam{0}_2' value='{1}' style='width: {4}px;' class='requerido {6}' form='{2}' title='{3}' {5} />", idRender, HttpUtility.HtmlEncode(campo.ValorInicial), campo.Formulario.Id, campo.Label, tamanho, disabled, campo.Mascara ?? ""));
                        }
                        else
                        {
                            maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}_2' name='idIdParam{0}_2' value='{1}' style='width: 50px;' class='requerido {5}' form='{2}' title='{3}' {4} />", idRender, HttpUtility.HtmlEncode(campo.ValorInicial), campo.Formulario.Id, campo.Label, disabled, campo.Mascara ?? ""));
                        }
                    }
                    else
                    {
                        if (tamanho != string.Empty)
                        {
                            maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}_2' name='idIdParam{0}_2' value='{1}' style='width: {4}px;' class='{6}' form='{2}' title='{3}' {5} />", idRender, HttpUtility.HtmlEncode(Valor), campo.Formulario.Id, campo.Label, tamanho, disabled, campo.Mascara ?? ""));
                        }
                        else
                        {
                            maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}_2' name='idIdParam{0}_2' value='{1}' style='width: 50px;' class='{5}' form='{2}' title='{3}' {4} />", idRender, HttpUtility.HtmlEncode(Valor), campo.Formulario.Id, campo.Label, disabled, campo.Mascara ?? ""));
                        }
                    }


                    maisHtml.Append(string.Format(" <input type='button' class='btnBusca' id='btnIdParam{0}_2' form='{1}' {2} />", idRender, campo.Formulario.Id, disabled));
                    maisHtml.Append("</div>");
                    maisHtml.Append("<div style='width:65%; float:left; margin-left: 3px;'>");
                    maisHtml.Append(string.Format(" <input type='text' id='dscIdParam{0}_2' name='dscIdParam{0}_2' disabled='disabled' style='width:100%;' form='{1}'/>", idRender, campo.Formulario.Id));
                    maisHtml.Append("</div>");
                    maisHtml.AppendLine("</div>");
                    maisHtml.Append("</div>");

                    // The add button uses the class btnInserePesquisa, where the combo uses
                    // btnInsere, and carries the CampoFormulario Id in idCampo.
                    maisHtml.AppendLine(string.Format("<input type='button' class='btnPadrao btnNovo {0}' id='btnAdd_{1}' rel='{1}' style='background-repeat: no-repeat; width: 20px; height: 20px; padding: 0px; cursor: pointer; left: {2}px; top: -9px;' idCampo='{3}'/>", "btnInserePesquisa", idRender, "0", campo.Id));

                    // The list panel takes the requerido class when the field is required.
                    maisHtml.AppendLine(string.Format("<div id='pnlista_{0}' class='{1} ehdiv' title='{2}'></div>", idRender, campo.Requerido ? "requerido" : "", campo.Label));
                }


                // Closes the outer column div opened with the width style.
                maisHtml.Append("</div>");
            }

            return maisHtml.ToString();
        }

        public override string ToHtml(ParametroConsulta parametro)
        {
            StringBuilder maisHtml = new StringBuilder();

            // Query lookups never get required or Mascara classes; the wrapper class is always
            // 'pesquisa'.
            string classe = "pesquisa";

            // A range parameter renders two complete lookups, each at the column width. Ids and
            // labels get 'Inicial' and 'Final', so IdParametro 'Cliente' gives
            // idIdParamClienteInicial and idIdParamClienteFinal.
            if (parametro.EhBetween)
            {
                maisHtml.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>"); //css

                if (parametro.Label != "")
                    maisHtml.Append("<div class='form-label'>" + parametro.Label + " Inicial</div>"); //css

                maisHtml.Append("<div class='form-item'>");

                // rel carries the ConsultaPesquisa id, and both ends of the range use the same
                // one.
                maisHtml.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro + "Inicial", parametro.ConsultaPesquisa.Id, classe));
                maisHtml.Append("<div style='width:120px; float:left;'>");
                // The initial input is prefilled from Valor1, HTML-encoded.
                maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: 50%;'/>", parametro.IdParametro + "Inicial", HttpUtility.HtmlEncode(parametro.Valor1)));
                maisHtml.Append(string.Format(" <input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro + "Inicial"));
                maisHtml.Append("</div>");
                // The 63% description column is pulled 30px left, against the fixed 120px
                // code-and-button block.
                maisHtml.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                maisHtml.Append(string.Format(" <input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro + "Inicial"));
                maisHtml.Append("</div>");
                // These close the IdParam wrapper, the form-item and the column div of the initial
                // lookup.
                maisHtml.AppendLine("</div>");
                maisHtml.Append("</div>");
                maisHtml.Append("</div>");

                // The final lookup opens its own column with the same width rule.
                maisHtml.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>"); //css

                if (parametro.Label != "")
                    maisHtml.Append("<div class='form-label'>" + parametro.Label + " Final</div>"); //css

                maisHtml.Append("<div class='form-item'>");

                maisHtml.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro + "Final", parametro.ConsultaPesquisa.Id, classe));
                maisHtml.Append("<div style='width:120px; float:left;'>");
                // The final input is prefilled from Valor2, the end value of the range.
                maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: 50%;'/>", parametro.IdParametro + "Final", HttpUtility.HtmlEncode(parametro.Valor2)));
                maisHtml.Append(string.Format(" <input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro + "Final"));
                maisHtml.Append("</div>");
                maisHtml.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                maisHtml.Append(string.Format(" <input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro + "Final"));
                maisHtml.Append("</div>");
                // These close the IdParam wrapper, the form-item and the column div of the final
                // lookup.
                maisHtml.AppendLine("</div>");
                maisHtml.Append("</div>");
                maisHtml.Append("</div>");
            }
            else
            {
                // A non-range parameter renders a single lookup.
                maisHtml.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>"); //css

                if (parametro.Label != "")
                    maisHtml.Append("<div class='form-label'>" + parametro.Label + "</div>"); //css

                maisHtml.Append("<div class='form-item'>");

                // In the single case IdParametro appears in the ids unchanged, with no suffix, and
                // Valor1 is the value.
                maisHtml.Append(string.Format("<div id='IdParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro, parametro.ConsultaPesquisa.Id, classe));
                maisHtml.Append("<div style='width:120px; float:left;'>");
                maisHtml.Append(string.Format(" <input type='text' id='idIdParam{0}' name='idIdParam{0}' value='{1}' style='width: 50%;'/>", parametro.IdParametro, HttpUtility.HtmlEncode(parametro.Valor1)));
                maisHtml.Append(string.Format(" <input type='button' class='btnBusca' id='btnIdParam{0}' style='width: 50%;'/>", parametro.IdParametro));
                maisHtml.Append("</div>");
                maisHtml.Append("<div style='width:63%; float:left;margin-left: -30px;'>");
                maisHtml.Append(string.Format(" <input type='text' id='dscIdParam{0}' name='dscIdParam{0}' disabled='disabled' style='width:100%;'/>", parametro.IdParametro));
                maisHtml.Append("</div>");
                maisHtml.AppendLine("</div>");
                maisHtml.Append("</div>");
                maisHtml.Append("</div>");
            }

            return maisHtml.ToString();
        }
    }
}
