/*
 * Issues and cancels SAT fiscal coupons for one company per call, with getInstancia choosing a
 * web-API or a database subclass. Iniciaconsulta first checks the SAT fields, then tries to
 * recover a transaction left emitted but unfinished, then looks for a note to cancel, and only if
 * there is none, for a note to issue. The shared obNotaFiscal and satModel fields are filled step
 * by step by the abstract readers and the Ide/Emit/Dest and Det factories. They are then turned
 * into SAT XML and handed to the requisition factory. Failures are logged and raised as warnings,
 * and some are also stored as failed requisitions.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;
using BrilaNex.DataBase.CupomFiscal.IxviniaWeb;
using BrilaNex.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System;

namespace BrilaNex.DataBase.CupomFiscal
{
    public abstract class CupomFiscalFactory
    {
        /// <summary>
        /// Shared context used for queries, logging, warnings and the current requisition held in
        /// gestor.obRequisicao.
        /// </summary>
        protected ObGestor gestor;
        /// <summary>
        /// Note being processed, filled by the abstract Get methods and by
        /// GetDadosNotaFiscalEmitidaSat, then read by the XML and requisition factories; one
        /// instance lives as long as the factory, so successive calls reuse it.
        /// </summary>
        protected ObNotaFiscal obNotaFiscal;
        /// <summary>
        /// SAT document model built up during a call: the constructor sets its version and
        /// identification, and the Ide/Emit/Dest and Det factories add the rest.
        /// </summary>
        protected SatModel satModel;

        // Metodos abstratos a serem implementados no IXVINIA e no RSYSWEB
        public abstract bool VerificaCamposSatNotaFiscal();
        protected abstract bool GetDadosNotaFiscal(int idEmpresa);
        protected abstract bool GetDadosNotaFiscalCancelamento(int idEmpresa);
        protected abstract bool GetDadosItensNotaFiscal();
        /// <summary>
        /// Iniciaconsulta writes 2 when issuing starts, 6 after a successful cancellation and 7 on
        /// each cancellation failure branch.
        /// </summary>
        protected abstract bool AtualizaStatusNotaFiscal(int Status);

        /// <summary>
        /// The web-API subclass is returned when gestor.IsWebApi is true, the database one
        /// otherwise; gestor is dereferenced first, so it cannot be null.
        /// </summary>
        public static CupomFiscalFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
            {
                return new CupomFiscalAPI(gestor);
            }
            else
            {
                return new CupomFiscalDAO(gestor);
            }
        }

        /// <summary>
        /// Every note built by this instance carries SAT version 007, the developer CNPJ and
        /// application signature from the SAT configuration, and register number "001".
        /// </summary>
        public CupomFiscalFactory(ObGestor gestor)
        {
            this.gestor = gestor;
            obNotaFiscal = new ObNotaFiscal();
            satModel = new SatModel(EnumVersaoSat.Versao007);
            satModel.IdentificacaoEValoresSat = new IdentificacaoValoresSat();
            satModel.IdentificacaoEValoresSat.CnpjEmpresaDesenvolvedora = Parametros.ConfiguracaoSAT.CNPJ_SH;
            satModel.IdentificacaoEValoresSat.AssinaturaAplicativoComercial = Parametros.ConfiguracaoSAT.NomeAplicativo;
            satModel.IdentificacaoEValoresSat.NumeroCaixa = "001";
        }

        // Metodo automatico para obter dados nota fiscal 56 - IXVINIA & RSYSWEB
        public bool Iniciaconsulta(int idEmpresa)
        {
            // Stays false unless a cancellation or a new coupon completes; a recovered transaction
            // also leaves it false, because that branch does nothing else.
            bool retorno = false;

            try
            {
                // Stops before any database or SAT work when the SAT fields are not valid.
                if (!VerificaCamposSatNotaFiscal())
                {
                    return false;
                }

                // Procura nota já emitida do Sat OK
                if (!GetDadosNotaFiscalEmitidaSat(idEmpresa))
                {
                    // Cancellation takes priority: a new note is read only when no cancellation is
                    // pending. An exception rethrown by the recovery step goes to the outer catch.
                    if (GetDadosNotaFiscalCancelamento(idEmpresa))
                    {
                        gestor.log.write($"PROCESSANDO NOTA CANCELAMENTO");                        
                        gestor.log.write($"NOTA: {obNotaFiscal.getDados()}");
                        // Cancellation still loads the identification, emitter and recipient data
                        // into satModel, and its return value is not checked here.
                        IdeEmitDestXmlFactory.getInstancia(gestor).GetDados(obNotaFiscal, satModel);

                        var factory = RequisicaoFactory.getInstancia(gestor);
                        // Fetches the earlier coupon for this note; null means its data could not
                        // be obtained.
                        var requisicao = factory.getDadosCupomEmitido(gestor, obNotaFiscal);
                        if (requisicao != null)
                        {
                            // An expired note is not sent for cancellation and gets status 7.
                            if (!obNotaFiscal.expirado)
                            {
                                var cortes = new CentralSAT.Suporte.Cortes(requisicao.XmlResposta);
                                // The access key is read from the infCFe Id attribute of the
                                // stored SAT response and set on requisicao before it goes to
                                // ProcessaCupomFiscalCancelamento.
                                requisicao.ChaveAcessoNFe = cortes.ExtraiDado2(@"<infCFe Id=""", @"""");
                                gestor.log.write($"CHAVE CUPOM: {requisicao.ChaveAcessoNFe}");
                                if (factory.ProcessaCupomFiscalCancelamento(obNotaFiscal, requisicao, gestor))
                                {
                                    AtualizaStatusNotaFiscal(6);
                                    retorno = true;
                                }
                                else
                                {
                                    AtualizaStatusNotaFiscal(7);
                                }
                            }
                            else
                            {
                                AtualizaStatusNotaFiscal(7);
                            }
                        }
                        else // Falha ao obter dados do cupom para fazer o cancelamento
                        {
                            // A fresh requisition is put on gestor before defineRetorno and the
                            // failure insert, so no fields from an earlier one reach this record;
                            // this path uses Operacao "2", while the issuing path uses "1".
                            gestor.obRequisicao = new ObRequisicao();
                            gestor.obRequisicao.Operacao = "2";
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_AQUISICAO_DADOS_NOTA, gestor);
                            gestor.obRequisicao.XmlRequisicao = "<FALHA>FALHA ADQUIRINDO DADOS DA NOTA</FALHA>";
                            gestor.obRequisicao.XmlResposta = "<FALHA>FALHA ADQUIRINDO DADOS DA NOTA</FALHA>";
                            factory.InsereRequisicaoFalha(gestor.obRequisicao, obNotaFiscal, gestor);
                            gestor.log.write($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA PARA CANCELAMENTO");
                            gestor.DisparaWarning($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA PARA CANCELAMENTO");
                            AtualizaStatusNotaFiscal(7);
                        }

                    }
                    else
                    {
                        // The log is cleared before each attempt to read a new note, and again
                        // when none is found.
                        gestor.log.limparLog();

                        //Obtendo dados notas 56 
                        if (GetDadosNotaFiscal(idEmpresa)) // Novo IXVINIA e RSYSWEB
                        {
                            gestor.log.write($"PROCESSANDO NOTA");
                            // Status 2 is written before any XML is built, and this branch writes
                            // no other status itself.
                            AtualizaStatusNotaFiscal(2);
                            gestor.log.write($"NOTA: {obNotaFiscal.getDados()}");
                            // Item details, XML and sending are tried only when the identification
                            // data loads; otherwise a failure requisition is stored below.
                            if (IdeEmitDestXmlFactory.getInstancia(gestor).GetDados(obNotaFiscal, satModel))
                            {
                                gestor.log.write($"Iniciando - DetXmlDAO detDAO");
                                var detDAO = DetXmlFactory.getInstancia(gestor);
                                // This inner catch turns errors from item loading, XML generation
                                // or sending into a stored failure requisition that carries the
                                // exception message, so they do not reach the outer handler.
                                try
                                {
                                    detDAO.GetDados(obNotaFiscal, satModel);
                                    gestor.log.write($"Iniciando - SatXML satXML");
                                    // A configured fixed observation replaces the model's
                                    // additional information; a null or empty one leaves it
                                    // unchanged.
                                    if (!string.IsNullOrEmpty(Parametros.ObservacaoFixa))
                                    {
                                        satModel.InformacoesAdicionais = Parametros.ObservacaoFixa;
                                    }
                                    // The XML is built from satModel only after both the
                                    // identification data and the item data are in it.
                                    var satXML = new SatXML(satModel);
                                    satXML.ProcessarXmlSat();
                                    gestor.log.write($"Iniciando - RequisicaoDAO reqDAO");
                                    var reqDAO = RequisicaoFactory.getInstancia(gestor);
                                    var xmlSat = satXML.GetXML();
                                    gestor.log.write($"Iniciando - reqDAO.ProcessaCupomFiscal");
                                    // A false result is only logged and warned here; no failure
                                    // requisition is stored and retorno stays false.
                                    if (!reqDAO.ProcessaCupomFiscal(obNotaFiscal, xmlSat , gestor)) // Novo IXVINIA e RSYSWEB
                                    {                                        
                                        gestor.log.write($"[Iniciaconsulta] FALHA NO PROCESSAMENTO DO CUPOM");
                                        gestor.DisparaWarning($"[Iniciaconsulta] FALHA NO PROCESSAMENTO DO CUPOM");
                                    }
                                    else
                                    {
                                        retorno = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    gestor.obRequisicao = new ObRequisicao();
                                    gestor.obRequisicao.Operacao = "1";
                                    ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_AQUISICAO_DADOS_NOTA, gestor);
                                    gestor.obRequisicao.XmlRequisicao = $"<FALHA>{e.Message}</FALHA>";
                                    gestor.obRequisicao.XmlResposta = $"<FALHA>{e.Message}</FALHA>";
                                    RequisicaoFactory.getInstancia(gestor).InsereRequisicaoFalha(gestor.obRequisicao, obNotaFiscal, gestor);                                    
                                    gestor.log.write($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA", e);
                                    gestor.DisparaWarning($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA: {e.Message}");
                                }

                            }
                            else // Falha na empresa mestre
                            {
                                // Same failure record as the catch above, but with a fixed
                                // message, since no exception is available here.
                                gestor.obRequisicao = new ObRequisicao();
                                gestor.obRequisicao.Operacao = "1";
                                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_AQUISICAO_DADOS_NOTA, gestor);
                                gestor.obRequisicao.XmlRequisicao = "<FALHA>FALHA ADQUIRINDO DADOS DA NOTA</FALHA>";
                                gestor.obRequisicao.XmlResposta = "<FALHA>FALHA ADQUIRINDO DADOS DA NOTA</FALHA>";
                                RequisicaoFactory.getInstancia(gestor).InsereRequisicaoFalha(gestor.obRequisicao, obNotaFiscal, gestor);                                
                                gestor.log.write($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA");
                                gestor.DisparaWarning($"[Iniciaconsulta] FALHA ADQUIRINDO DADOS DA NOTA");
                            }
                        }
                        else
                        {
                            gestor.log.limparLog();
                        }
                    }
                }                        
            }
            catch (Exception e)
            {
                // Any exception not handled above ends here, including one rethrown by
                // GetDadosNotaFiscalEmitidaSat, and the method then returns false.
                gestor.log.write($"[Iniciaconsulta] FALHA-EXCECAO: ", e);
                gestor.DisparaWarning($"[Iniciaconsulta] FALHA - Mensagem: {e.Message}");
            }

            return retorno;

        }

        // Procura nota já emitida do Sat, depois que o sistema foi fechado bruscamente
        protected bool GetDadosNotaFiscalEmitidaSat(int idEmpresa)
        {
            // True only when a pending transaction is found and ProcessaCupomEmitidoSAT succeeds;
            // with no row or a failed update the result is false.
            bool retorno = false;
            try
            {
                // MSSQL limits rows with TOP and any other configured database with FIRST, both
                // placed right after SELECT, for example "SELECT top  1 Operacao, ..." or "SELECT
                // first  1 Operacao, ...".
                var top = Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "top" : "first"; // SQL SERVER : FIREBIRD
                // TipoControle is set to "2" before the lookup, whether or not a row is found.
                obNotaFiscal.TipoControle = "2";
                // Looks for one transaction with operation 1 still at status 4 for this company;
                // there is no ORDER BY, so when several rows match, the database decides which one
                // comes back.
                var strConsulta = @"SELECT " + top + @"  1 Operacao, NumeroSessao, NumeroCupom, CodControle, XmlResposta " +
                                      "FROM SatTransacoes WHERE Operacao=1 AND Status=4 AND IdEmpresa=" + idEmpresa;

                var dt = gestor.ExecuteQuery1(strConsulta);
                if (dt.Rows.Count > 0)
                {
                    var obRequisicao = new ObRequisicao();
                    obRequisicao.Operacao = Convert.ToString(dt.Rows[0]["Operacao"]);
                    obRequisicao.NumeroSessao = Convert.ToInt32(dt.Rows[0]["NumeroSessao"]);
                    obRequisicao.NumeroCupom = Convert.ToInt32(dt.Rows[0]["NumeroCupom"]);
                    obNotaFiscal.CodControle = Convert.ToString(dt.Rows[0]["CodControle"]);
                    obRequisicao.XmlResposta = Convert.ToString(dt.Rows[0]["XmlResposta"]);
                    obNotaFiscal.IdEmpresa = Convert.ToString(idEmpresa);
                    // IdEmpresa is a string, so the alignment pads it on the left with spaces and
                    // Replace turns them into zeros: 42 gives "    42", then "000042", then
                    // "M000042"; ids longer than six digits are kept whole.
                    obNotaFiscal.EmpresaMestre = "M" + String.Format("{0,6:d}", obNotaFiscal.IdEmpresa).Replace(" ", "0");
                    var cortes = new CentralSAT.Suporte.Cortes(obRequisicao.XmlResposta);
                    // Key, cNF, SAT serial and coupon number come from the stored response; here
                    // the key uses the plain Id=" marker, not the infCFe marker used for
                    // cancellation.
                    obRequisicao.ChaveAcessoNFe = cortes.ExtraiDado2(@"Id=""", @"""");
                    obRequisicao.CampoChaveNFe = cortes.ExtraiDado2(@"<cNF>", @"</cNF>");
                    obRequisicao.nserieSAT = cortes.ExtraiDado2(@"<nserieSAT>", @"</nserieSAT>");
                    obRequisicao.nCFe = cortes.ExtraiDado2(@"<nCFe>", @"</nCFe>");

                    // A mismatch between the note's equipment number and the SAT serial only
                    // raises a warning, and processing continues.
                    if (obNotaFiscal.NumEquipamentoCF != obRequisicao.nserieSAT)
                    {
                        gestor.DisparaWarning($"[Sistema de Prevenção de falhas] Controle [{obNotaFiscal.CodControle}] foi verificado que o Número do Equipamento [{obNotaFiscal.NumEquipamentoCF}] restrado no IxviNia difere do Número do SAT [{obRequisicao.nserieSAT}], podem ocorrer erros na emissão do SPED devido a este problema, favor corrigir");
                    }

                    // After a successful update, a warning tells the user that the control was
                    // updated after an interrupted run.
                    if (RequisicaoFactory.getInstancia(gestor).ProcessaCupomEmitidoSAT(obNotaFiscal, obRequisicao, gestor))
                    {
                        gestor.DisparaWarning($"[Sistema de Prevenção de falhas] Controle [{obNotaFiscal.CodControle}] foi atualizado com sucesso no IXVINIA após quebra de execução no sistema, por favor verifique o controle");
                        retorno = true;
                    }

                }
            }
            catch (Exception e)
            {
                gestor.log.write($"[GetDadosNotaFiscalEmitidaSat] FALHA-EXCECAO: ", e);
                gestor.DisparaWarning($"[GetDadosNotaFiscalEmitidaSat] FALHA - Mensagem: {e.Message}");
                // Rethrown after logging, so Iniciaconsulta's handler logs it again and that
                // method returns false.
                throw e;
            }
            

            return retorno;
        }

        public bool AtualizaDadosNotaFiscalCupomEmitidoAnteriormente(ObNotaFiscal obnf, ObRequisicao obre)
        {
            // Same extraction as in GetDadosNotaFiscalEmitidaSat, written into the caller's obre.
            var cortes = new CentralSAT.Suporte.Cortes(obre.XmlResposta);
            obre.ChaveAcessoNFe = cortes.ExtraiDado2(@"Id=""", @"""");
            obre.CampoChaveNFe = cortes.ExtraiDado2(@"<cNF>", @"</cNF>");
            obre.nserieSAT = cortes.ExtraiDado2(@"<nserieSAT>", @"</nserieSAT>");
            obre.nCFe = cortes.ExtraiDado2(@"<nCFe>", @"</nCFe>");

            var factory = RequisicaoFactory.getInstancia(gestor);
            // Runs before the three steps below, whatever happens in them.
            factory.VerificaRetornoRequisicao(obre, gestor);
            // The three steps run in order and stop at the first false, so a failed procedure
            // skips both updates; the method returns true only when all three succeed.
            if (factory.ExecutaProcedureSucesso(obnf, obre, gestor)
                && factory.AtualizaDadosNotaFiscalSucesso(obre, obnf, gestor)
                && factory.AtualizaStatusTransacao(obnf, obre, gestor))
            {
                
                return true;
            }
            else
            {
                return false;
            }

        }


    }


}
