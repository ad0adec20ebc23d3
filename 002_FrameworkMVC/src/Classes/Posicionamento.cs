using System.Collections.Generic;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Disposição dos componentes de um container em linhas; cada linha guarda os componentes na ordem das colunas.
    /// </summary>
    public class Posicionamento
    {
        public virtual List<List<object>> Linhas { get; set; }

        public Posicionamento()
        {
            Linhas = new List<List<object>>();
        }

        public virtual Posicionamento AddLinha(params object[] componentes)
        {
            Linhas.Add(new List<object>(componentes));
            return this;
        }
    }
}
