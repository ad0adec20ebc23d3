/*
 * Holds a list of menu item strings, started empty by the constructor so Add works without a null
 * check.
 */
using System.Collections.Generic;

namespace FrameworkMVC.Classes
{
    public class UsuarioMenu
    {
        #region Propriedades

        public virtual List<string> Itens { get; set;  }

        #endregion

        #region Metodos
        public UsuarioMenu()
        {
            Itens = new List<string>();
        }
        #endregion

    }


}
