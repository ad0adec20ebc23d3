/*
 * Runs the signature-association command on the SAT device for the current request. Executar needs
 * verificaStatus and then verificaStatusOperacional to pass, in that order, before it calls
 * ExecutarFP with attempt 0. Any exception along the way is logged and becomes an internal-failure
 * outcome. ExecutarFP draws a new session number into the shared request object. It sends the
 * software-house CNPJ from global parameters and the taxpayer CNPJ from the issuer configuration.
 * It then maps the device's return code onto a ProximaEtapa outcome and onto the request's return
 * fields.
 */
#region [ USING ]
using System;
using CentralSAT.Suporte;
using CentralSAT.Objetos;
using System.Web;
#endregion
namespace CentralSAT.SAT.Operacoes
{
    public class OpAssociarAssinaturaSAT : Operacoes
    {
        public OpAssociarAssinaturaSAT(ObGestor gestor)
            : base(gestor)
        {
        }

        /// <summary>
        /// Returns true only when both status checks pass and ExecutarFP succeeds. A false from
        /// either check returns false without any outcome being set in this method.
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
                        gestor.log.write("OpAssociarAssinaturaSAT");
                        if (ExecutarFP(0)) { return true; }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the checks or from the command end here, so the caller gets
                // false plus the support-contact outcome instead of an exception.
                gestor.log.write("FALHA Executar", e);
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return false;
        }

        protected override bool ExecutarFP(int tentativa)
        {
            #region [ TENTATIVAS ]
            // Attempt cap: tentativa values 0 to 3 go ahead, and from 4 on the method stops with a
            // try-again outcome. This bounds any chain that comes back in here with a higher
            // count.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
                return false;
            }
            #endregion

            // A new random session number is written to the request on each attempt, so every pass
            // through here sends its own session number.
            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();

            string CNPJ_SH = Parametros.ConfiguracaoSAT.CNPJ_SH;
            string CNPJ_CONTRIBUINTE = gestor.ConfiguracaoEmitente.CNPJ_CLI;

            // A false from the call skips the switch and is handled the same way as code 13098.
            if (gestor.fcomSAT.getAssociarAssinatura(gestor.obRequisicao.NumeroSessao, CNPJ_SH, CNPJ_CONTRIBUINTE))
            {
                #region [ VERIFICA RETORNO ]
                // The return code arrives as text and is parsed with Convert.ToInt32. Codes not
                // listed below leave the switch and reach the final return false with no outcome
                // set here.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                        #region [ CASE 13000 (OPERAÇÃO REALIZADA COM SUCESSO) ]
                    case 13000:
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                        // Response fields 1 to 4 become the request's return code and message and
                        // its SEFAZ code and message. Field 0 is not read, and the response must
                        // hold at least five fields for these reads.
                        gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;
                        #endregion
                        #region [ CASE 13001 ]
                    case 13001:             // SAT NÃO ESTA ATIVADO
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                        #endregion
                        #region [ CASE 13002, 13003, 13004, 13099 ]
                    // Invalid data, the company and signature field errors and the webservice
                    // error all share the verify-data outcome, while 13001 points to
                    // configuration.
                    case 13002:             // Dados Inválidos
                    case 13003:
                        //Erro no preenchimento do campo EMPRESA que contempla o <CNPJ>
                    case 13004:
                        //Erro no preenchimento do campo ASSINATURA QRCODE,AC que contempla o <CNPJ> concatenado com o <AC Validador>
                    case 13099:             // OCORREU ERRO NO WEBSERVICE
                        defineRetornoFalha();
                        ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                        #endregion
                        #region [ CASE 13098 ]
                    // Only this code and a failed call go to execNovaTentativa with the current
                    // attempt count, and its result is returned unchanged.
                    case 13098:             // OCORREU ERRO AO CHAMAR WEBSERVICE | Nova Tentativa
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
