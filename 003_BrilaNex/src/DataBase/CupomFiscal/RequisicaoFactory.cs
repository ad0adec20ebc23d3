/*
 * Runs SAT fiscal coupon emission and cancellation through the SatTransacoes table. A request row
 * is inserted with Status 0, then the calling thread polls every two seconds until that row's
 * Status is above 1, and the response columns are copied back onto the ObRequisicao. getInstancia
 * picks the concrete subclass from gestor.IsWebApi, and subclasses supply the two abstract steps
 * that finish a successful emission. LastInsertedId is shared state: each insert overwrites it,
 * and callers read it straight afterwards as the new row's Identificador. SQL text switches
 * between MSSQL syntax and another dialect according to Parametros.TipoBanco.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;
using BrilaNex.DataBase.CupomFiscal.IxviniaWeb;
using BrilaNex.Interface;
using BrilaNex.Objetos.CupomFiscal;

namespace BrilaNex.DataBase.CupomFiscal {
    public abstract class RequisicaoFactory {
        /// <summary>
        /// Set by the constructor, but the methods below use their own gestor parameter, not this
        /// field.
        /// </summary>
        protected ObGestor gestor;
        /// <summary>
        /// Written by InsereRequisicao and InsereRequisicaoFalha and read by the caller right after
        /// the insert. A later insert overwrites it, so read it before making another one. A value
        /// of -1 from InsertReturnId counts as a failed insert.
        /// </summary>
        public int LastInsertedId;
        /// <summary>
        /// getRequisicoesAbertas appends to this list. Nothing here clears it, so repeated calls
        /// add to the entries earlier calls left.
        /// </summary>
        public ArrayList listaRequisicoes = new ArrayList();

        public RequisicaoFactory(ObGestor gestor) {
            this.gestor = gestor;
        }

        /// <summary>
        /// Returns RequisicaoAPI when the gestor is in web API mode and RequisicaoDAO otherwise.
        /// Both are used as RequisicaoFactory, so each supplies ExecutaProcedureSucesso and
        /// AtualizaDadosNotaFiscalSucesso.
        /// </summary>
        public static RequisicaoFactory getInstancia(ObGestor gestor) {
            if (gestor.IsWebApi)
                return new RequisicaoAPI(gestor);
            return new RequisicaoDAO(gestor);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien. A null value converts to an empty string.
        /// </summary>
        private static string TrataValorSql(object valor) {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Returns true only when the SAT response succeeds and all three follow-up steps return
        /// true. It returns false when the insert fails or the response is not a success.
        /// Exceptions are logged, shown as a warning and rethrown, so the caller gets both.
        /// </summary>
        public bool ProcessaCupomFiscal(ObNotaFiscal obnf, string xml, ObGestor gestor) {
            var flag = false;
            try {
                ObRequisicao obRequisicao = new ObRequisicao();
                obRequisicao.XmlRequisicao = xml;
                // Operacao 1 marks an emission. getDadosCupomEmitido later looks for Operacao=1
                // rows when a coupon is being cancelled.
                obRequisicao.Operacao = "1";
                gestor.log.write("INSERINDO REQUISICAO SAT: " + xml);
                if (InsereRequisicao(obRequisicao, obnf, gestor)) {
                    // LastInsertedId was just set by InsereRequisicao. It becomes the
                    // Identificador that VerificaRetornoRequisicao polls on.
                    obRequisicao.Identificador = Convert.ToString(LastInsertedId);
                    gestor.log.write("AGUARDANDO REQUISICAO SAT: " + obRequisicao.Identificador);
                    // Blocks the calling thread, checking every 2 seconds, until a row for this
                    // Identificador has Status above 1. Nothing here limits the number of checks.
                    do {
                        Thread.Sleep(2000);
                    } while (!VerificaRetornoRequisicao(obRequisicao, gestor));
                    // The static flag on UCPrincipal is cleared once any response arrives, whether
                    // it succeeded or not.
                    UCPrincipal.CuponsCarregados = false;
                    // Only a CodigoProximaEtapa containing S000 leads to the parsing and the three
                    // update steps.
                    if (obRequisicao.CodigoProximaEtapa.Contains("S000")) {
                        Cortes cortes = new Cortes(obRequisicao.XmlResposta);
                        // These delimiter pairs pick the Id attribute and the cNF, nserieSAT and
                        // nCFe elements out of the response XML. The results are stored on the
                        // request before the success steps use it.
                        obRequisicao.ChaveAcessoNFe = cortes.ExtraiDado2("Id=\"", "\"", false);
                        obRequisicao.CampoChaveNFe = cortes.ExtraiDado2("<cNF>", "</cNF>", false);
                        obRequisicao.nserieSAT = cortes.ExtraiDado2("<nserieSAT>", "</nserieSAT>", false);
                        obRequisicao.nCFe = cortes.ExtraiDado2("<nCFe>", "</nCFe>", false);
                        // The && chain short-circuits. If the procedure step returns false, the
                        // invoice data and the transaction status are not updated.
                        if (ExecutaProcedureSucesso(obnf, obRequisicao, gestor) &&
                            AtualizaDadosNotaFiscalSucesso(obRequisicao, obnf, gestor) &&
                            AtualizaStatusTransacao(obnf, obRequisicao, gestor))
                            flag = true;
                    }

                    gestor.log.write("RETORNOU SAT: " + obRequisicao.Impressao());
                }
            }

            catch (Exception ex) {
                gestor.log.write("[ProcessaCupomFiscal] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[ProcessaCupomFiscal] FALHA CodControle[" + obnf.CodControle + "] - Mensagem: " +
                                      ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// Sends the cancellation of an emitted coupon, usually the ObRequisicao from
        /// getDadosCupomEmitido, and reuses that object for the new request row. Returns true when
        /// the response's next-step code contains S000. Exceptions are logged, warned and rethrown.
        /// </summary>
        public bool ProcessaCupomFiscalCancelamento(ObNotaFiscal obnf, ObRequisicao obre, ObGestor gestor) {
            var flag = false;
            try {
                var dest = new Cortes(obre.XmlResposta).ExtraiDado2("<dest>", "</dest>", false);
                if (dest.Contains("<xNome>")) {
                    var nome = new Cortes(dest).ExtraiDado2("<xNome>", "</xNome>", false);
                    dest = dest.Replace("<xNome>" + nome + "</xNome>", "");
                }
                dest = "";
                // The cancellation XML names the coupon being cancelled by its access key in
                // chCanc. It takes the CNPJ and signAC values from the SAT configuration and uses
                // register number 001.
                string xmlCancelamento = "<CFeCanc><infCFe chCanc=\"" + obre.ChaveAcessoNFe + "\"><ide><CNPJ>" +
                           CentralSAT.Suporte.Parametros.ConfiguracaoSAT.CNPJ_SH + "</CNPJ><signAC>" +
                           CentralSAT.Suporte.Parametros.ConfiguracaoSAT.NomeAplicativo +
                           "</signAC><numeroCaixa>001</numeroCaixa></ide><emit></emit><dest>" + dest +
                           "</dest><total></total></infCFe></CFeCanc>";
                gestor.log.write("TAMANHO SIGNAC: " +
                                 CentralSAT.Suporte.Parametros.ConfiguracaoSAT.NomeAplicativo.Length);
                gestor.log.write("XML CANCEL: " + xmlCancelamento);
                obre.XmlRequisicao = xmlCancelamento;
                // Operacao 2 marks a cancellation. NumeroCupom comes from the invoice's
                // NumDocumento, and Convert.ToInt32 throws if that is not numeric, which falls
                // into the catch.
                obre.Operacao = "2";
                obre.NumeroCupom = Convert.ToInt32(obnf.NumDocumento);
                if (InsereRequisicao(obre, obnf, gestor)) {
                    obre.Identificador = Convert.ToString(LastInsertedId);
                    gestor.log.write("AGUARDANDO REQUISICAO SAT: " + obre.Identificador);
                    // This is the same two-second polling as emission. It blocks until the
                    // inserted row has Status above 1.
                    do {
                        Thread.Sleep(2000);
                    } while (!VerificaRetornoRequisicao(obre, gestor));
                    UCPrincipal.CuponsCarregados = false;
                    if (obre.CodigoProximaEtapa.Contains("S000"))
                        flag = true;
                    gestor.log.write("RETORNOU SAT: " + obre.Impressao());
                }
            }

            catch (Exception ex) {
                gestor.log.write("[ProcessaCupomFiscalCancelamento] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[ProcessaCupomFiscalCancelamento] FALHA CodControle[" + obnf.CodControle +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// Runs only the success steps for a coupon whose SAT response is already on obre. There is
        /// no insert or polling. It gives the same result and failure handling as the tail of
        /// ProcessaCupomFiscal.
        /// </summary>
        public bool ProcessaCupomEmitidoSAT(ObNotaFiscal obnf, ObRequisicao obre, ObGestor gestor) {
            var flag = false;
            try {
                if (ExecutaProcedureSucesso(obnf, obre, gestor) &&
                    AtualizaDadosNotaFiscalSucesso(obre, obnf, gestor) &&
                    AtualizaStatusTransacao(obnf, obre, gestor))
                    flag = true;
                gestor.log.write("RETORNOU SAT: " + obre.Impressao());
            }

            catch (Exception ex) {
                gestor.log.write("[ProcessaCupomEmitidoSAT] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[ProcessaCupomEmitidoSAT] FALHA CodControle[" + obnf.CodControle +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// The subclass step run first after a successful emission. Returning false stops the
        /// invoice and status updates.
        /// </summary>
        public abstract bool ExecutaProcedureSucesso(ObNotaFiscal obnf, ObRequisicao obr, ObGestor gestor);

        /// <summary>
        /// Loads every Status 0 row of the current company into listaRequisicoes. It returns true
        /// if at least one row was added. Failures are logged and warned but not rethrown, so an
        /// exception simply yields false or a partial list.
        /// </summary>
        public bool getRequisicoesAbertas(ObGestor gestor) {
            var flag = false;
            try {
                // DataHoraCadastro is cast to text so column 4 can be read with Field<string>.
                // MSSQL takes plain varchar, and the other dialect is given length 50.
                var tipoVarchar = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "varchar" : "varchar(50)";
                var sqlQuery =
                    "SELECT Identificador, XmlRequisicao, Operacao, Status, CAST(DataHoraCadastro as " + tipoVarchar +
                    ") FROM SatTransacoes WHERE Status=0 AND IdEmpresa=" + Parametros.IdEmpresa;
                var dataTable = gestor.ExecuteQuery1(sqlQuery);
                if (dataTable.Rows.Count > 0) {
                    for (var index = 0; index < dataTable.Rows.Count; ++index) {
                        var obRequisicao = new ObRequisicao();
                        obRequisicao.Identificador = dataTable.Rows[index].Field<string>(0);
                        obRequisicao.XmlRequisicao = dataTable.Rows[index].Field<string>(1);
                        obRequisicao.Operacao = Convert.ToString(dataTable.Rows[index].Field<int>(2));
                        obRequisicao.Status = Convert.ToString(dataTable.Rows[index].Field<int>(3));
                        obRequisicao.DataHoraCadastro = dataTable.Rows[index].Field<string>(4);
                        // Writes Status 0 back to the row before it is listed. Because
                        // defineStatusExecucao rethrows, an error here ends the loop in the catch
                        // below, and rows already added stay in the list.
                        if (defineStatusExecucao(obRequisicao, gestor)) {
                            listaRequisicoes.Add(obRequisicao);
                            flag = true;
                        }
                    }
                } else
                    gestor.log.write("NÃO EXISTEM REQUISIÇÔES");
            }

            catch (Exception ex) {
                gestor.log.write("[getRequisicoesAbertas] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[getRequisicoesAbertas] FALHA IdEmpresa[" + Parametros.IdEmpresa +
                                      "] - Mensagem: " + ex.Message);
            }

            return flag;
        }

        public bool VerificacupomJaCancelado(ObGestor gestor, ObNotaFiscal obnf) {
            return false;
        }

        /// <summary>
        /// Finds the newest successful emission (Status 2, Operacao 1) for the invoice's document
        /// number, so that it can be cancelled. Returns null when no row matches or an exception
        /// occurs. Otherwise it returns the loaded request, whichever branch of the 30-minute check
        /// runs.
        /// </summary>
        public ObRequisicao getDadosCupomEmitido(ObGestor gestor, ObNotaFiscal obnf) {
            try {
                // MSSQL uses CONVERT with style 113 and TOP 1. The other dialect casts to
                // varchar(50) and uses FIRST 1. The ORDER BY on Identificador DESC makes the
                // single row the latest one.
                var sqlQuery1 = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "CONVERT(varchar(max), DataHoraResposta, 113)" : "CAST(DataHoraResposta as varchar(50))";
                var sqlQuery2 = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "CONVERT(datetime, DataHoraResposta, 113)" : "CAST(DataHoraResposta as varchar(50))";
                var top = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first";
                var sqlQuery = "SELECT " + top + " 1 XmlResposta, " + sqlQuery1 + " dtc, " + sqlQuery2 + " dtr, " +
                               "Identificador FROM SatTransacoes WHERE Status=2 AND Operacao=1 AND NumeroCupom='" +
                               TrataValorSql(obnf.NumDocumento) + "' AND IdEmpresa=" + Parametros.IdEmpresa +
                               " ORDER BY Identificador DESC";
                var dataTable = gestor.ExecuteQuery1(sqlQuery);
                if (dataTable.Rows.Count > 0) {
                    var obRequisicao = new ObRequisicao();
                    obRequisicao.XmlResposta = Convert.ToString(dataTable.Rows[0]["XmlResposta"]);
                    obRequisicao.DataHoraCadastro = Convert.ToString(dataTable.Rows[0]["dtc"]);
                    // dtr is converted back to a DateTime under the current culture, so the text
                    // format returned by the database must parse locally.
                    var dataHoraResposta = Convert.ToDateTime(Convert.ToString(dataTable.Rows[0]["dtr"]));
                    obRequisicao.Identificador = Convert.ToString(dataTable.Rows[0]["Identificador"]);
                    var timeSpan = DateTime.Now.Subtract(dataHoraResposta);
                    // Example: a response recorded at 10:00 and checked at 10:45 gives 45 minutes,
                    // which is above 30. The user is then asked whether to try the cancellation
                    // anyway.
                    if (timeSpan.TotalMinutes > 30.0) {
                        gestor.log.write("O CUPOM [" + obnf.NumDocumento + "] NÃO PODE SER CANCELADO PER TER SIDO EMITIDO A MAIS DE 30 MINUTOS");
                        if (gestor.DisparaQuestion("O CUPOM [" + obnf.NumDocumento + "] FOI EMITIDO A MAIS DE 30 MINUTOS, DESEJA TENTAR CANCELAR MESMO ASSIM?")) {
                            // If the user accepts, the row is returned as read. Only XmlResposta,
                            // DataHoraCadastro and Identificador are set at this point.
                            return obRequisicao;
                        } else {
                            // If the user declines, the invoice is flagged as expired. A failed
                            // cancellation row is recorded, and the request is still returned to
                            // the caller.
                            obnf.expirado = true;
                            var cortes = new Cortes(obRequisicao.XmlResposta);
                            obRequisicao.ChaveAcessoNFe = cortes.ExtraiDado2("<infCFe Id=\"", "\"", false);
                            cortes.ExtraiDado2("<dest>", "</dest>", false);
                            string xmlCancelamento = "<CFeCanc><infCFe chCanc=\"" + obRequisicao.ChaveAcessoNFe + "\"><ide><CNPJ>" + CentralSAT.Suporte.Parametros.ConfiguracaoSAT.CNPJ_SH + "</CNPJ><signAC>" + CentralSAT.Suporte.Parametros.ConfiguracaoSAT.NomeAplicativo + "</signAC><numeroCaixa>001</numeroCaixa></ide><emit></emit><dest></dest><total></total></infCFe></CFeCanc>";
                            gestor.log.write("XML CANCEL: " + xmlCancelamento);
                            obRequisicao.XmlRequisicao = xmlCancelamento;
                            obRequisicao.Operacao = "2";
                            obRequisicao.NumeroCupom = Convert.ToInt32(obnf.NumDocumento);
                            // ProximaEtapa.defineRetorno works through gestor.obRequisicao, so
                            // that reference is assigned first. The return code and message are
                            // then copied back from it.
                            gestor.obRequisicao = obRequisicao;
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_CUPOM_EXPIRADO_CANCELAMENTO, gestor);
                            obRequisicao.CodigoRetorno = gestor.obRequisicao.CodigoProximaEtapa;
                            obRequisicao.MensagemRetorno = gestor.obRequisicao.MensagemProximaEtapa;
                            // InsereRequisicaoFalha takes its Status from gestor.obRequisicao, set
                            // just above. registraResultados then writes the return fields onto
                            // the new row.
                            if (InsereRequisicaoFalha(obRequisicao, obnf, gestor)) {
                                obRequisicao.Identificador = Convert.ToString(LastInsertedId);
                                registraResultados(obRequisicao, gestor);
                            }
                        }
                    }
                    return obRequisicao;
                }
                gestor.log.write("NÃO EXISTEM REQUISIÇÔES PARA CANCELAR");
                gestor.DisparaWarning("O CUPOM [" + obnf.NumDocumento + "] NÃO FOI ENCONTRADO PARA CANCELAMENTO");
            }

            catch (Exception ex) {
                gestor.log.write("[getDadosCupomEmitido] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[getDadosCupomEmitido] FALHA NumeroCupom[" + obnf.NumDocumento + "] - Mensagem: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Writes Status 0 back to the given row of the current company. Any exception is logged,
        /// warned and rethrown.
        /// </summary>
        public bool defineStatusExecucao(ObRequisicao obr, ObGestor gestor) {
            var flag = false;
            try {
                var sqlQuery = "UPDATE SatTransacoes SET Status=0 WHERE Identificador='" + TrataValorSql(obr.Identificador) +
                               "' AND IdEmpresa=" + Parametros.IdEmpresa;
                gestor.ExecuteQuery1(sqlQuery);
                flag = true;
            }

            catch (Exception ex) {
                gestor.log.write("[defineStatusExecucao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[defineStatusExecucao] FALHA Identificador[" + obr.Identificador +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// Copies every response field of obr onto its row and stamps DataHoraResposta with the
        /// database's current time. Exceptions are logged, warned and rethrown.
        /// </summary>
        public bool registraResultados(ObRequisicao obr, ObGestor gestor) {
            var flag = false;
            try {
                // Single quotes in the response XML become double quotes before TrataValorSql,
                // e.g. Id='x' is stored as Id="x". A null or empty response is left as is.
                if (obr.XmlResposta != null && obr.XmlResposta.Length > 0)
                    obr.XmlResposta = obr.XmlResposta.Replace("'", "\"");
                var agora = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "getDate()" : "Cast('Now' as timestamp)";
                var sqlUpdate = "UPDATE SatTransacoes SET XmlResposta='" + TrataValorSql(obr.XmlResposta) + "' , Status='" + TrataValorSql(obr.Status) +
                                "' , CodigoRetornoSEFAZ='" + TrataValorSql(obr.CodigoRetornoSEFAZ) + "' , MensagemRetornoSEFAZ='" +
                                TrataValorSql(obr.MensagemRetornoSEFAZ) + "' , CodigoRetorno='" + TrataValorSql(obr.CodigoRetorno) +
                                "' , MensagemRetorno='" + TrataValorSql(obr.MensagemRetorno) + "' , CodigoProximaEtapa='" +
                                TrataValorSql(obr.CodigoProximaEtapa) + "' , MensagemProximaEtapa='" + TrataValorSql(obr.MensagemProximaEtapa) +
                                "' , NumeroSessao='" + TrataValorSql(obr.NumeroSessao) + "' , DataHoraResposta=" + agora +
                                " WHERE Identificador='" + TrataValorSql(obr.Identificador) + "' AND IdEmpresa=" +
                                Parametros.IdEmpresa;
                gestor.ExecuteQuery1(sqlUpdate);
                flag = true;
            }

            catch (Exception ex) {
                gestor.log.write("[registraResultados] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[registraResultados] FALHA Identificador[" + obr.Identificador +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }

        public bool InsereRequisicao(ObRequisicao obr, ObNotaFiscal obnf, ObGestor gestor) {
            var flag = false;
            try {
                var agora = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "getDate()" : "Cast('Now' as timestamp)";
                var sqlInsert = "INSERT INTO SatTransacoes (XmlRequisicao,Operacao,DataHoraCadastro, Status, CodControle, IdEmpresa) VALUES (@XmlRequisicao, '" + TrataValorSql(obr.Operacao) + "', " + agora + ", 0, '" + TrataValorSql(obnf.CodControle) + "', " + Parametros.IdEmpresa + ")";
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("XmlRequisicao", obr.XmlRequisicao);
                LastInsertedId = gestor.InsertReturnId(sqlInsert, dictionary);
                if (LastInsertedId != -1)
                    flag = true;
            }

            catch (Exception ex) {
                gestor.log.write("[InsereRequisicao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[InsereRequisicao] FALHA CodControle[" + obnf.CodControle + "] - Mensagem: " +
                                      ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// Same insert as InsereRequisicao, except that Status comes from gestor.obRequisicao, so
        /// the caller must set that first. It also writes the new id into obr.Identificador itself.
        /// </summary>
        public bool InsereRequisicaoFalha(ObRequisicao obr, ObNotaFiscal obnf, ObGestor gestor) {
            var flag = false;
            try {
                var agora = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "getDate()" : "Cast('Now' as timestamp)";
                var sqlInsert = "INSERT INTO SatTransacoes (XmlRequisicao,Operacao,DataHoraCadastro, Status, CodControle, IdEmpresa) VALUES (@XmlRequisicao, '" + TrataValorSql(obr.Operacao) + "', " + agora + ", '" + TrataValorSql(gestor.obRequisicao.Status) + "', '" + TrataValorSql(obnf.CodControle) + "', " + Parametros.IdEmpresa + ")";
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("XmlRequisicao", obr.XmlRequisicao);
                LastInsertedId = gestor.InsertReturnId(sqlInsert, dictionary);
                obr.Identificador = Convert.ToString(LastInsertedId);
                if (LastInsertedId != -1)
                    flag = true;
            }

            catch (Exception ex) {
                gestor.log.write("[InsereRequisicao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[InsereRequisicao] FALHA CodControle[" + obnf.CodControle + "] - Mensagem: " +
                                      ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// One poll of the request row. It returns true and fills obr from the row once Status is
        /// above 1. It returns false while the row is still 0 or 1, or missing. The polling loops
        /// repeat this call until it returns true.
        /// </summary>
        public bool VerificaRetornoRequisicao(ObRequisicao obr, ObGestor gestor) {
            var flag = false;
            try {
                var sqlQuery = "SELECT XmlResposta, CodigoRetorno, MensagemRetorno, CodigoRetornoSEFAZ, MensagemRetornoSEFAZ, CodigoProximaEtapa," +
                " MensagemProximaEtapa, Status FROM SatTransacoes WHERE Identificador='" + TrataValorSql(obr.Identificador) +
                    "' AND Status>1" +
                    " AND IdEmpresa=" + Parametros.IdEmpresa;

                var dataTable = gestor.ExecuteQuery1(sqlQuery);
                if (dataTable.Rows.Count > 0) {
                    obr.XmlResposta = Convert.ToString(dataTable.Rows[0]["XmlResposta"]);
                    obr.CodigoRetorno = Convert.ToString(dataTable.Rows[0]["CodigoRetorno"]);
                    obr.MensagemRetorno = Convert.ToString(dataTable.Rows[0]["MensagemRetorno"]);
                    obr.CodigoRetornoSEFAZ = Convert.ToString(dataTable.Rows[0]["CodigoRetornoSEFAZ"]);
                    obr.MensagemRetornoSEFAZ = Convert.ToString(dataTable.Rows[0]["MensagemRetornoSEFAZ"]);
                    obr.CodigoProximaEtapa = Convert.ToString(dataTable.Rows[0]["CodigoProximaEtapa"]);
                    obr.MensagemProximaEtapa = Convert.ToString(dataTable.Rows[0]["MensagemProximaEtapa"]);
                    obr.Status = Convert.ToString(dataTable.Rows[0]["Status"]);
                    flag = true;
                } else
                    gestor.log.write("Requisição ainda não tratada");
            }

            catch (Exception ex) {
                gestor.log.write("[VerificaRetornoRequisicao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[VerificaRetornoRequisicao] FALHA Identificador[" + obr.Identificador +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// The subclass step run second after a successful emission. Returning false skips
        /// AtualizaStatusTransacao.
        /// </summary>
        public abstract bool AtualizaDadosNotaFiscalSucesso(ObRequisicao obr, ObNotaFiscal obnf, ObGestor gestor);

        /// <summary>
        /// Moves every row for this CodControle from Status 4 to Status 2, and does not filter by
        /// IdEmpresa. It returns true even when no row matches. Exceptions are logged, warned and
        /// rethrown.
        /// </summary>
        public bool AtualizaStatusTransacao(ObNotaFiscal obnf, ObRequisicao obr, ObGestor gestor) {
            var flag = false;
            try {
                gestor.log.write("Controle Atualizado no IXVINIA: " + obnf.CodControle);
                gestor.ExecuteQuery1("UPDATE SatTransacoes SET Status=2 WHERE CodControle='" + TrataValorSql(obnf.CodControle) +
                                     "' And Status=4");
                flag = true;
            }

            catch (Exception ex) {
                gestor.log.write("[AtualizaStatusTransacao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AtualizaStatusTransacao] FALHA Controle[" + obnf.CodControle +
                                      "] - Mensagem: " + ex.Message);
                throw ex;
            }

            return flag;
        }
    }
}
