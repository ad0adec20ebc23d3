/*
 * Loads the payment methods of the current invoice and adds them to the SAT model. The invoice's
 * CodControle is passed to the database function GetFormasPagamentoNotaFiscal, and each returned
 * row becomes one PagamentosSat entry in satModel.PagamentosSat. The method returns true only when
 * at least one row came back. Any exception is logged and rethrown.
 */
using CentralSAT.Objetos;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;
using BrilaNex.SatFrame;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.IxviniaWeb
{
    public class CondPagamentoXmlAPI : CondPagamentoXmlFactory
    {
        public CondPagamentoXmlAPI(ObGestor gestor)
            : base(gestor) { }

        /// <summary>
        /// Returns the constant 1 for every instance of this class.
        /// </summary>
        public override int getTipoRecebimento()
        {
            return 1;
        }

        public override bool getDetalhesRecebimento()
        {
            bool retorno = false;
            try
            {
                var parametros = new Dictionary<string, object>();
                parametros.Add("CodControle", obnf.CodControle);
                StringBuilder sql = new StringBuilder();
                sql.Clear();
                sql.Clear();
                sql.AppendLine("Select CodigoFormaPagto, Valor from dbo.GetFormasPagamentoNotaFiscal(@CodControle)");
                DataTable tbl = gestor.ExecuteQuery(sql.ToString(), parametros);
                // With no rows, nothing is added to the model and the method returns false after
                // logging.
                if (tbl.Rows.Count > 0)
                {
                    foreach (DataRow drItens in tbl.Rows)
                    {
                        var pag = new PagamentosSat();
                        string CodPag = CentralSAT.Suporte.Funcoes.GetValueString(drItens["CodigoFormaPagto"]);

                        // The code is zero-padded to two digits, so "3" becomes "03" and "12"
                        // stays "12". A non-numeric or empty code makes long.Parse throw, which
                        // the catch logs and rethrows.
                        pag.CodMeioPagto = string.Format("{0:00}", long.Parse(CodPag));
                        pag.Valor = CentralSAT.Suporte.Funcoes.GetValueDecimal(drItens["Valor"]);
                        gestor.log.write("COD PAGAMENTO: " + pag.CodMeioPagto + " - " + pag.Valor);
                        // The list is appended to, never cleared here, so each call adds its rows
                        // to whatever satModel.PagamentosSat already holds.
                        satModel.PagamentosSat.Add(pag);
                    }
                    retorno = true;
                }
                else
                    gestor.log.write("NAO OBTEVE RESPOSTA NA CONSULTA DE CONDICAO DE PAGAMENTO");
            }
            catch (Exception e)
            {
                gestor.log.write("Falha getTipoRecebimento", e);
                throw;
            }
            return retorno;
        }
    }
}
