using System;
using System.Text;
using System.Web;

namespace FrameworkMVC.Classes
{
    public static class Uteis
    {
        /// <summary>
        /// Remove os acentos dos caracteres de uma String recebido pelo parametro
        /// </summary>
        public static string RemoveAcentos(string txt)
        {
            // A null txt throws here, as in every method of this class, since none checks for
            // null.
            txt = txt.Replace("ß", "B").Replace("°", "o").Replace("ð", "d").Replace("´", string.Empty).Replace("`", string.Empty);
            // Characters the Cyrillic code page cannot map exactly go through its fallback before
            // being written as bytes.
            var bytes = System.Text.Encoding.GetEncoding("Cyrillic").GetBytes(txt);
            // ASCII decoding turns every byte above 127 into '?', so the result is always plain
            // ASCII.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }
        /// <summary>
        /// Remove caracteres especiais de uma string
        /// </summary>
        /// <param name="valor">String que se quer remover os caracteres</param>
        /// <returns>String formatada sem caracteres especiais</returns>
        public static string SubstituirCaracteresEspeciais(string valor)
        {
            valor = valor.Replace("$", string.Empty).Replace("€", string.Empty).Replace("Š", string.Empty).Replace("¡", string.Empty);
            valor = valor.Replace("¢", string.Empty).Replace("£", string.Empty).Replace("¤", string.Empty).Replace("¥", string.Empty);
            valor = valor.Replace("¦", string.Empty).Replace("§", string.Empty).Replace("¨", string.Empty).Replace("©", string.Empty);
            valor = valor.Replace("ª", string.Empty).Replace("«", string.Empty).Replace("¬\u00AD", string.Empty).Replace("®", string.Empty);
            valor = valor.Replace("¯", string.Empty).Replace("°", string.Empty).Replace("±", string.Empty).Replace("´", string.Empty);
            valor = valor.Replace("µ", string.Empty).Replace("¶", string.Empty).Replace("·", string.Empty).Replace("¸", string.Empty);
            valor = valor.Replace("¹", string.Empty).Replace("º", string.Empty).Replace("»", string.Empty).Replace("¼", string.Empty);
            valor = valor.Replace("½", string.Empty).Replace("¾", string.Empty).Replace("¿", string.Empty).Replace("Æ", string.Empty);
            valor = valor.Replace("×", string.Empty).Replace("Ø", string.Empty).Replace("Þ", string.Empty).Replace("æ", string.Empty);
            valor = valor.Replace("ð", string.Empty).Replace("÷", string.Empty).Replace("þ", string.Empty).Replace("ø", string.Empty);
            valor = valor.Replace("ÿ", string.Empty).Replace("|", string.Empty);

            return valor;
        }
        /// <summary>
        /// Remove caracteres indefinidos de uma string
        /// </summary>
        /// <param name="valor">String que se quer remover os caracteres</param>
        /// <returns>String formatada sem caracteres indefinidos</returns>
        public static string SubstituirCaracteresIndefinidos(string valor)
        {
            string tmp = string.Empty;
            foreach (char l_char in valor)
            {
                // Drops DEL, the C1 control block and the no-break space (160); everything else,
                // including codes below 127, is kept.
                if ((l_char >= 127) && (l_char <= 160))
                    tmp = tmp + "";
                else
                    tmp = tmp + l_char;
            }
            return (tmp);
        }
        /// <summary>
        /// Remove os caracteres especiais e indefinidos de uma string
        /// </summary>
        /// <param name="valor">String que se quer remover os caracteres</param>
        /// <returns>String formatada conforme o parametro passado</returns>
        public static string RetiraCaracteresEspeciais(string valor)
        {
            // Accents go first, so every step after this one sees ASCII text plus the entities
            // added below.
            valor = RemoveAcentos(valor);
            // Only the full Environment.NewLine sequence is removed; a lone "\n" or "\r" passes
            // through, as it lies below the 127 to 160 range filtered later.
            valor = valor.Replace(Environment.NewLine, "");
            valor = valor.Replace("\t", " ");
            // "&" is escaped first so the ampersands of the entities added after it are not
            // escaped a second time.
            valor = valor.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("\"\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&#39;");
            valor = valor.Replace("Âº", "o").Replace("Âª", "a").Replace("\u001F", string.Empty);
            valor = SubstituirCaracteresEspeciais(valor);
            valor = SubstituirCaracteresIndefinidos(valor);
            return valor;
        }
        /// <summary>
        /// Remove os caracteres especiais e indefinidos de uma string
        /// </summary>
        /// <param name="valor">String que se quer remover os caracteres</param>
        /// <returns>String formatada conforme o parametro passado</returns>
        public static string FormataValor(string valor)
        {
            valor = RetiraCaracteresEspeciais(valor);
            return valor;
        }
        /// <summary>
        /// Remove os caracteres especiais e indefinidos de uma string e retorna a string de acordo 
        /// com o valor do parametro tamanho 
        /// </summary>
        /// <param name="valor">String que se quer remover os caracteres</param>
        /// <param name="tamanho">Tamanho da string a ser retornada</param>
        /// <returns>String recebida como parametro formatada</returns>
        public static string FormataValor(string valor, int tamanho)
        {
            // The length limit applies after escaping, so entities count in full: "a&b" becomes
            // "a&amp;b" (7 chars), and tamanho 4 yields "a&am".
            valor = RetiraCaracteresEspeciais(valor);

            // A negative tamanho makes this test true and Substring then throws
            // ArgumentOutOfRangeException.
            if (valor.Length > tamanho)
                valor = valor.Substring(0, tamanho);

            return valor;
        }
    }
}
