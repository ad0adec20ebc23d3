/*
 * Sends the request's XML to the SAT device as an end-to-end test and, on success, stores the
 * device's decoded reply XML and return fields on the request. Executar places the call behind
 * verificaStatus and verificaStatusOperacional, each started at attempt 0, and maps any exception
 * to the internal-failure step. ExecutarFP retries through execNovaTentativa while fewer than 4
 * attempts have been made.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;
using System.Text;

namespace CentralSAT.SAT.Operacoes
{
    public class OpTesteFimAFim : Operacoes
    {
        public OpTesteFimAFim(ObGestor gestor) : base(gestor) { }

        public override bool Executar()
        {
            try
            {
                if (verificaStatus(0))
                {
                    gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                    if (verificaStatusOperacional(0))
                    {
                        gestor.log.write("BLOQUEAR SAT");
                        if (ExecutarFP(0))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gestor.log.write("FALHA Executar", e);
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            if (tentativa < 4)
            {
                gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
                // The request XML is passed through unchanged, together with a new session number
                // drawn for this attempt.
                if (gestor.fcomSAT.getTesteFimAFim(gestor.obRequisicao.NumeroSessao, gestor.obRequisicao.XmlRequisicao))
                {
                    switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                    {

                        // 9000 is the only success code here; the reply needs at least six fields,
                        // since index 5 holds Base64 XML.
                        case 9000:
                            gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                            ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                            // The field is decoded as Base64 and then as UTF-8; for a field "PGE+"
                            // the stored XML is "<a>".
                            gestor.obRequisicao.XmlResposta = Encoding.UTF8.GetString(Convert.FromBase64String(gestor.fcomSAT.retornoSAT.camposResp[5]));
                            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                            gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                            gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                            return true;

                        // 9001 and 9002 point the caller to configuration and 9099 to the data
                        // sent; each ends with false after defineRetornoFalha.
                        case 9001:
                        case 9002:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                            break;

                        case 9099:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                            break;

                        // 9098 and a call that returns false both lead to another attempt; other
                        // unlisted codes return false without a step.
                        case 9098:
                            return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);

                    }
                }
                else
                {
                    return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
                }
            }
            else
            {
                // An attempt count of 4 ends the chain with the try-again step.
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
            }
            return false;
        }

    }
}
