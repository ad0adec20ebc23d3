/*
 * Describes a CRUD-action permission for a form as a multi-select whose options come from
 * ListaMultipla, and renders it as HTML for an edit page.
 */
using System.Collections.Generic;
using System.Text;

namespace FrameworkMVC.Classes
{
    public class PermissaoCrud : PermissaoBase
    {
        /// <summary>
        /// New instances default to a Detail form. AddPermissaoCrudPrincipal overwrites
        /// TipoFormulario with Principal afterwards.
        /// </summary>
        public PermissaoCrud()
            : base()
        {
            TipoPermissao = EnumTipoPermissao.AcaoCrud;
            Tipo = EnumTipoPropriedade.ListaMultipla;
            TipoFormulario = EnumTipoFormulario.Detail;
        }

        // ReSharper disable once InconsistentNaming
        private string _IdFormulario;
        public string IdFormulario
        {
            get { return _IdFormulario; }
            set { _IdFormulario = value; }
        }

        // ReSharper disable once InconsistentNaming
        private EnumTipoFormulario _TipoFormulario;
        public EnumTipoFormulario TipoFormulario
        {
            get { return _TipoFormulario; }
            set { _TipoFormulario = value; }
        }

        // ReSharper disable once InconsistentNaming
        private List<string> _ListaMultipla;
        /// <summary>
        /// Starts null; its creators set it either to action labels or to single-character flags
        /// taken from a stored value.
        /// </summary>
        public List<string> ListaMultipla
        {
            get
            {
                return _ListaMultipla;
            }
            set { _ListaMultipla = value; }
        }

        /// <summary>
        /// Nome serves as the select's id and name, the label's for attribute and the img_ span's
        /// id, so the label targets this select only if Nome is unique on the page. Each list entry
        /// is used as both option value and text, and no option is marked selected here.
        /// ListaMultipla must be set before this call.
        /// </summary>
        public string GetHtml()
        {
            StringBuilder strHtml = new StringBuilder();
            strHtml.AppendLine(string.Format("<label for='{0}' class='col-sm-3 control-label'><span id='img_{0}'></span>{1}</label>",
                Nome, Descricao));
            strHtml.AppendLine("<div class='col-sm-9'> ");

            strHtml.AppendLine(string.Format("<select id='{0}' name='{0}' class='multiSelect' multiple='multiple' title='{1}' style='width: 400px;'>",
                Nome, Descricao));
            foreach (string item in ListaMultipla)
            {
                strHtml.AppendLine(string.Format("<option value='{0}'>{1}</option>", item, item));
            }
            strHtml.AppendLine("</select>");

            strHtml.AppendLine(string.Format("    <p class='help-block small'>{0}</p>", Help));
            strHtml.AppendLine("</div>");
            strHtml.AppendLine("</div>");
            return strHtml.ToString();

        }
    }
}
