/*
 * Cancels a coupon already issued on the SAT device. Executar validates the cancellation XML,
 * reads the cancellation key from it, and runs the base status check and then the operational
 * check. ExecutarFP then sends the cancel request. It maps the device's 7xxx return code onto
 * gestor.obRequisicao and onto a next step set through ProximaEtapa. Code 7098 or a failed call
 * retries through execNovaTentativa.
 */
using System;
using System.Windows.Forms;

using CentralSAT.Objetos;
using CentralSAT.Suporte;

namespace CentralSAT.SAT.Operacoes
{
    public class OpCancelaCupom : Operacoes
    {
        /// <summary>
        /// Executar sets this before ExecutarFP runs, and every retry of ExecutarFP reuses the same
        /// key.
        /// </summary>
        public string chaveCancelamento;
        public OpCancelaCupom(ObGestor gestor) : base(gestor)
        {

        }

        public override bool Executar()
        {
            try
            {
                gestor.log.write("Verificando XML");
                VerificadorXML verificador = new VerificadorXML();
                // A true result from the verifier is treated as a validation failure, so the
                // request stops here before any call to the device.
                if (verificador.VerificarXMLCancelamento(gestor.obRequisicao.XmlRequisicao))
                {
                    defineRetornoFalhaXSD("Falha nos dados do Cupom", "01-XSD", verificador.MsgFalhaValidacao);
                    CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                    return false;
                }

                Cortes cortes = new Cortes(gestor.obRequisicao.XmlRequisicao);
                // Read from the request XML with the chCanc=" and "> markers. It must be set
                // before ExecutarFP, which passes it to the device.
                chaveCancelamento = cortes.ExtraiDado2("chCanc=\"", "\">", false);

                this.gestor.log.write("CONSULTANDO STATUS: " + chaveCancelamento);
                // Each stage starts at attempt 0 and runs only if the previous stage returned
                // true. A stage that fails has already recorded its own outcome, so this method
                // just returns false.
                if (verificaStatus(0))
                {
                    this.gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                    if (verificaStatusOperacional(0))
                    {
                        this.gestor.log.write("CANCELANDO CUPOM");
                        if (ExecutarFP(0))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown inside ExecutarFP, such as a non-numeric
                // return code or an undecodable response. It replaces any outcome set before the
                // throw with the internal-failure step.
                this.gestor.log.write("FALHA Executar", ex);
                CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, this.gestor);
            }

            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            // Attempts 0 to 3 reach the device, and execNovaTentativa raises the count by one on
            // each retry. The entry with count 4 stops with the try-again step.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, this.gestor);
                return false;
            }

            // Each attempt, retries included, is sent with a newly drawn session number.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();

            if (gestor.fcomSAT.getCancelarUltimaVenda(gestor.obRequisicao.NumeroSessao, chaveCancelamento,gestor.obRequisicao.XmlRequisicao))
            {   
                gestor.log.write("RESPOSTA CANCELAMENTO> " + gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao);

                // Codes not listed below leave the request fields as they are and fall through to
                // the final return false without setting a next step.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    case 7000:
                        gestor.log.write("\r\n\r\nCANCELOU COM SUCESSOOOOOOOOO: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);                        
                        // The success step is set first. If decoding field 6 from Base64 or
                        // reading nCFe throws, the catch in Executar replaces that step. Fields 1,
                        // 3, 4 and 5 fill the return and SEFAZ codes and messages.
                        gestor.obRequisicao.XmlResposta = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(gestor.fcomSAT.retornoSAT.camposResp[6]));
                        Cortes cortes = new Cortes(gestor.obRequisicao.XmlResposta);
                        gestor.obRequisicao.NumeroCupom = Convert.ToInt32(cortes.ExtraiDado2("<nCFe>", "</nCFe>", false));
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[5];
                        gestor.obRequisicao.ImprimirCupom = true;
                        return true;

                    case 7001:
                    case 7003:
                    case 7004:
                    case 7005:
                    case 7006:
                        defineRetornoFalha();
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                    case 7002:
                    case 7007:
                    case 7099:
                        defineRetornoFalha();
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                    case 7098: //-- Recursao até a tentativa 3;
                        return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
                }
                    
            }
            else
            {
                return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
            }
                

            return false;
        }

    }
}
