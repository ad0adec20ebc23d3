/*
 * Holds one JavaScript function in two parallel forms, system and client, each with its own call
 * text, function text and list of other FuncaoJavascript instances it depends on. The lists start
 * empty and grow through the two Add methods.
 */
using System.Collections.Generic;

namespace FrameworkMVC.Classes.ObjetoHtml
{
    public  class FuncaoJavascript
    {
        #region Contrutores

        /// <summary>
        /// Creating both lists here keeps the Add methods and enumerating properties from meeting
        /// null unless a subclass reassigns them.
        /// </summary>
        public FuncaoJavascript()
        {
            ListaFuncoesDependenciaSistema = new List<FuncaoJavascript>();
            ListaFuncoesDependenciaCliente = new List<FuncaoJavascript>();
        }

        #endregion
        #region propriedade

        public virtual string Id { get; set; }
        public virtual string ChamadaSistema { get; set; }
        public virtual string ChamadaCliente { get; set; }
        public virtual string Nome { get; set; }
        public virtual string FuncaoSistema { get; set; }
        protected virtual IList<FuncaoJavascript> ListaFuncoesDependenciaSistema { get; set; }
        public virtual string FuncaoCliente { get; set; }
        protected virtual IList<FuncaoJavascript> ListaFuncoesDependenciaCliente { get; set; }

        /// <summary>
        /// Returns the stored list itself, so later additions appear in enumerations started
        /// afterwards.
        /// </summary>
        public virtual IEnumerable<FuncaoJavascript> FuncoesDependentesSistema
        {
            get
            {
                return ListaFuncoesDependenciaSistema;
            }
        }

        public virtual IEnumerable<FuncaoJavascript> FuncoesDependentesCliente
        {
            get
            {
                return ListaFuncoesDependenciaCliente;
            }
        }

        #endregion
        #region métodos

        /// <summary>
        /// Nothing rejects null or duplicates; adding one instance twice lists it twice.
        /// </summary>
        public virtual void AddFuncaoDependenteSistema(FuncaoJavascript funcaoSistema)
        {
            ListaFuncoesDependenciaSistema.Add(funcaoSistema);
        }
        public virtual void AddFuncaoDependenteCliente(FuncaoJavascript funcaoCliente)
        {
            ListaFuncoesDependenciaCliente.Add(funcaoCliente);
        }
        #endregion
    }
}
