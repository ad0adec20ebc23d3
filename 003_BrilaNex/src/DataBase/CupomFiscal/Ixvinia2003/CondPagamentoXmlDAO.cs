/*
 * Loads the payment lines of a SAT fiscal coupon from the local database. getTipoRecebimento reads
 * a receipt-type flag for the company's equipment, and getDetalhesRecebimento totals the
 * document's duplicatas by SAT payment form and appends one PagamentosSat per form to satModel.
 * Both methods read obnf and satModel, which the base class GetDados sets before it calls them.
 * GetDados also resets the payment list, calls getTipoRecebimento first, and calls
 * getDetalhesRecebimento only when the flag is 1.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class CondPagamentoXmlDAO : CondPagamentoXmlFactory
    {
        public CondPagamentoXmlDAO(ObGestor gestor) : base(gestor)
        {
        }

        /// <summary>
        /// Returns -1 when no EquipamentoECF row matches the company and equipment number. GetDados
        /// treats that like any flag other than 1 and records a single code 99 entry. If several
        /// rows match, only the first is read. Query errors are logged and rethrown to GetDados.
        /// </summary>
        public override int getTipoRecebimento()
        {
            int FlagTipoRecebimento = -1;
            try
            {                
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder();

                sql.Clear();
                sql.AppendLine("SELECT FlagTipoRecebimento");
                sql.AppendLine("FROM EquipamentoECF");
                sql.AppendLine("WHERE Empresa = @IdEmpresa");
                sql.AppendLine("AND NumEquipamento = @NumEquipamento");

                parametros.Add("IdEmpresa", obnf.IdEmpresa);
                parametros.Add("NumEquipamento", obnf.NumEquipamentoCF);

                var dtResult = gestor.gerDB.executeQuery(sql.ToString(), parametros);
                
                if (dtResult.Rows.Count > 0)
                {
                    FlagTipoRecebimento = Funcoes.GetValueInt(dtResult.Rows[0]["FlagTipoRecebimento"]);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("Falha getTipoRecebimento",ex);
                throw ex;
            }
            return FlagTipoRecebimento;
        }

        /// <summary>
        /// Sums the duplicatas of the current document, selected by company, TipoControle and
        /// CodControle, per SAT payment form. Returns true when at least one group comes back and
        /// false when none do, which makes GetDados add the code 99 fallback. The LEFT JOINs keep
        /// duplicatas that have no condition or no form; they fall into the null group, which
        /// COALESCE turns into '0'.
        /// </summary>
        public override Boolean getDetalhesRecebimento()
        {
            Boolean result = false;
            try
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder();

                sql.Clear();
                sql.AppendLine(" SELECT COALESCE(F.FormaPagamentoSAT, '0') as CodPagamentoCF ");
                sql.AppendLine(" , Sum(D.ValorDuplicata) as ValorRecebido from Duplicatas D ");
                sql.AppendLine(" LEFT JOIN CondPagto c ON c.Codigo = D.CodCondPagto ");
                sql.AppendLine(" LEFT JOIN FormaPagamento F ON F.Codigo = C.CodFormaPagamento ");
                sql.AppendLine(" where empresa = @empresa ");
                sql.AppendLine(" and D.TipoControle = @TipoControle ");
                sql.AppendLine(" and D.CodControle = @CodControle ");
                sql.AppendLine(" Group By F.FormaPagamentoSAT ");
                sql.AppendLine(" Order By F.FormaPagamentoSAT ");

                parametros.Add("Empresa", obnf.IdEmpresa);
                parametros.Add("TipoControle", obnf.TipoControle);
                parametros.Add("codControle", obnf.CodControle);

                var dtResult = gestor.gerDB.executeQuery(sql.ToString(), parametros);

                if (dtResult.Rows.Count > 0)
                {
                    decimal ValorRecebido = 0;
                    foreach (DataRow row in dtResult.Rows)
                    {
                        PagamentosSat pagamento;
                        pagamento = new PagamentosSat();
                        String CodPagamentoCF = Funcoes.GetValueString(row["CodPagamentoCF"]);
                        // Pads the code to two digits: "3" becomes "03", and "15" stays "15". A
                        // non-numeric code makes long.Parse throw, and the catch below logs and
                        // rethrows it, which aborts GetDados.
                        pagamento.CodMeioPagto = String.Format("{0:00}", long.Parse(CodPagamentoCF));
                        pagamento.Valor = Funcoes.GetValueDecimal(row["ValorRecebido"]);
                        ValorRecebido = ValorRecebido + pagamento.Valor;
                        // The null group's "0" arrives here as "00" and is sent as "01", so
                        // duplicatas without a mapped payment form are reported under code 01.
                        if (pagamento.CodMeioPagto == "00")
                        {
                            pagamento.CodMeioPagto = "01";
                        }
                        gestor.log.write("COD PAGAMENTO: "+pagamento.CodMeioPagto+" - "+pagamento.Valor);
                        // Entries are appended in ascending SAT-form order to the list that
                        // GetDados has just replaced with a new, empty one.
                        satModel.PagamentosSat.Add(pagamento);
                    }
                    result = true;
                }
                else
                {
                    gestor.log.write("NAO OBTEVE RESPOSTA NA CONSULTA DE CONDICAO DE PAGAMENTO");
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("Falha getTipoRecebimento", ex);
                throw ex;
            }
            return result;            
        }
        
    }
}
