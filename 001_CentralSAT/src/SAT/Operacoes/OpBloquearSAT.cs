/*
 * Sends the block command to the SAT device for the current request. Executar needs verificaStatus
 * and then verificaStatusOperacional to pass before it calls ExecutarFP with attempt 0, and it
 * turns any exception into an internal-failure outcome. ExecutarFP puts a new session number on
 * the shared request object and issues the command with no other arguments. It maps the return
 * code onto the request's return fields and a ProximaEtapa outcome, or passes the attempt count on
 * to execNovaTentativa.
 */
#region [ USING ]
using System;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using System.Web;
#endregion
namespace CentralSAT.SAT.Operacoes
{
    public class OpBloquearSAT : Operacoes
    {
        public OpBloquearSAT(ObGestor gestor)
            : base(gestor)
        {
        }

        /// <summary>
        /// Returns true only when both checks pass and ExecutarFP returns true. Any exception is
        /// logged and yields false with the support-contact outcome.
        /// </summary>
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
                        if (ExecutarFP(0)) { return true; }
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
            #region [ TENTATIVAS ]
            // Caps the attempts: tentativa 0 to 3 proceed, and 4 or more stop with a try-again
            // outcome and false.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
                return false;
            }
            #endregion

            // The new session number replaces whatever the request held before this attempt.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();

            // A false from the call skips the switch and goes straight to execNovaTentativa.
            if (gestor.fcomSAT.getBloquearSAT(gestor.obRequisicao.NumeroSessao))
            {
                #region [ VERIFICA RETORNO ]
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    // This code only breaks, so it reaches the final return false without
                    // defineRetornoFalha or any outcome being set here.
                    case 16003:   // COMANDO JÁ BLOQUEADO (REF. SAT)
                        break;
                    // Both a fresh block and an already-received command are reported as success.
                    // The reply must carry at least five fields, because indexes 1 to 4 are copied
                    // to the request.
                    case 16000: // BLOQUEADO COM SUCESSO
                    case 16002: // COMANDO JÁ RECEBIDO
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;
                        #region [ CASE 16001, 16004 ]
                    // These two codes get the configuration outcome, while 16099 gets the
                    // verify-data outcome.
                    case 16001:             // DESBLOQUEIO JÁ EXECUTADO ANTERIORMENTE
                    case 16004:
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                        #endregion
                        #region [ CASE 16099 ]
                    case 16099:             // OCORREU ERRO NO WEBSERVICE
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                        #endregion
                        #region [ CASE 16098 ]
                    // Only this code and a failed call hand the current attempt count to
                    // execNovaTentativa and return its result.
                    case 16098:             // OCORREU ERRO AO CHAMAR WEBSERVICE | Nova Tentativa
                        return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
                        #endregion
                }
                #endregion
            }
            else
            {
                #region [ OnError ]
                // Verifica Retorno
                return execNovaTentativa(Enum_CODCFe.DEFAULT, tentativa);
                #endregion
            }

            return false;
        }
    }
}
