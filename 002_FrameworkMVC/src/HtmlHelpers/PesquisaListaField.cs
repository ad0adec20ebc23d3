/*
 * Renders multi-value lookup widgets, each a search button next to a five-row select list plus a
 * hidden input, for either a form field or a query parameter. Both overloads build the same
 * structure with ids prefixed idParam, btnListaidParam, SelectidParam and arrayidParam, and a
 * container rel that names the lookup form or query. Preselected options come from '#'-separated
 * 'value=text' pairs in Valor for form fields, or from the entries of ValoresSelecionados for
 * parameters.
 */
using System;
using System.Text;
using System.Web;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class PesquisaListaField : HtmlGenerator
    {
        public PesquisaListaField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            var resultado = new StringBuilder();
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";
            // Required lookups are marked with requerido_pesquisa instead of the plain requerido
            // class used by other fields.
            string classCss = campo.Requerido ? "pesquisalista requerido_pesquisa" : "pesquisalista";
            string tamanho = string.Empty;
            // Takes any mask token containing 'tamanho', lower-cased, and keeps the rest of that
            // token; for example, mask 'x Tamanho200' gives '200'. If several tokens match, the
            // last one wins.
            if (!String.IsNullOrEmpty(campo.Mascara) && campo.Mascara.ToLower().Contains("tamanho"))
            {
                string[] textoMascara = campo.Mascara.Split(' ');
                foreach (var texto in textoMascara)
                {
                    if (texto.ToLower().Contains("tamanho"))
                        tamanho = texto.ToLower().Replace("tamanho", String.Empty);
                }
            }

            var campoPesquisa = campo as CampoFormularioPesquisa;
            // Only CampoFormularioPesquisa instances render; any other field returns an empty
            // string before any markup is written.
            if (campoPesquisa == null) return resultado.ToString();

            resultado.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna)
                + "%; background-color: transparent;'>");
            if (campo.Requerido)
                resultado.Append("<span class='campo-requerido'>*</span>");
            if (campo.Label != "")
                resultado.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>");

            String campoFormId = String.Empty;
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoFormId = campo.Formulario.Id + "_" + campo.CampoTabela;

            // Multi-value fields get a narrower 43% floated item with the suffix _1 on its id, for
            // example 'f1_cli_1'.
            if (campo.FlagMultiValue)
                resultado.AppendLine(string.Format("<div class='form-item' style='width: 43%; left: 10px; float: left;' id='{0}_1'>", campoFormId));
            else                
                resultado.Append("<div class='form-item'>");

            // rel takes the linked form's Id when that object is loaded, and otherwise the stored
            // IdFormularioPesquisa.
            resultado.Append(string.Format("<div id='idParam{0}' rel='{1}' class='{2}'>", campoFormId, campoPesquisa.FormularioPesquisa != null ? campoPesquisa.FormularioPesquisa.Id : campoPesquisa.IdFormularioPesquisa, classCss));
            resultado.Append("<div style='width:50px; float:left;'>");
            resultado.Append(string.Format("<input type='button' class='btnBusca' id='btnListaidParam{0}' style='width: 50%; float:right;' {1} />", campoFormId, readOnly));
            resultado.Append("</div>");
            resultado.Append("<div style='width:63%; float:left;'>");
            // The select name is built from CampoTabela alone, without the form prefix, and gets
            // [] only for inline forms; for example, 'SelectidParamcli[]'.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                resultado.Append(string.Format(" <select name='SelectidParam{0}[]' id='SelectidParam{0}[]' size='5' style='width:100%;' {1} >", campo.CampoTabela, readOnly));
            else
                resultado.Append(string.Format(" <select name='SelectidParam{0}' id='SelectidParam{0}' size='5' style='width:100%;' {1} >", campo.CampoTabela, readOnly));
            if (!String.IsNullOrEmpty(Valor))
            {
                // Valor 'a=Alpha#b' gives two options: value a with text Alpha, and value b with
                // text b. Empty segments are dropped, and a segment such as 'a=b=c' splits into
                // three parts and is skipped.
                foreach (string dupla in Valor.Split(new String[] { "#" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] valorDupla = dupla.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (valorDupla.Length == 1)
                    {
                        resultado.Append(string.Format("<option value='{0}'>{0}</option>", HttpUtility.HtmlEncode(valorDupla[0])));
                    }
                    else if (valorDupla.Length == 2)
                    {
                        string value = HttpUtility.HtmlEncode(valorDupla[0]);
                        string text = HttpUtility.HtmlEncode(valorDupla[1]);
                        resultado.Append(string.Format("<option value='{0}'>{1}</option>", value, text));
                    }
                }
            }
            resultado.Append("</select>");
            // The hidden input uses the same form-prefixed suffix as the container and starts with
            // no value.
            resultado.Append(string.Format(" <input type='hidden' id='arrayidParam{0}' name='arrayidParam{0}'/>", campoFormId));
            resultado.Append("</div>");
            // Together, these four closes end the select column, the idParam container, the
            // form-item and the outer column div.
            resultado.Append("</div>");
            resultado.Append("</div>");
            resultado.Append("</div>");
            return resultado.ToString();
        }


        /// <summary>
        /// The parameter version has no required marker, disabled state or inline [] naming; its
        /// ids use IdParametro, and rel is the id of ConsultaPesquisa.
        /// </summary>
        public override string ToHtml(ParametroConsulta parametro)
        {
            var resultado = new StringBuilder();
            string classCss = "pesquisalista";

            resultado.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna)
                + "%; background-color: transparent;'>");
            // Label is compared to "" directly, so a label that is empty is skipped.
            if (parametro.Label != "")
                resultado.Append("<div class='form-label'>" + parametro.Label + "</div>");

            resultado.Append("<div class='form-item'>");
            resultado.Append(string.Format("<div id='idParam{0}' rel='{1}' class='{2}'>", parametro.IdParametro, parametro.ConsultaPesquisa.Id, classCss));
            resultado.Append("<div style='width:50px; float:left;'>");
            resultado.Append(string.Format("<input type='button' class='btnBusca' id='btnListaidParam{0}' style='width: 50%; float:right;'/>", parametro.IdParametro));
            resultado.Append("</div>");
            resultado.Append("<div style='width:63%; float:left;'>");

            resultado.Append(string.Format(" <select name='SelectidParam{0}' id='SelectidParam{0}' size='5' style='width:100%;'>", parametro.IdParametro));

            // Uses the same 'value=text' parsing as the form version, except that each list entry
            // is already one pair, so there is no '#' splitting.
            foreach (string dupla in parametro.ValoresSelecionados)
            {
                string[] valorDupla = dupla.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                if (valorDupla.Length == 1)
                {
                    resultado.Append(string.Format("<option value='{0}'>{0}</option>", HttpUtility.HtmlEncode(valorDupla[0])));
                }
                else if (valorDupla.Length == 2)
                {
                    string value = HttpUtility.HtmlEncode(valorDupla[0]);
                    string text = HttpUtility.HtmlEncode(valorDupla[1]);
                    resultado.Append(string.Format("<option value='{0}'>{1}</option>", value, text));
                }
            }

            resultado.Append("</select>");
            resultado.Append(string.Format(" <input type='hidden' id='arrayidParam{0}' name='arrayidParam{0}'/>", parametro.IdParametro));
            resultado.Append("</div>");
            resultado.Append("</div>");
            resultado.Append("</div>");
            resultado.Append("</div>");
            return resultado.ToString();
        }
    }
}
