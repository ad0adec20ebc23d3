/*
 * Sends a sale coupon to the SAT device and records the result on the shared request. Executar
 * validates the sale XML, runs the base status and operational checks, and then ExecutarFP submits
 * the XML and maps the 6xxx return code. Progress reaches the operator through
 * gestor.SetMensagemAlert at 15 and 30 from the checks, 40 before sending and 70 after success,
 * and failures use -1. On success the decoded response XML, the coupon number and the return
 * fields are stored and printing is flagged.
 */
using System;
using System.Windows.Forms;

using CentralSAT.Objetos;
using CentralSAT.Suporte;

namespace CentralSAT.SAT.Operacoes
{
    public class OpEnvioCupom : Operacoes
    {
        public OpEnvioCupom(ObGestor gestor) : base(gestor)
        {            
            
        }

        public override bool Executar()
        {
            try
            {
                
                gestor.log.write("Verificando XML");
                VerificadorXML verificador = new VerificadorXML();
                // A true result is taken as a validation failure, and the request stops with code
                // "3" before any device call.
                if (verificador.VerificarXMLEnvio(gestor.obRequisicao.XmlRequisicao))
                {
                    defineRetornoFalhaXSD("Falha nos dados do Cupom", "3", verificador.MsgFalhaValidacao);
                    CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                    return false;
                }

               
                gestor.log.write("CONSULTANDO STATUS");
                if (verificaStatus(0))
                {
                    gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                    if (verificaStatusOperacional(0))
                    {
                        gestor.SetMensagemAlert("- Enviando Cupom...", 40);
                        gestor.log.write("ENVIANDO CUPOM");
                        if (ExecutarFP(0))
                        {                            
                            return true;
                        }                        
                    }
                }
            }
            catch (Exception ece)
            {
                this.gestor.log.write("FALHA Executar", ece);
                CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, this.gestor);
            }

            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, this.gestor);
                return false;
            }

            // Each attempt, retries included, is sent under a newly drawn session number.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
            if (gestor.fcomSAT.getEnviarDadosVenda(gestor.obRequisicao.NumeroSessao, gestor.obRequisicao.XmlRequisicao))
            {
                
                // Unlisted codes skip every branch, so no next step is set and the method returns
                // false.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    case 6000:
                        
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);                        
                        // Field 6 holds the response XML in Base64, decoded as UTF-8. A decoding
                        // error or a non-numeric nCFe throws into the catch in Executar, which
                        // overrides the success step set just above.
                        gestor.obRequisicao.XmlResposta = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(gestor.fcomSAT.retornoSAT.camposResp[6]));
                        Cortes cortes = new Cortes(gestor.obRequisicao.XmlResposta);                        
                        gestor.obRequisicao.NumeroCupom = Convert.ToInt32(cortes.ExtraiDado2("<nCFe>", "</nCFe>", false));
                        gestor.obRequisicao.CodigoRetorno= gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[5];
                        gestor.SetMensagemAlert("- Cupom Enviado [OK]...\r\n- Gerando Extrato...", 70);
                        gestor.obRequisicao.ImprimirCupom = true;                        
                        return true;

                    // Each failure group first copies the device's codes and messages through
                    // defineRetornoFalha, which shows a blocking dialog. It then sets the alert
                    // and the next step.
                    case 6005:
                        defineRetornoFalha();
                        gestor.SetMensagemAlert("Excedeu o tamanho do cupom [FALHA]", -1);
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_CUPOM_GRANDE, gestor);
                        break;
                    case 6001:
                    case 6002:
                    case 6003:
                    case 6004:
                    case 6006:
                    case 6007:
                    case 6008:
                    case 6009:
                        defineRetornoFalha();
                        gestor.SetMensagemAlert("Configuração inválida [FALHA]", -1);
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                    case 6010:
                    case 6099:
                        defineRetornoFalha();
                        gestor.SetMensagemAlert("Dados Inválidos [FALHA]", -1);
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                    // Only 6098 and a failed call retry. Every other listed failure returns false
                    // on the first attempt.
                    case 6098: //-- Recursao até a tentativa 3;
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
