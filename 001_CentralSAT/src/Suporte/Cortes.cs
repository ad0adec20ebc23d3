using System;

namespace CentralSAT.Suporte
{
    /// <summary>
    /// Cuts pieces out of a text in order: each ExtraiDado2 searches from where the previous
    /// match ended and moves past it.
    /// </summary>
    public class Cortes
    {
        private readonly string texto;
        private int posicao;

        public Cortes(string texto)
        {
            this.texto = texto ?? "";
        }

        public string ExtraiDado2(string inicio, string fim)
        {
            return ExtraiDado2(inicio, fim, false);
        }

        /// <summary>
        /// The text between the next inicio and the following fim, with both marks when
        /// incluiMarcas; "" when either is not found, and then the cursor stays where it was.
        /// </summary>
        public string ExtraiDado2(string inicio, string fim, bool incluiMarcas)
        {
            int i = texto.IndexOf(inicio, posicao, StringComparison.Ordinal);
            if (i < 0)
                return "";
            int j = texto.IndexOf(fim, i + inicio.Length, StringComparison.Ordinal);
            if (j < 0)
                return "";
            posicao = j + fim.Length;
            if (incluiMarcas)
                return texto.Substring(i, posicao - i);
            return texto.Substring(i + inicio.Length, j - i - inicio.Length);
        }
    }
}
