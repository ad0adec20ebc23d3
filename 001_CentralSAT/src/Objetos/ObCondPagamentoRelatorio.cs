/*
 * Holds the payment condition, customer and receipt identifiers for a receipt report as public
 * fields.
 */
using System.Windows.Forms;
namespace CentralSAT.Objetos
{
    public class ObCondPagamentoRelatorio
    {
        public int isAVista;
        public string NomeCondPagamento;
        public string NumCNPJ;
        public string CodEntidade;
        public string NomeEntidade;
        public string Endereco;
        public string Bairro;
        public string NomeCidade;
        public string CodEstado;
        public string CodControle;
        public string NumCupom;

        /// <summary>
        /// Only isAVista and four of the strings get defaults here; the entity and address fields
        /// stay null until assigned.
        /// </summary>
        public ObCondPagamentoRelatorio()
        {
            this.isAVista = 0;
            this.NomeCondPagamento = "";
            this.NumCNPJ = "";
            this.CodControle = "";
            this.NumCupom = "";

        }

    }
}
