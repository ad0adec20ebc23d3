/*
 * Queries the SAT device about an earlier session whose number the request object already holds.
 * Executar needs verificaStatus and then verificaStatusOperacional to pass before it calls
 * ExecutarFP with attempt 0. Any exception becomes an internal-failure outcome. Unlike the other
 * operations, ExecutarFP leaves NumeroSessao on the request unchanged. The request must therefore
 * carry the session to look up before Executar runs. The reply's fields 1 to 4 are copied onto the
 * request, so the query's result replaces the request's return code and message fields.
 */
#region [ USING ]
using System;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using System.Web;
#endregion
namespace CentralSAT.SAT.Operacoes
{
    public class OpConsultarNumeroSessao : Operacoes
    {
        public OpConsultarNumeroSessao(ObGestor gestor)
            : base(gestor)
        {
        }

        /// <summary>
        /// Returns true only when both status checks pass and the query succeeds. Exceptions end as
        /// false with the support-contact outcome.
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
            // Attempts 0 to 3 go ahead, and from 4 the query gives up with a try-again outcome.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
                return false;
            }
            #endregion


            // The session queried is the one the request row carries; each attempt goes out on a
            // newly drawn session of its own.
            if (gestor.fcomSAT.getConsultarNumeroSessao(Funcoes.RandomNumber(), gestor.obRequisicao.NumeroSessao))
            {
                #region [ VERIFICA RETORNO ]
                // The text return code is parsed with Convert.ToInt32. Codes outside the cases
                // below reach the final return false with no outcome set here.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                        #region [ CASE 11000 (OPERAÇÃO REALIZADA COM SUCESSO) ]
                    // On success the request's return fields are overwritten with fields 1 to 4 of
                    // the query reply, which must therefore have at least five fields.
                    case 11000:
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;
                        #endregion
                        #region [ CASE 11001, 11002 ]
                    // IP or port and certificate problems map to the configuration outcome, while
                    // 11003 and 11099 map to verify-data.
                    case 11001:             // Enderedeco IP ou Porta inválidos
                    case 11002:             // Certificado não instalado
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                        #endregion
                        #region [ CASE 11003, 11099 ]
                    case 11003:
                    case 11099:             // OCORREU ERRO NO WEBSERVICE
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                        #endregion
                        #region [ CASE 11098 ]
                    // This code and a false from the call both pass the current count to
                    // execNovaTentativa. Any further attempt reads NumeroSessao from the request
                    // again, and this method leaves that value unchanged.
                    case 11098:             // OCORREU ERRO AO CHAMAR WEBSERVICE | Nova Tentativa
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
