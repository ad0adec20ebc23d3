/*
 * Sends the unblock command to the SAT device for the current request. Executar needs
 * verificaStatus and then verificaStatusOperacional to pass before it calls ExecutarFP with
 * attempt 0, and it turns any exception into an internal-failure outcome. ExecutarFP writes a new
 * session number to the shared request object and issues the command. It then maps the return code
 * onto a ProximaEtapa outcome and the request's return fields, or passes the attempt count on to
 * execNovaTentativa.
 */
#region [ USING ]
using System;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using System.Web;
#endregion
namespace CentralSAT.SAT.Operacoes
{
    public class OpDesbloquearSAT : Operacoes
    {
        public OpDesbloquearSAT(ObGestor gestor)
            : base(gestor)
        {
        }

        /// <summary>
        /// Returns true only when both checks pass and ExecutarFP returns true. A false from a
        /// check returns false with no outcome set in this method.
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
            // Attempt cap: values 0 to 3 proceed, and 4 or more return false with a try-again
            // outcome.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
                return false;
            }
            #endregion

            // A new random session number replaces the request's previous one on every attempt.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();

            // A false from the call skips the switch and goes to execNovaTentativa with the
            // current count.
            if (gestor.fcomSAT.getDesbloquearSAT(gestor.obRequisicao.NumeroSessao))
            {
                #region [ VERIFICA RETORNO ]
                // Codes outside the cases below reach the final return false without an outcome
                // set here.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                        #region [ CASE 17000 (OPERAÇÃO REALIZADA COM SUCESSO) ]
                    // Success copies reply fields 1 to 4 onto the request, so the reply needs at
                    // least five fields.
                    case 17000:
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;
                        #endregion
                        #region [ CASE 17001, 17002, 17003, 17004 ]
                    // All four network and certificate codes share the configuration outcome.
                    case 17001:             // Enderedeco IP ou Porta inválidos
                    case 17002:             // Certificado não instalado
                    case 17003:             // Certificado inválido
                    case 17004:             // CNPJ do certificado digital é inválido        
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                        #endregion
                        #region [ CASE 17098 ]
                    // Here 17098 ends as a verify-data failure and does not lead to another
                    // attempt.
                    case 17098:
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                        #endregion
                        #region [ CASE 17099 ]
                    // In this operation it is 17099 that goes to execNovaTentativa, and its result
                    // is returned as is.
                    case 17099:             // Nova Tentativa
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
