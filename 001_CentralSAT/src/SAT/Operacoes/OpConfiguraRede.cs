/*
 * Sends a network configuration to the SAT device. Executar runs the base status and operational
 * checks. ExecutarFP then passes the request XML to the device and turns its 12xxx return code
 * into the request's return fields and a next step. Code 12098 or a failed call retries through
 * execNovaTentativa for up to four device calls.
 */
using System;

using System.Windows.Forms;

using CentralSAT.Objetos;
using CentralSAT.Suporte;

namespace CentralSAT.SAT.Operacoes
{
    public class OpConfiguraRede : Operacoes
    {

        public OpConfiguraRede(ObGestor gestor) : base(gestor)
        {            
            
        }

        public override bool Executar()
        {
            try
            {
                Cortes cortes = new Cortes(gestor.obRequisicao.XmlRequisicao);
                // No XSD check runs first here, unlike the coupon operations, so the request XML
                // goes to the device as received.
                if (verificaStatus(0))
                {
                    this.gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                    if (verificaStatusOperacional(0))
                    {
                        this.gestor.log.write("CONFIGURA REDE");
                        if (ExecutarFP(0))
                        {
                            return true;
                        }
                    }
                }
            }
            catch(Exception ec)
            {
                this.gestor.log.write("FALHA Executar",ec);
                CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, this.gestor);
            }
             
            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            // The same limit as the other operations applies: four calls at attempts 0 to 3, then
            // the try-again step.
            if (tentativa >= 4)
            {
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, this.gestor);                
                return false;
            }

            gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
            if (gestor.fcomSAT.getConfiguracaoRede(gestor.obRequisicao.NumeroSessao, gestor.obRequisicao.XmlRequisicao))
            {
                
                // Any code not listed leaves the request untouched and ends at the final return
                // false.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    case 12000:
                        
                        gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                        // The coupon success step is reused here. No response XML or coupon number
                        // is read and no print is flagged. Fields 1 to 4 fill the return and SEFAZ
                        // fields, so the response must carry at least five fields.
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);                        
                        gestor.obRequisicao.CodigoRetorno= gestor.fcomSAT.retornoSAT.camposResp[1];
                        gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                        gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                        gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                        return true;

                    case 12001:
                        defineRetornoFalha();
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        break;
                    case 12002:
                    case 12099:
                        defineRetornoFalha();
                        CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                        break;
                    case 12098: //-- Recursao até a tentativa 3;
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
