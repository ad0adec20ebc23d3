/*
 * Holds a report image as a name plus string content, through plain get/set properties with no
 * checks.
 */
namespace FrameworkMVC.Relatorios.Models
{
    public class ImagemRelatorio
    {
        #region Campos

        private string _Nome;
        private string _Imagem64;

        #endregion
        #region Propriedades

        public string Nome
        {
            get { return _Nome; }
            set { _Nome = value; }
        }

        /// <summary>
        /// Returns exactly what was set; nothing here checks or converts the text.
        /// </summary>
        public string Imagem64
        {
            get { return _Imagem64; }
            set { _Imagem64 = value; }
        }

        #endregion
    }
}
