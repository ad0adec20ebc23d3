/*
 * Reads and updates fiscal-note records in NotasFiscais, MovEstoque and related tables for coupon
 * processing, working on the shared obNotaFiscal object and the gestor services.
 * GetDadosNotaFiscal picks the company's newest pending note and checks its equipment and any
 * earlier SAT transaction. Depending on the result, it records a failure, reconciles the note, or
 * resets it through AtualizaStatusNotaFiscal, or it goes on to GetDadosItensNotaFiscal for the
 * remaining fields. GetDadosNotaFiscalCancelamento loads the newest note marked for cancellation,
 * and VerificaCamposSatNotaFiscal checks the schema and the payment mapping. Every method logs an
 * exception, shows a warning and rethrows it.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.Dominio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class CupomFiscalDAO : CupomFiscalFactory
    {
        public CupomFiscalDAO(ObGestor gestor):base(gestor) { }

        /// <summary>
        /// Returns true when every check passes. Each missing piece adds one line to msg, and any
        /// text in msg produces a single combined warning and a false result.
        /// </summary>
        public override bool VerificaCamposSatNotaFiscal()
        {
            var retorno = true;
            try
            {
                string script1 = "SCRIPT 105";
                String msg = "";
                // On Firebird the method returns true before any query runs, so neither the column
                // checks nor the index step at the end are performed.
                if (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.FIREBIRD)
                    return true;

                #region NotasFiscais
                StringBuilder cmd = new StringBuilder();
                cmd.AppendLine("SELECT * FROM INFORMATION_SCHEMA.COLUMNS ");
                cmd.AppendLine("WHERE UPPER(TABLE_NAME) = UPPER('NotasFiscais') ");
                cmd.AppendLine("AND UPPER(COLUMN_NAME) = UPPER('ChaveAcessoSat') ");


                // An empty result means the column is missing from the table. Both the table name
                // and the column name are compared without regard to case.
                DataTable dt1 = gestor.gerDB.executeQuery(cmd.ToString());

                if (dt1.Rows.Count == 0)
                {
                    msg += "- É necessário atualizar a tabela NotasFiscais - Execute o " + script1 + "\r\n";
                }
                #endregion

                #region MovEstoqueImposto
                cmd.Clear();
                cmd.AppendLine("SELECT * FROM INFORMATION_SCHEMA.COLUMNS  ");
                cmd.AppendLine("WHERE UPPER(TABLE_NAME) = UPPER('MovEstoqueImposto')  ");
                cmd.AppendLine("AND (UPPER(COLUMN_NAME) = UPPER('AliqAproxFederal') ");
                cmd.AppendLine("OR UPPER(COLUMN_NAME)  = UPPER('AliqAproxEstadual') ");
                cmd.AppendLine("OR UPPER(COLUMN_NAME)  = UPPER('AliqAproxMunicipal')) ");

                DataTable dt2 = gestor.gerDB.executeQuery(cmd.ToString());

                // The filter accepts three column names and the code expects one row per column
                // found, so fewer than three rows flags at least one missing rate column.
                if (dt2.Rows.Count < 3)
                {
                    msg += "- É necessário atualizar a tabela através do programa 'Imposto Consumidor Aliquota' no IXVINIA \r\n";
                }
                #endregion

                #region FormaPagamento

                cmd = new StringBuilder();
                cmd.AppendLine("SELECT * FROM INFORMATION_SCHEMA.COLUMNS ");
                cmd.AppendLine("WHERE UPPER(TABLE_NAME) = UPPER('FormaPagamento') ");
                cmd.AppendLine("AND UPPER(COLUMN_NAME) = UPPER('FormaPagamentoSAT') ");

                DataTable dt3 = gestor.gerDB.executeQuery(cmd.ToString());

                if (dt3.Rows.Count == 0)
                {
                    msg += "- É necessário atualizar a tabela FormaPagamento, adicionando o campo FormaPagamentoSAT\r\n";
                }

                cmd = new StringBuilder();
                // Counts payment forms whose SAT mapping is nonzero. If the FormaPagamentoSAT
                // column is missing, the database rejects this query and the catch rethrows before
                // the warning collected in msg is shown.
                cmd.AppendLine("SELECT COUNT(FormaPagamentoSAT) FROM FormaPagamento ");
                cmd.AppendLine("WHERE FormaPagamentoSAT!=0 AND FormaPagamentoSAT is not null ");

                DataTable dt4 = gestor.gerDB.executeQuery(cmd.ToString());

                // COUNT returns one row even when nothing matches, so its value is what is tested.
                if (Convert.ToInt32(dt4.Rows[0][0]) == 0)
                {
                    msg += "- É necessário realizar a associação das formas de pagamento com as formas de pagamento do SAT, através do programa 'Formas de Pagamento'\r\n";
                }
                #endregion

                if (msg.Length > 0)
                {
                    // All collected problems are shown in one warning, and the method still goes
                    // on to the index step below.
                    gestor.DisparaWarning("Entre em contato com o suporte para executar alterações\r\n\r\n" + msg);
                    retorno = false;
                }

                cmd.Clear();
                // Creates SatTransancao1 on SatTransacoes(NumeroCupom) only when no index of that
                // name exists, so repeated calls leave it as is. This runs whether or not the
                // column checks passed.
                cmd.AppendLine(" if (not exists(SELECT * FROM sys.indexes WHERE name = 'SatTransancao1' AND object_id = OBJECT_ID('dbo.SatTransacoes'))) ");
                cmd.AppendLine("  begin ");
                cmd.AppendLine("     create index SatTransancao1 on SatTransacoes(NumeroCupom) ");
                cmd.AppendLine(" end ");

                gestor.gerDB.executeQuery(cmd.ToString());

            }
            catch (Exception ex)
            {
                // The warning is shown before the exception propagates to the caller; each method
                // of this class handles exceptions the same way.
                gestor.log.write("[VerificaCamposSatNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[VerificaCamposSatNotaFiscal] FALHA - Mensagem: " + ex.Message);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Returns true only when a pending note was found, it passed the equipment and SAT checks,
        /// and GetDadosItensNotaFiscal also found its row. Every other path returns false. When no
        /// row is found, obNotaFiscal is left unchanged apart from TipoControle.
        /// </summary>
        protected override bool GetDadosNotaFiscal(int idEmpresa)
        {
            var retorno = false;
            try
            {
                // SQL Server uses "top 1" and other engines use "first 1"; only SQL Server gets the
                // "with (index(...))" hint.
                string top = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first");
                string indice = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "with (index(notasfiscais8))" : "");

                // TipoControle is fixed at "2" and is also passed as a query parameter below.
                obNotaFiscal.TipoControle = "2";

                // Selects the company's newest note by DataMovimento whose STATUSIMPCUPOM is 0,
                // StatusImpNota is 0 or -2, and Especie is not 'NF'. The left joins attach its
                // equipment and an SAT transaction with Operacao 1 and Status 2 or 0. The COALESCE
                // defaults are '-1' for a null equipment number, -1 for type and status, 0 for the
                // identifier, and the current time for the date. The fifth column sums freight,
                // insurance and other expenses with nulls as 0, and it is read by position.
                string queryConsulta = "SELECT " + top + " 1 NF.Empresa, NF.CodControle, NF.NumCupom, NF.CodEntidade, " +
                    "COALESCE(NF.NumEquipamentoCF, '-1'), " +
                    "(COALESCE(NF.ValorFrete, 0) + COALESCE(NF.ValorSeguro, 0) + COALESCE(NF.ValorDespesas, 0)), " +
                    "COALESCE(eq.TipoEquipamento, -1) TipoEquipamento , COALESCE(sat.Identificador,0) as satIdentificador, " +
                    "COALESCE(sat.DataHoraResposta, CURRENT_TIMESTAMP) as satDataEmissao, COALESCE(sat.Status, -1) satStatus " +
                    "FROM NotasFiscais as NF " + indice + "  " +
                    "LEFT JOIN EquipamentoECF as eq ON eq.NumSerieECF = NF.NumEquipamentoCF " +
                    "LEFT JOIN SATTransacoes as sat ON sat.CodControle=NF.CodControle " +
                    "AND sat.IdEmpresa=NF.Empresa AND sat.Operacao=1 AND (sat.Status=2 OR sat.status=0) " +
                    "Where NF.Empresa = @IdEmpresa " +
                    "AND NF.TipoControle = @TipoControle AND NF.STATUSIMPCUPOM = 0 " +
                    "AND NF.Especie!='NF' AND NF.StatusImpNota in (0, -2) ORDER BY NF.DataMovimento Desc";

                // Values go in as named parameters here, unlike the inline text used by
                // GetDadosNotaFiscalCancelamento and AtualizaStatusNotaFiscal.
                var parametros = new Dictionary<string, object>
                    {
                        {"IdEmpresa", idEmpresa},
                        {"TipoControle", obNotaFiscal.TipoControle}
                    };

                DataTable dt = gestor.gerDB.executeQuery(queryConsulta, parametros);

                if (dt.Rows.Count > 0)
                {
                    obNotaFiscal.IdEmpresa = Convert.ToString(dt.Rows[0]["Empresa"]);
                    obNotaFiscal.CodControle = Convert.ToString(dt.Rows[0]["CodControle"]);
                    obNotaFiscal.NumDocumento = Convert.ToString(dt.Rows[0]["NumCupom"]);
                    obNotaFiscal.CodEntidade = dt.Rows[0].Field<string>(3);
                    obNotaFiscal.NumEquipamentoCF = Convert.ToString(dt.Rows[0][4]);
                    obNotaFiscal.ValorTotalAcrescimo = dt.Rows[0].Field<decimal>(5);
                    // Pads IdEmpresa on the left to six characters and turns the padding spaces
                    // into zeros. For example, "12" becomes "    12", then "000012", giving
                    // "M000012". A value of six or more characters is kept whole.
                    obNotaFiscal.EmpresaMestre = "M" + string.Format("{0,6:d}", obNotaFiscal.IdEmpresa).Replace(" ", "0");
                    obNotaFiscal.TipoEquipamento = Convert.ToInt32(dt.Rows[0]["TipoEquipamento"]);
                    // When no SAT transaction matched the join, idSatTransacao is 0 and satStatus
                    // is -1, so neither SAT branch below is taken.
                    var idSatTransacao = Convert.ToInt32(dt.Rows[0]["satIdentificador"]);
                    var satDataEmissao = Convert.ToDateTime(dt.Rows[0]["satDataEmissao"]);
                    var satStatus = Convert.ToInt32(dt.Rows[0]["satStatus"]);

                    // The note fails here when its equipment type is not SAT, which includes -1
                    // when no EquipamentoECF row matched. It also fails when the number contains
                    // '-', as the '-1' default for a null number does, or has 10 or more
                    // characters. For example, a SAT-type equipment numbered "1234567890" fails on
                    // length and gets the second message.
                    if (obNotaFiscal.TipoEquipamento != (int)EquipamentoECFEnum.TipoEquipamento.SAT
                        || obNotaFiscal.NumEquipamentoCF.Contains("-") || obNotaFiscal.NumEquipamentoCF.Length >= 10)
                    {
                        gestor.log.write("NOTA COM FALHA: " + obNotaFiscal.getDados());

                        var factoryRequisicao = RequisicaoFactory.getInstancia(gestor);

                        // Replaces the shared gestor.obRequisicao with a failure request (Operacao
                        // "1", Status "3"), which the two factory calls below receive together
                        // with obNotaFiscal.
                        gestor.obRequisicao = new ObRequisicao();
                        gestor.obRequisicao.Operacao = "1";
                        gestor.obRequisicao.CodControle = obNotaFiscal.CodControle;
                        gestor.obRequisicao.Status = "3";
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_AQUISICAO_DADOS_NOTA, gestor);

                        var msgTipoEquipamento = "";
                        if (obNotaFiscal.TipoEquipamento != (int)EquipamentoECFEnum.TipoEquipamento.SAT)
                            msgTipoEquipamento = "O Equipamento CF escolhido para o processamento [" + obNotaFiscal.NumEquipamentoCF + "] não é do tipo SAT, o cupom não será processado. Exclua o controle do IXVINIA e realize o processamento novamente escolhendo o Equipamento correto!";
                        else
                            msgTipoEquipamento = "O Equipamento CF escolhido [" + obNotaFiscal.NumEquipamentoCF + "] é do tipo SAT, porem o Número de Série está em formato inválido. Ele deve ter no máximo 9 caracteres, sendo somente números. Por favor reconfigure no IXVINIA, e reprocesse o cupom.";

                        gestor.obRequisicao.XmlRequisicao = "<FALHA>" + msgTipoEquipamento + "</FALHA>";
                        gestor.obRequisicao.XmlResposta = "<FALHA>" + msgTipoEquipamento + "</FALHA>";
                        gestor.obRequisicao.MensagemRetorno = msgTipoEquipamento;
                        gestor.obRequisicao.DataHoraCadastro = DateTime.Now.ToString();
                        gestor.obRequisicao.DataHoraResposta = DateTime.Now.ToString();

                        factoryRequisicao.InsereRequisicaoFalha(gestor.obRequisicao, obNotaFiscal, gestor);
                        factoryRequisicao.registraResultados(gestor.obRequisicao, gestor);

                        gestor.log.write("[GetDadosNotaFiscal] " + msgTipoEquipamento);
                        gestor.DisparaWarning(msgTipoEquipamento);
                        AtualizaStatusNotaFiscal((int)BDE.StatusImpNota.ERRO_INTERNO);

                        return false;
                    }
                    else if (idSatTransacao > 0 && satStatus == (int)ObSatSATTransacoes.StatusEnum.IMPRIMIU_CUPOM)
                    {

                        // An earlier transaction whose status is IMPRIMIU_CUPOM means this control
                        // was already emitted, so the note is updated from that transaction
                        // instead of going on to the item data.
                        var msgNF = new StringBuilder();
                        msgNF.Append("Foi encontrado um Cupom Fiscal para processamento já emitido anteriormente em ").Append(satDataEmissao.ToShortDateString()).Append(" às ").Append(satDataEmissao.ToLongTimeString());
                        msgNF.Append(" referente ao controle ").Append(obNotaFiscal.CodControle).AppendLine(". ").AppendLine("");
                        msgNF.Append("Por segurança o sistema irá atualizar os dados do Controle ").Append(obNotaFiscal.CodControle).Append(" ");
                        msgNF.Append(" com as informações desta emissão [").Append(idSatTransacao).Append("].");

                        gestor.DisparaWarning(msgNF.ToString());
                        gestor.log.write("[GetDadosNotaFiscal] " + msgNF.ToString());

                        // Status "1" and the earlier transaction's identifier describe that
                        // emission to AtualizaDadosNotaFiscalCupomEmitidoAnteriormente. The method
                        // still returns false after the update.
                        var objRequisicao = new ObRequisicao();
                        objRequisicao.Operacao = "1";
                        objRequisicao.CodControle = obNotaFiscal.CodControle;
                        objRequisicao.Status = "1";
                        objRequisicao.Identificador = Convert.ToString(idSatTransacao);

                        AtualizaDadosNotaFiscalCupomEmitidoAnteriormente(obNotaFiscal, objRequisicao);
                        return false;
                    }
                    else if (idSatTransacao > 0 && satStatus == (int)ObSatSATTransacoes.StatusEnum.REQUERIU_EMISSAO_CUPOM)
                    {

                        // A matched transaction whose status is REQUERIU_EMISSAO_CUPOM resets the
                        // note to NAO_IMPRESSO after the warning, and the method returns false.
                        var msgNF = new StringBuilder();
                        msgNF.Append("Foi encontrado um Cupom Fiscal para processamento já requerido anteriormente em ").Append(satDataEmissao.ToShortDateString()).Append(" às ").Append(satDataEmissao.ToLongTimeString());
                        msgNF.Append(" referente ao controle ").Append(obNotaFiscal.CodControle).AppendLine(". ").AppendLine("");
                        msgNF.Append("Por segurança o sistema irá atualizar os dados do Controle ").Append(obNotaFiscal.CodControle).Append(" ");
                        msgNF.Append(" com as informações desta emissão [").Append(idSatTransacao).Append("].");

                        gestor.DisparaWarning(msgNF.ToString());
                        gestor.log.write("[GetDadosNotaFiscal] " + msgNF.ToString());

                        AtualizaStatusNotaFiscal((int)BDE.StatusImpNota.NAO_IMPRESSO);
                        return false;
                    }
                    else
                    {
                        gestor.log.write("NOTA: " + obNotaFiscal.getDados());

                        // This is the only place the method can return true, and only when the
                        // item query also finds a row.
                        if (GetDadosItensNotaFiscal())
                        {
                            retorno = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosNotaFiscal] FALHA - Mensagem: " + ex.Message);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Loads the company's newest note with STATUSIMPCUPOM 5 into obNotaFiscal and returns
        /// true, or returns false with no change but TipoControle. It does no equipment or SAT
        /// checks and fills only company, control, coupon number, entity and EmpresaMestre.
        /// </summary>
        protected override bool GetDadosNotaFiscalCancelamento(int idEmpresa)
        {
            var retorno = false;
            try
            {
                string top = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first");
                string indice = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "with (index(notasfiscais8))" : "");

                obNotaFiscal.TipoControle = "2";

                // The company and TipoControle are written into the text unquoted, and the query
                // goes through executeQuery1 without parameters.
                string queryConsulta = "SELECT " + top + " 1 NF.Empresa, NF.CodControle, NF.NumCupom, NF.CodEntidade " +
                    "FROM NotasFiscais as NF  " + indice + " " +
                    " Where NF.Empresa = " + idEmpresa +
                    " and NF.TipoControle = " + obNotaFiscal.TipoControle + " and NF.STATUSIMPCUPOM = 5 ORDER BY NF.DataMovimento Desc";

                DataTable dt = gestor.gerDB.executeQuery1(queryConsulta);

                if (dt.Rows.Count > 0)
                {
                    obNotaFiscal.IdEmpresa = Convert.ToString(dt.Rows[0]["Empresa"]);
                    obNotaFiscal.CodControle = Convert.ToString(dt.Rows[0]["CodControle"]);
                    obNotaFiscal.NumDocumento = Convert.ToString(dt.Rows[0]["NumCupom"]);
                    obNotaFiscal.CodEntidade = dt.Rows[0].Field<string>(3);
                    obNotaFiscal.EmpresaMestre = "M" + string.Format("{0,6:d}", obNotaFiscal.IdEmpresa).Replace(" ", "0");

                    retorno = true;

                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosNotaFiscalCancelamento] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosNotaFiscalCancelamento] FALHA - Mensagem: " + ex.Message);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Completes obNotaFiscal from one MovEstoque row of the current control that has a
        /// NumLancamento. It needs CodControle, NumEquipamentoCF and IdEmpresa already set, as
        /// GetDadosNotaFiscal sets them. With no such row, the note gets LIMITE_PARAMETROS and the
        /// method returns false.
        /// </summary>
        protected override bool GetDadosItensNotaFiscal()
        {
            var retorno = false;
            try
            {
                string top = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first");

                obNotaFiscal.TipoControle = "2";

                // The two ObsNotasFiscais joins pick the TipoObs 4 observations that start with
                // 'CNPJ/CPF' and with 'Cliente'. The equipment join matches on serial number and
                // company only, so it does not limit which movement row is returned.
                string queryConsulta = "SELECT " + top + " 1 COALESCE(ONF.Observacao, ''), COALESCE(EqECF.NumEquipamento, -1), COALESCE(ONFCliente.Observacao, '') " +
                "FROM MovEstoque as ME " +
                "LEFT JOIN ObsNotasFiscais ONF ON ONF.Empresa = ME.Empresa AND ONF.TipoControle = ME.TipoControle " +
                "AND ONF.CodControle = ME.CodControle AND ONF.TipoObs = 4 AND ONF.Observacao LIKE 'CNPJ/CPF%' " +
                "LEFT JOIN ObsNotasFiscais ONFCliente ON ONFCliente.Empresa = ME.Empresa AND ONFCliente.TipoControle = ME.TipoControle " +
                "AND ONFCliente.CodControle = ME.CodControle AND ONFCliente.TipoObs = 4 AND ONFCliente.Observacao LIKE 'Cliente%' " +
                "LEFT JOIN EquipamentoECF as EqECF ON eqECF.NumSerieECF=@NumEquipamentoECF AND EqECF.Empresa=@IdEmpresa " +
                "Where ME.Empresa = @IdEmpresa AND ME.TipoControle = @TipoControle AND ME.CodControle=@CodControle " +
                "AND ME.NumLancamento is not null";

                var parametros = new Dictionary<string, object>
                    {
                        {"CodControle", obNotaFiscal.CodControle},
                        {"NumEquipamentoECF", obNotaFiscal.NumEquipamentoCF},
                        {"IdEmpresa", obNotaFiscal.IdEmpresa},
                        {"TipoControle", obNotaFiscal.TipoControle}
                    };

                DataTable dt = gestor.gerDB.executeQuery(queryConsulta, parametros);

                if (dt.Rows.Count > 0)
                {
                    obNotaFiscal.Observacao = dt.Rows[0].Field<string>(0);
                    // Overwrites NumEquipamentoCF, which held the serial number, with
                    // EquipamentoECF.NumEquipamento, or with "-1" when no equipment of the company
                    // has that serial.
                    obNotaFiscal.NumEquipamentoCF = Convert.ToString(dt.Rows[0][1]);
                    obNotaFiscal.ObservacaoEntidade = dt.Rows[0].Field<string>(2);

                    retorno = true;
                }
                else
                {
                    gestor.log.write("[GetDadosItensNotaFiscal] Esta Nota Não cumpre os requisitos necessarios - Mudando Status para 2");

                    AtualizaStatusNotaFiscal((int)BDE.StatusImpNota.LIMITE_PARAMETROS);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[GetDadosItensNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[GetDadosItensNotaFiscal] FALHA CodControle[" + obNotaFiscal.CodControle + "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return retorno;
        }

        /// <summary>
        /// Sets STATUSIMPCUPOM on the note identified by IdEmpresa and CodControle. It returns true
        /// whenever no exception occurs, even when no row changed; in that case it only logs and
        /// shows a warning.
        /// </summary>
        protected override bool AtualizaStatusNotaFiscal(int Status)
        {
            var retorno = false;
            try
            {
                // Single quotes in CodControle are doubled, so O'1 becomes 'O''1', and a null
                // CodControle becomes ''. Status and IdEmpresa go in unquoted.
                string queryAtualizarStatus = "UPDATE NotasFiscais SET STATUSIMPCUPOM=" + Status + " WHERE Empresa=" + obNotaFiscal.IdEmpresa + " AND CodControle='" + (obNotaFiscal.CodControle ?? "").Replace("'", "''") + "'";

                gestor.log.write("QUERY ATUALIZACAO: " + queryAtualizarStatus);

                if (gestor.gerDB.UpdateReturnAffecteds(queryAtualizarStatus) == 0)
                {
                    gestor.log.write("[AtualizaStatusNotaFiscal] NENHUM REGISTRO FOI ATUALIZADO CodControle[" + obNotaFiscal.CodControle + "]");
                    gestor.DisparaWarning("[AtualizaStatusNotaFiscal] FALHA - NENHUM REGISTRO ATUALIZADO CodControle[" + obNotaFiscal.CodControle + "] Status[" + Status + "]");
                }

                retorno = true;
            }
            catch (Exception ex)
            {
                gestor.log.write("[AtualizaStatusNotaFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AtualizaStatusNotaFiscal] FALHA CodControle[" + obNotaFiscal.CodControle + "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return retorno;
        }
    }
}
