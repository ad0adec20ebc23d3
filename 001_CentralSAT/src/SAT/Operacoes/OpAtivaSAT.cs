/*
 * Runs the activation command on the SAT device for the current request. Executar needs
 * verificaStatus and then verificaStatusOperacional to pass before it calls ExecutarFP with
 * attempt 0, and it turns any exception into an internal-failure outcome. ExecutarFP stores a new
 * session number on the shared request object. It sends the software-house CNPJ and the UF from
 * global parameters, each converted to the type the call takes. It then sorts the device's return
 * code into success, configuration failure, data failure or a handoff to execNovaTentativa.
 */
#region [ USING ]
using System;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using System.Web;
#endregion
namespace CentralSAT.SAT.Operacoes
{
    public class OpAtivaSAT : Operacoes
    {
        public OpAtivaSAT(ObGestor gestor)
            : base(gestor)
        {
        }

        /// <summary>
        /// Returns true only when both status checks pass and activation succeeds. A false from
        /// either check returns false without setting an outcome here.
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
                        gestor.log.write("ATIVANDO SAT");
                        if (ExecutarFP(0)) { return true; }
                    }
                }
            }
            catch (Exception e)
            {
                // The catch also covers the Convert calls in ExecutarFP, so a CNPJ_SH or UF value
                // that cannot be converted ends as false with the support-contact outcome.
                gestor.log.write("FALHA Executar", e);
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return false;
        }

        protected override bool ExecutarFP(int tentativa)
        {
            #region [ TENTATIVAS ]
            // Attempts 0 to 3 go ahead, and at 4 or more the method returns false with a try-again
            // outcome, which ends any chain that re-enters with a rising count.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
                return false;
            }
            #endregion

            // Each attempt overwrites the request's session number with a new random value before
            // sending.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();

            var CNPJ_SH = Parametros.ConfiguracaoSAT.CNPJ_SH;
            var UF = Parametros.ConfiguracaoSAT.UF;

            // UF goes through Convert.ToInt32, so a value that is not numeric throws here rather
            // than reaching the device. A false from the call bypasses the switch and goes to
            // execNovaTentativa.
            if (gestor.fcomSAT.getAtivaSAT(gestor.obRequisicao.NumeroSessao, 1, Convert.ToString(CNPJ_SH), Convert.ToInt32(UF)))
            {
                #region [ VERIFICA RETORNO ]
                // Codes not listed fall out of the switch to the final return false without an
                // outcome set in this method.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                        #region [ CASE 4000, 4003, 4006 (OPERAÇÃO REALIZADA COM SUCESSO) ]
                    // Three distinct codes count as success here, and all three read response
                    // fields 1 to 4, so each needs at least five fields in the reply.
                    case 4000:
                    case 4003:
                    case 4006:
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;
                        #endregion
                        #region [ CASE 4004 ]
                    case 4004:             // CÓDIGO DE ATIVAÇÃO INVÁLIDO      
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                        #endregion
                        #region [ CASE 4002, 4007, 4099 ]
                    // Code 4002 is treated as a data failure, not as success.
                    case 4002:             // SAT JA FOI ATIVADO
                    case 4007:             // CERTIFICADO INVALIDO
                    case 4099:             // OCORREU ERRO NO WEBSERVICE
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                        #endregion  
                        #region [ CASE 4001, 4005, 4098 ]
                    // Certificate and DER-A2 read errors are grouped with the call error and
                    // handed to execNovaTentativa with the current count.
                    case 4001:             // ERRO DE LEITURA ARQUIVO DER-A2
                    case 4005:             // ERRO NA LEITURA DO CERTIFICADO
                    case 4098:             // OCORREU ERRO AO CHAMAR WEBSERVICE | Nova Tentativa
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
