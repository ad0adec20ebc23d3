/*
 * Pairs a table field name with its value as two plain strings; the two-argument constructor sets
 * both through the properties, and the empty one leaves both null.
 */
namespace FrameworkMVC.Classes
{
    public class CampoValor
    {
        private string _campoTabela;
        private string _valorCampo;

        public CampoValor()
        {
        }
        public CampoValor(string campoTabela, string valorCampo) {
            CampoTabela = campoTabela;
            ValorCampo = valorCampo;
        }

        public string CampoTabela
        {
            get { return _campoTabela; }
            set { _campoTabela = value; }
        }

        public string ValorCampo
        {
            get { return _valorCampo; }
            set { _valorCampo = value; }
        }
    }
}
