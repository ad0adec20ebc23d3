using FrameworkMVC.Classes;

namespace Utils
{
    public static class ExtensoesString
    {
        /// <summary>
        /// Remove os caracteres especiais e limita o texto ao tamanho informado (Uteis.FormataValor).
        /// </summary>
        public static string FormataValor(this string valor, int tamanho)
        {
            return Uteis.FormataValor(valor, tamanho);
        }
    }
}
