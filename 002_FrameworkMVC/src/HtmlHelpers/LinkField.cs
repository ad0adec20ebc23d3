/*
 * Renders a form field as a button whose caption and tooltip are the field's label, and whose
 * onclick runs the field's Link text. No label div or required marker is written, and the button's
 * CSS class comes from ImagemLink.
 */
using System;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class LinkField : HtmlGenerator
    {
        public LinkField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";

            var strbuilder = new StringBuilder();
            strbuilder.Append("<div class='left' style='width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna)
                    + "%; background-color: transparent;'>");
            strbuilder.Append("<div class='form-item'>");

            string campoId = "";
            // Inline forms add [] to the name and id so that repeated rows share one name.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela;

            // The repeated {3} placeholder puts the label into both title and value, and Link
            // fills the single-quoted onclick attribute.
            strbuilder.Append(string.Format("<input type='button' name='{0}' id='{1}' form='{2}' title='{3}' value='{3}' onclick='{4}' style='{5}' ",
                                              campoId, campoId, campo.Formulario.Id, campo.Label, campo.Link, campo.Estilo));
            strbuilder.Append(string.Format("class='{0}' {1} />", campo.ImagemLink, readOnly));

            strbuilder.Append("</div>");
            strbuilder.Append("</div>");
            return strbuilder.ToString();
        }
    }
}
