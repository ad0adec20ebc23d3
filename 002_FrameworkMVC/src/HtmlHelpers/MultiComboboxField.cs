/*
 * Renders multi-select lists as HTML: a select with multiple='multiple' and class multiSelect, for
 * a form field or a query parameter. The form overload writes an empty list with required marking,
 * a label and an inline-aware id. The query overload fills its options from the OpcoesTipoComplexo
 * string.
 */
using System;
using System.Linq;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class MultiComboboxField : HtmlGenerator
    {
        public MultiComboboxField(string valor)
        {
            this.Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            StringBuilder maisHtml = new StringBuilder();

            // Required fields get ' requerido' added to the Mascara class tokens.
            string mascara = campo.Requerido ? campo.Mascara + " requerido" : campo.Mascara;

            maisHtml.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%; background-color: transparent;'>"); //css

            if (campo.Requerido)
                maisHtml.Append("<span class='campo-requerido'>*</span>");

            // The label div's id joins the form id, '_label' and the column, so 'f1' and 'Uf' give
            // 'f1_labelUf'.
            if (campo.Label != "")
                maisHtml.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "'>" + campo.Label + "</div>"); //css

            maisHtml.Append("<div class='form-item'>");

            string idRender = "";

            // In inline forms the id ends in '[]', so every row shares one array-style name.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                idRender = campo.Formulario.Id + "_" + campo.CampoTabela;

            // id and name are the same idRender. The select is written without options.
            maisHtml.Append(string.Format("<select id='{0}' name='{0}' class='multiSelect {1}' multiple='multiple' form='{2}' title='{3}' style='{4}'>", idRender, mascara, campo.Formulario.Id, campo.Label, campo.Estilo));

            maisHtml.Append("</select>");

            maisHtml.Append("</div>");

            maisHtml.Append("</div>");


            return maisHtml.ToString();
        }

        public override string ToHtml(ParametroConsulta parametro)
        {
            StringBuilder maisHtml = new StringBuilder();

            // A TamanhoColuna of 0 means 100% width.
            maisHtml.Append("<div class='left' style='width: " + Convert.ToString(parametro.TamanhoColuna == 0 ? 100 : parametro.TamanhoColuna) + "%; background-color: transparent;'>"); //css

            if (!string.IsNullOrEmpty(parametro.Label))
                maisHtml.Append("<div class='form-label'>" + parametro.Label + "</div>"); //css

            maisHtml.Append("<div class='form-item'>");


            // Unlike the single combo, this overload neither preselects a current value nor writes
            // a condition select.
            maisHtml.Append(string.Format("<select id='{0}' name='{0}' class='multiSelect' multiple='multiple' style='{1}'>", parametro.IdParametro, parametro.Estilo));
            if (!string.IsNullOrEmpty(parametro.OpcoesTipoComplexo))
            {
                // Entries are split on '#', then on '='. 'value=text' gives that pair, a bare
                // 'value' is used for both, and entries with more than one '=' are dropped.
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
