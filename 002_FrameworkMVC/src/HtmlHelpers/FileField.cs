/*
 * Renders a file-upload field as a file input followed by a download button and a clear button,
 * inside a labelled column div. Every file input gets the fixed name 'arquivos', so the field is
 * told apart by its id. Both buttons carry the table column in rel and the form id in form, so
 * client script can link them back to this field.
 */
using System;
using System.Text;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    public class FileField : HtmlGenerator
    {
        public FileField(string valor)
        {
            Valor = valor;
        }

        public override string ToHtml(CampoFormulario campo)
        {
            // Unlike the other fields, Requerido adds no requerido class here; it only produces
            // the asterisk below.
            string mascara = campo.Mascara;
            string readOnly = campo.ApenasLeitura ? "disabled='disabled'" : "";

            var strbuilder = new StringBuilder();
            strbuilder.Append("<div class='left' style='background-color: transparent; width: " + Convert.ToString(campo.TamanhoColuna == 0 ? 100 : campo.TamanhoColuna) + "%;'>");
            if (campo.Requerido)
                strbuilder.Append("<span class='campo-requerido'>*</span>");
            if (campo.Label != "")
                strbuilder.Append("<div class='form-label' id='" + campo.Formulario.Id + "_label" + campo.CampoTabela + "' >" + campo.Label + "</div>");

            strbuilder.Append("<div class='form-item'>");
            string campoId = "";
            // For inline forms the id keeps the [] suffix, and that suffix is carried into the
            // button ids built from it.
            if (campo.Formulario.TipoFormulario == TipoFormulario.Inline)
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela + "[]";
            else
                campoId = campo.Formulario.Id + "_" + campo.CampoTabela;

            strbuilder.Append(string.Format("<input type='file' name='arquivos' style='float: left; width: 350px;' id='{0}' form='{1}' title='{2}' class='{3}' {4} style='{5}'/>",
                                              campoId, campo.Formulario.Id, campo.Label, mascara, readOnly, campo.Estilo));
            // Button ids prefix the field id; for example, form 'f1' with field 'anexo' gives
            // 'btnDownload_f1_anexo', or 'btnDownload_f1_anexo[]' inline.
            strbuilder.AppendLine("<input type='button' class='btnDownloadAnexo' id='btnDownload_" + campoId + "' rel='" + campo.CampoTabela + "' form='"
                + campo.Formulario.Id + "' title='Download do Arquivo' />");
            strbuilder.AppendLine("<input type='button' class='btnLimpar' id='btnLimpar_" + campoId + "' rel='" + campo.CampoTabela + "'  form='"
                + campo.Formulario.Id + "' title='Apagar Arquivo' />");

            strbuilder.Append("</div>");
            strbuilder.Append("</div>");
            return strbuilder.ToString();
        }
    }
}
