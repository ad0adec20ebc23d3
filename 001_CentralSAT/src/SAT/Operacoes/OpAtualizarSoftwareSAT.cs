/*
 * Runs the SAT software-update command after two preliminary checks and turns the device's return
 * code into result fields and a next step on the shared gestor. Executar calls verificaStatus and
 * then verificaStatusOperacional, each starting at attempt 0, and sends the command through
 * ExecutarFP only when both pass. ExecutarFP retries through execNovaTentativa while the attempt
 * count stays below 4.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;

namespace CentralSAT.SAT.Operacoes
{
    public class OpAtualizarSoftwareSAT : Operacoes
    {
        public OpAtualizarSoftwareSAT(ObGestor gestor) : base(gestor) { }

        public override bool Executar()
        {
            // Any exception from the checks or from the command is logged and mapped to the
            // internal-failure step, so the method returns false instead of throwing.
            try
            {
                if (verificaStatus(0))
                {
                    gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                    if (verificaStatusOperacional(0))
                    {
                        gestor.log.write("OpAtualizarSoftwareSAT");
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
            // Attempts 0 through 3 send the command; at 4 the retries stop with the try-again
            // step.
            if (tentativa < 4)
            {
                // A fresh random session number is drawn for every attempt and stored on the
                // request, so a retry does not reuse the previous attempt's number.
                gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
                if (gestor.fcomSAT.getAtualizarSoftwareSAT(gestor.obRequisicao.NumeroSessao))
                {
                    switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                    {
                        // 14000 and 14002 take the success path; the reply needs at least five
                        // pipe-separated fields because indexes 1 to 4 are copied into the
                        // request.
                        case 14000:
                        case 14002:
                            gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                            ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                            gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                            gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                            return true;

                        case 14001:
                        case 14003:
                        case 14004:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                            break;

                        case 14099:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                            break;

                        // Among the device codes, only 14098 leads to another attempt. A code not
                        // listed here leaves the switch without setting a step, and the method
                        // returns false.
                        case 14098:
                            return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);

                    }
                }
                else
                {
                    // A call that yields no response is retried the same way as code 14098.
                    return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
                }
            }
            else
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
            }
            return false;
        }

    }
}
