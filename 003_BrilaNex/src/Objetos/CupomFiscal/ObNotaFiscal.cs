/*
 * Plain data holder for an invoice that is being turned into a coupon; getDados writes every field
 * as Name[value] on one line for logging.
 */
using System;
using System.Text;

namespace BrilaNex.Objetos.CupomFiscal
{
    /// <summary>
    /// The ERP invoice being turned into a coupon, as the DAOs read it.
    /// </summary>
    public class ObNotaFiscal
    {
        /// <summary>
        /// All identifiers are kept as strings; only the type codes, the surcharge total and the
        /// expiry flag have other types.
        /// </summary>
        public string IdEmpresa;
        public string CodControle;
        public string TipoControle;
        public string NumDocumento;
        public string CodEntidade;
        public string EmpresaMestre;
        public string NumEquipamentoCF;
        public string Observacao;
        public string ObservacaoEntidade;
        public int TipoEquipamento;
        public int TipoProcessamento;
        public decimal ValorTotalAcrescimo;
        public bool expirado;

        /// <summary>
        /// The fields as one line of text for the log.
        /// </summary>
        public string getDados()
        {
            // Fields follow in a fixed order, each value closed by ']' before the next label, e.g.
            // IdEmpresa[1] TipoControle[...]. A null string leaves empty brackets, the bool prints
            // as True or False, and the decimal uses the current culture's format.
            return new StringBuilder()
                .Append("IdEmpresa[").Append(IdEmpresa)
                .Append("] TipoControle[").Append(TipoControle)
                .Append("] CodControle[").Append(CodControle)
                .Append("] NumDocumento[").Append(NumDocumento)
                .Append("] CodEntidade[").Append(CodEntidade)
                .Append("] EmpresaMestre[").Append(EmpresaMestre)
                .Append("] NumEquipamentoCF[").Append(NumEquipamentoCF)
                .Append("] TipoEquipamento[").Append(TipoEquipamento)
                .Append("] TipoProcessamento[").Append(TipoProcessamento)
                .Append("] ValorTotalAcrescimo[").Append(ValorTotalAcrescimo)
                .Append("] expirado[").Append(expirado)
                .Append("] Observacao[").Append(Observacao)
                .Append("] ObservacaoEntidade[").Append(ObservacaoEntidade).Append("]")
                .ToString();
        }
    }
}
