/*
 * Holds the state of one request as it is processed: the request and response XML, operation,
 * status, SEFAZ and system return codes, the next-step code and message, timestamps, the access
 * key and a print flag. Impressao renders a subset of these fields as labelled lines.
 */
using System;

namespace CentralSAT.Objetos
{
    public class ObRequisicao
    {
        //CONTROLE
        public String Identificador;
        public String XmlRequisicao;
        public String XmlResposta;
        /// <summary>
        /// ProximaEtapa.defineRetorno compares this with "1" to choose status "4" over "2" on
        /// success.
        /// </summary>
        public String Operacao;
        /// <summary>
        /// defineRetorno sets this to "2", "3" or "4", to "0" when the code starts with neither S
        /// nor F, or to "-1" on an exception.
        /// </summary>
        public String Status;

        //RETORNO
        public int NumeroSessao;
        public int NumeroCupom;

        //Códigos da Sefaz
        public String CodigoRetornoSEFAZ;
        public String MensagemRetornoSEFAZ;

        //Códigos do Sistema
        public String CodigoRetorno;
        public String MensagemRetorno;
        public String CodigoProximaEtapa;
        public String MensagemProximaEtapa;

        public String DataHoraCadastro;
        public String DataHoraResposta;

        public string CampoChaveNFe;
        public string ChaveAcessoNFe;

        public String nserieSAT;
        public String nCFe;
        public String CodControle;
        public bool ImprimirCupom;

        /// <summary>
        /// Each field is preceded by CRLF, so the text starts with a line break, and null strings
        /// print as empty. Operacao, CampoChaveNFe, nserieSAT, nCFe, CodControle and ImprimirCupom
        /// are left out, and ChaveAcessoNFe appears under the label ChaveCupom.
        /// </summary>
        public String Impressao()
        {
            return "" +
            "\r\n[Identificador]: " + this.Identificador +
            "\r\n[XmlRequisicao]: " + this.XmlRequisicao +
            "\r\n[XmlResposta]: " + this.XmlResposta +
            "\r\n[Status]: " + this.Status +
            "\r\n[NumeroSessao]: " + this.NumeroSessao +
            "\r\n[NumeroCupom]: " + this.NumeroCupom +
            "\r\n[CodigoRetornoSEFAZ]: " + this.CodigoRetornoSEFAZ +
            "\r\n[MensagemRetornoSEFAZ]: " + this.MensagemRetornoSEFAZ +
            "\r\n[CodigoRetorno]: " + this.CodigoRetorno +
            "\r\n[MensagemRetorno]: " + this.MensagemRetorno +
            "\r\n[CodigoProximaEtapa]: " + this.CodigoProximaEtapa +
            "\r\n[MensagemProximaEtapa]: " + this.MensagemProximaEtapa +
            "\r\n[DataHoraCadastro]: " + this.DataHoraCadastro +
            "\r\n[DataHoraResposta]: " + this.DataHoraResposta +
            "\r\n[ChaveCupom]: " + this.ChaveAcessoNFe;
        }
    }
}
