/*
 * Describes one server-side command: its SQL text, command kind, search kind and parameter list,
 * linked to either a Formulario or a ConsultaSimples. SetFormulario and SetConsulta keep those two
 * links exclusive.
 */
using System.Collections.Generic;
using FrameworkMVC.Classes.Consulta;

namespace FrameworkMVC.Classes.RegraNegocio
{
    public class MetodoServer
    {
        public virtual string NomeMetodo { get; set; }
        public virtual string IdFormulario { get; private set; }
        public virtual string IdConsulta { get; private set; }
        public virtual string ComandoSql { get; set; }
        public virtual TipoComandoEnum TipoComando { get; set; }
        public virtual Formulario.ETipoPesquisa TipoPesquisa { get; set; }
        public virtual IList<ParametroMetodo> ListaParametros { get; set; }
        public virtual Formulario FormularioRef { get; private set; }
        public virtual ConsultaSimples ConsultaRef { get; private set; }

        /// <summary>
        /// Clears ConsultaRef so only FormularioRef stays set. SetConsulta does the reverse, so
        /// whichever call comes last decides the link.
        /// </summary>
        public virtual void SetFormulario(Formulario formulario)
        {
            FormularioRef = formulario;
            ConsultaRef = null;
        }

        public virtual void SetConsulta(ConsultaSimples consulta)
        {
            ConsultaRef = consulta;
            FormularioRef = null;
        }

        public enum TipoComandoEnum
        {
            Select,
            Insert,
            Update,
            Delete
        }

        public MetodoServer()
        {
            // Starts with an empty list so parameters can be added without a null check, unless
            // the public setter later assigns null.
            ListaParametros = new List<ParametroMetodo>();
        }
    }
}
