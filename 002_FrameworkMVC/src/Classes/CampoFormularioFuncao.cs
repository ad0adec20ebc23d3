/*
 * Pairs a method name with a FuncaoJavascript object; both are plain virtual properties over
 * backing fields, with no checks or behaviour of their own.
 */
using FrameworkMVC.Classes.ObjetoHtml;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Classes
{
    public class CampoFormularioFuncao
    {
        #region Propriedades

        private string _NomeMetodo;
        public virtual string NomeMetodo
        {
            get { return _NomeMetodo; }
            set { _NomeMetodo = value; }
        }


        private FuncaoJavascript _FuncaoJavascript;
        public virtual FuncaoJavascript FuncaoJavascript
        {
            get { return _FuncaoJavascript; }
            set { _FuncaoJavascript = value; }
        } 

        #endregion
    }
}
