/*
 * Extracts the SAT device's logs after the same two preliminary checks, and on success decodes the
 * log payload into the request's response XML. Executar runs verificaStatus, then
 * verificaStatusOperacional, then ExecutarFP, and stops at the first one that returns false.
 * ExecutarFP retries through execNovaTentativa while the attempt count is below 4, and writes
 * result fields and the next step onto the shared gestor.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;
using System.Text;

namespace CentralSAT.SAT.Operacoes
{
    public class OpExtrairLogs : Operacoes
    {
        public OpExtrairLogs(ObGestor gestor) : base(gestor) { }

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
                // Exceptions, including a failed Base64 decode below, become the internal-failure
                // step, and false is returned.
                gestor.log.write("FALHA Executar", e);
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            if (tentativa < 4)
            {
                // Each attempt uses a new random session number, which is stored on the request.
                gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
                if (gestor.fcomSAT.getExtrairLogs(gestor.obRequisicao.NumeroSessao))
                {
                    switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                    {

                        // 15000 and 15002 take the success path; besides fields 1 to 4, this path
                        // needs a sixth field at index 5.
                        case 15000:
                        case 15002:
                            gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                            ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                            // Field 5 is Base64 text; it is decoded to bytes and then read as
                            // UTF-8, so a malformed field throws FormatException.
                            gestor.obRequisicao.XmlResposta = Encoding.UTF8.GetString(Convert.FromBase64String(gestor.fcomSAT.retornoSAT.camposResp[5]));
                            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                            gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                            gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                            return true;

                        // 15001 directs the caller to configuration, and 15099 to the data; both
                        // call defineRetornoFalha first and end with false.
                        case 15001:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                            break;

                        case 15099:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                            break;

                        // 15098 is the only device code that triggers another attempt; any other
                        // unlisted code falls out of the switch and returns false with no step set
                        // here.
                        case 15098:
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
                // Once four attempts are used up, the try-again step is set and false is returned.
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
            }
            return false;
        }

    }
}
