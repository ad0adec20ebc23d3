using System;
using FrameworkMVC.Services;
using System.Web.Mvc;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.HtmlHelpers
{
    /// <summary>
    /// Subclasses render either a form field or a report parameter. A non-empty Valor takes
    /// precedence over the field's initial value.
    /// </summary>
    public abstract class HtmlGenerator
    {
        #region Atributos
        private string _valor;
        #endregion Atributos

        #region Propriedades
        public string Valor
        {
            get { return _valor; }
            set { _valor = value; }
        }
        #endregion Propriedades

        #region Métodos
        /// <summary>
        /// Implementations return raw HTML markup. They may change the passed campo while
        /// rendering.
        /// </summary>
        public abstract String ToHtml(CampoFormulario campo);
        /// <summary>
        /// Fields with no parameter form of their own render the parameter as a text box.
        /// </summary>
        public virtual string ToHtml(ParametroConsulta parametro)
        {
            return new TextBoxField(Valor).ToHtml(parametro);
        }
       
        #endregion Métodos
    }
}
