/*
 * Reads and updates the invoice and fiscal-coupon tables for SAT processing, keeping the current
 * document in the shared obNotaFiscal. GetDadosNotaFiscal picks a company's newest pending coupon
 * and then calls GetDadosItensNotaFiscal to load its observation and equipment serial. If that
 * supplementary row is missing, AtualizaStatusNotaFiscal(2) is called.
 * GetDadosNotaFiscalCancelamento picks the newest coupon that is waiting for cancellation.
 * AtualizaStatusNotaFiscal writes the resulting status codes back. The later methods read
 * CodControle, IdEmpresa and TipoProcessamento from obNotaFiscal, so one of the two loaders must
 * run first. Every failure is logged, raised as a warning and rethrown.
 */
using CentralSAT.Objetos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.IxviniaWeb
{
    public class CupomFiscalAPI : CupomFiscalFactory
    {
        public CupomFiscalAPI(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Always returns true, so no field check happens at this level.
        /// </summary>
        public override bool VerificaCamposSatNotaFiscal()
        {
            return true;
        }

        protected override bool GetDadosNotaFiscal(int idEmpresa)
        {
            bool b = false;

            try
            {
                // "2" is used below as the NF.TipoMovimento filter value.
                obNotaFiscal.TipoControle = "2"; //NOTA
                // Takes the newest invoice by DataMovimento whose coupon has STATUSIMPCUPOM 0 or
                // 5. The LEFT JOIN looks for a SATTransacoes row with Operacao 1 and Status 2 for
                // the same invoice and company; without one, satIdentificador is 0 and the date
                // falls back to getDate(). A null NumEquipamento becomes -1. Freight, insurance
                // and expenses are summed with nulls as 0, for example 10 + 0 + 2.5 = 12.5.
                string xStrSql = "SELECT TOP 1 NF.IdEmpresa, NF.IdNotaFiscal, CP.NumCupom, NF.IdEntidade, ISNULL(CP.NumEquipamento, -1) as NumE, (ISNULL(NF.ValorFrete, 0) + ISNULL(NF.ValorSeguro, 0) + ISNULL(NF.ValorDespesas, 0)) as ValAcresc, NF.TipoNotaCupom as tnc , ISNULL(sat.Identificador, 0) as satIdentificador, ISNULL(sat.DataHoraResposta, getDate()) as satDataEmissao FROM fiNotaFiscal as NF JOIN fiCupomFiscal as CP ON CP.IdNotaFiscal=NF.IdNotaFiscal LEFT JOIN SATTransacoes as sat ON sat.CodControle=NF.IdNotaFiscal AND sat.IdEmpresa=NF.IdEmpresa AND sat.Operacao=1 AND sat.Status=2 Where NF.IdEmpresa = @IdEmpresa AND NF.TipoMovimento = @TipoControle AND CP.STATUSIMPCUPOM in (0,5) ORDER BY NF.DataMovimento Desc";

                Dictionary<string, object> dp = new Dictionary<string, object>();
                dp.Add("IdEmpresa", idEmpresa);
                dp.Add("TipoControle", obNotaFiscal.TipoControle);
                DataTable dtTable = gestor.ExecuteQuery(xStrSql, dp);

                // With no matching row, obNotaFiscal keeps its earlier values apart from
                // TipoControle, and the method returns false.
                if (dtTable.Rows.Count > 0)
                {
                    obNotaFiscal.IdEmpresa = Convert.ToString(dtTable.Rows[0]["IdEmpresa"]);
                    obNotaFiscal.CodControle = Convert.ToString(dtTable.Rows[0]["IdNotaFiscal"]);
                    obNotaFiscal.NumDocumento = Convert.ToString(dtTable.Rows[0]["NumCupom"]);
                    obNotaFiscal.CodEntidade = Convert.ToString(dtTable.Rows[0]["IdEntidade"]);
                    obNotaFiscal.NumEquipamentoCF = Convert.ToString(dtTable.Rows[0]["NumE"]);
                    obNotaFiscal.ValorTotalAcrescimo = Convert.ToDecimal(dtTable.Rows[0]["ValAcresc"]);
                    obNotaFiscal.TipoProcessamento = Convert.ToInt32(dtTable.Rows[0]["tnc"]);
                    // IdEmpresa is right-aligned to width 6 and the padding spaces become zeros,
                    // so "42" becomes "    42", then "000042", giving "M000042".
                    obNotaFiscal.EmpresaMestre = "M" + String.Format("{0,6:d}", obNotaFiscal.IdEmpresa).Replace(" ", "0");

                    int satId = Convert.ToInt32(dtTable.Rows[0]["satIdentificador"]);
                    DateTime dEmissao = Convert.ToDateTime(dtTable.Rows[0]["satDataEmissao"]);
                    // A positive identifier means a SAT transaction already exists for this
                    // invoice. The user is warned, the invoice is updated from that transaction,
                    // and false is returned so this coupon is not emitted again.
                    if (satId > 0)
                    {
                        StringBuilder sbAviso = new StringBuilder();
                        sbAviso.Append("Foi encontrado um Cupom Fiscal para processamento já emitido anteriormente em ").Append(dEmissao.ToShortDateString()).Append(" às ").Append(dEmissao.ToLongTimeString());
                        sbAviso.Append(" referente ao controle ").Append(obNotaFiscal.CodControle).AppendLine(". ").AppendLine("");
                        sbAviso.Append("Por segurança o sistema irá atualizar os dados do Controle ").Append(obNotaFiscal.CodControle).Append(" ");
                        sbAviso.Append(" com as informações desta emissão [").Append(satId).Append("].");
                        gestor.DisparaWarning(sbAviso.ToString());
                        gestor.log.write("[GetDadosNotaFiscal] " + sbAviso.ToString());

                        ObRequisicao objRequisicao = new ObRequisicao();
                        objRequisicao.Operacao = "1";
                        objRequisicao.CodControle = obNotaFiscal.CodControle;
                        objRequisicao.Status = "1";
                        objRequisicao.Identificador = Convert.ToString(satId);
                        AtualizaDadosNotaFiscalCupomEmitidoAnteriormente(obNotaFiscal, objRequisicao);
                        return false;
                    }

                    gestor.log.write("NOTA: " + obNotaFiscal.getDados());

                    // The result is true only when the supplementary query also finds the row;
                    // otherwise that method has already set status 2.
                    if (GetDadosItensNotaFiscal())
                    {
                        b = true;
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosNotaFiscal] FALHA - Mensagem: " + ex.Message);
                throw ex;
            }
            return b;
        }

        /// <summary>
        /// Loads the newest coupon with STATUSIMPCUPOM 3. It does not look for a SAT transaction
        /// and does not load items. NumEquipamentoCF and ValorTotalAcrescimo are left as they were.
        /// </summary>
        protected override bool GetDadosNotaFiscalCancelamento(int idEmpresa)
        {
            bool b = false;

            try
            {
                obNotaFiscal.TipoControle = "2"; //NOTA
                string xStrSql = "SELECT TOP 1 NF.IdEmpresa, NF.IdNotaFiscal, CP.NumCupom, NF.IdEntidade, NF.TipoNotaCupom as tnc FROM fiNotaFiscal as NF JOIN fiCupomFiscal as CP ON CP.IdNotaFiscal=NF.IdNotaFiscal Where NF.IdEmpresa = @IdEmpresa AND NF.TipoMovimento = @TipoControle AND CP.STATUSIMPCUPOM = 3 ORDER BY NF.DataMovimento Desc";

                Dictionary<string, object> dp = new Dictionary<string, object>();
                dp.Add("IdEmpresa", idEmpresa);
                dp.Add("TipoControle", obNotaFiscal.TipoControle);
                DataTable dtTable = gestor.ExecuteQuery(xStrSql, dp);

                if (dtTable.Rows.Count > 0)
                {
                    obNotaFiscal.IdEmpresa = Convert.ToString(dtTable.Rows[0]["IdEmpresa"]);
                    obNotaFiscal.CodControle = Convert.ToString(dtTable.Rows[0]["IdNotaFiscal"]);
                    obNotaFiscal.NumDocumento = Convert.ToString(dtTable.Rows[0]["NumCupom"]);
                    obNotaFiscal.CodEntidade = Convert.ToString(dtTable.Rows[0]["IdEntidade"]);
                    obNotaFiscal.TipoProcessamento = Convert.ToInt32(dtTable.Rows[0]["tnc"]);
                    obNotaFiscal.EmpresaMestre = "M" + String.Format("{0,6:d}", obNotaFiscal.IdEmpresa).Replace(" ", "0");
                    b = true;
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosNotaFiscalCancelamento] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosNotaFiscalCancelamento] FALHA - Mensagem: " + ex.Message);
                throw ex;
            }
            return b;
        }

        protected override bool GetDadosItensNotaFiscal()
        {
            bool b = false;

            try
            {
                obNotaFiscal.TipoControle = "2"; //NOTA
                // Re-reads the same invoice by CodControle. Both joins are LEFT joins, so a row
                // comes back whenever the invoice still matches the company and TipoMovimento. obs
                // is filled only from a type-2 observation starting with "CNPJ/CPF", and is empty
                // otherwise. NSerie is the equipment serial when fiEquipamentoCF has it, and -1
                // otherwise.
                string xStrSql = "SELECT TOP 1 ISNULL(ONF.Observacao, '') as obs, ISNULL(EqECF.NumSerie, -1) as NSerie FROM fiNotaFiscal as NF LEFT JOIN fiNotaFiscalObservacao ONF ON ONF.IdNotaFiscal=NF.IdNotaFiscal AND ONF.IdTipoObs = 2 AND ONF.Observacao LIKE 'CNPJ/CPF%' LEFT JOIN fiEquipamentoCF as EqECF ON eqECF.NumSerie=@NumEquipamentoECF Where NF.IdEmpresa = @IdEmpresa AND NF.TipoMovimento = @TipoControle AND NF.IdNotaFiscal=@CodControle";

                Dictionary<string, object> dp = new Dictionary<string, object>();
                dp.Add("CodControle", obNotaFiscal.CodControle);
                dp.Add("NumEquipamentoECF", obNotaFiscal.NumEquipamentoCF);
                dp.Add("IdEmpresa", obNotaFiscal.IdEmpresa);
                dp.Add("TipoControle", obNotaFiscal.TipoControle);
                DataTable dtTable = gestor.ExecuteQuery(xStrSql, dp);

                if (dtTable.Rows.Count > 0)
                {
                    obNotaFiscal.Observacao = Convert.ToString(dtTable.Rows[0]["obs"]);
                    // This overwrites the NumE value stored by GetDadosNotaFiscal with the serial
                    // found in fiEquipamentoCF, or with -1.
                    obNotaFiscal.NumEquipamentoCF = Convert.ToString(dtTable.Rows[0]["NSerie"]);
                    b = true;
                }
                else
                {
                    // The invoice no longer matches the filters, so its coupon is moved to status
                    // 2 and false is returned.
                    gestor.log.write("[GetDadosItensNotaFiscal] Esta Nota Não cumpre os requisitos necessarios - Mudando Status para 2");
                    AtualizaStatusNotaFiscal(2);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosItensNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosItensNotaFiscal] FALHA CodControle[" + obNotaFiscal.CodControle + "] - Mensagem: " + ex.Message);
                throw ex;
            }
            return b;
        }

        protected override bool AtualizaStatusNotaFiscal(int Status)
        {
            bool b = false;

            try
            {                
                string xStatusCUPOMFISCAL = "";
                string xStatusNotaFiscal = "";
                string msg = "";

                // Status is mapped to a pair of values: 2 gives coupon 2 and invoice 2; 6 gives
                // coupon 4 and invoice 6; 7 gives coupon 5 and invoice 3. Any other value leaves
                // both status strings and the message empty.
                if (Status == 2)
                {
                    xStatusCUPOMFISCAL = "2";
                    xStatusNotaFiscal = "2";
                    msg = "Cupom esta sendo processado pelo SAT";
                }
                else if (Status == 6)
                {
                    xStatusCUPOMFISCAL = "4";
                    xStatusNotaFiscal = "6";
                    msg = "Cupom cancelado através do SAT";
                }
                else if (Status == 7)
                {
                    // Coupon status 5 is one of the values (0,5) that GetDadosNotaFiscal selects,
                    // so after a failed cancellation the coupon becomes a candidate for emission
                    // again.
                    xStatusCUPOMFISCAL = "5";
                    xStatusNotaFiscal = "3";
                    msg = "Falha no cancelamento do cupo através do SAT";
                }                              

                // A null CodControle becomes an empty string, and single quotes are doubled before
                // the value is embedded in the SQL text.
                string codControle = (obNotaFiscal.CodControle ?? "").Replace("'", "''");
                string sSql = "UPDATE fiCupomFiscal SET StatusImpCupom=" + xStatusCUPOMFISCAL + ", Mensagem='" + msg + "' WHERE IdNotaFiscal='" + codControle + "'";
                gestor.log.write("QUERY ATUALIZACAO Cupom: " + sSql);
                gestor.ExecuteQuery1(sSql);       
        
                // The invoice's NFeStatusNota is changed only when TipoNotaCupom was 2; the coupon
                // row is always updated.
                if(obNotaFiscal.TipoProcessamento == 2)
                {
                    sSql = "UPDATE fiNotaFiscal SET NFeStatusNota=" + xStatusNotaFiscal + " WHERE IdNotaFiscal='" + codControle + "'";
                    gestor.log.write("QUERY ATUALIZACAO Nota: " + sSql);
                    gestor.ExecuteQuery1(sSql);
                }

                // Success returns true; any failure throws instead of returning false.
                b = true;
            }
            catch (Exception ex)
            {
                gestor.log.write("[AtualizaStatusNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AtualizaStatusNotaFiscal] FALHA CodControle[" + obNotaFiscal.CodControle + "] - Mensagem: " + ex.Message);
                throw ex;
            }
            return b;
        }
    }
}
