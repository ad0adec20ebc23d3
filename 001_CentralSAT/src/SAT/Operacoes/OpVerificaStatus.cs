/*
 * Checks that the SAT device answers and is operational, in one of two modes chosen by
 * somenteTeste. In test mode, the default, each check runs once, with no retries, dialogs, alerts
 * or request changes, and exceptions are swallowed. Otherwise the checks retry, and the
 * operational answer becomes the request's result.
 */
using System;

using System.Windows.Forms;

using CentralSAT.Objetos;
using CentralSAT.Suporte;

namespace CentralSAT.SAT.Operacoes
{
    public class OpVerificaStatus : Operacoes
    {
        public bool somenteTeste = true;
        public OpVerificaStatus(ObGestor gestor) : base(gestor)
        {

        }

        public override bool Executar()
        {
            try
            {
                if (!somenteTeste)
                {
                    gestor.log.write("CONSULTANDO STATUS");

                    if (verificaStatus(0))
                    {
                        gestor.log.write("CONSULTANDO STATUS OPERACIONAL");
                        if (verificaStatusOperacional(0))
                        {
                            // A request row records the operational status answer as its result.
                            CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.SUCESSO_EMISSAO_CUPOM, this.gestor);
                            // retornoSAT holds the answer of the last device call, which here is
                            // the operational status query.
                            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao;
                            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.MensagemRetornoOperacao;
                            return true;
                        }
                    }

                }
                else if (verificaStatus(0, true) && verificaStatusOperacional(0, true))
                {
                    // Both checks must succeed on their first attempt. The && skips the
                    // operational check when the status check fails.
                    return true;                    
                }
            }
            catch (Exception ec)
            {

                if (!somenteTeste)
                {
                    gestor.log.write("FALHA Executar", ec);
                    CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, this.gestor);
                }
            }

            return false;
        }

    }
}
