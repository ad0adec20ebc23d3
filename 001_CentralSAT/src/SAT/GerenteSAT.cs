/*
 * Routes the request held in the shared ObGestor to the matching SAT operation class and reports
 * whether that operation finished. The constructor attaches a communicator from FactoryComSAT to
 * gestor.fcomSAT, and every operation built afterwards reads that same gestor, so construction has
 * to come before TrataOperacao. Detailed outcomes travel back on gestor: the operations, or the
 * failure paths here, set the next step with ProximaEtapa.defineRetorno, while the bool only
 * reports completion. VerificaStatusSAT is a static shortcut that attaches its own communicator
 * and runs the status check with somenteTeste set to true.
 */
using CentralSAT.SAT.Comunicadores;
using CentralSAT.SAT.Operacoes;
using CentralSAT.Suporte;

using System;

namespace CentralSAT.SAT
{
    public class GerenteSAT
    {
        /// <summary>
        /// Shared request and response state; it is handed unchanged to each operation, so they
        /// read the request from it and write their results back to it.
        /// </summary>
        private Objetos.ObGestor gestor;

        public GerenteSAT(Objetos.ObGestor gestor)
        {
            this.gestor = gestor;
            // The communicator kind comes from configuration, and the instance is stored on gestor
            // because the operation classes reach it through gestor.fcomSAT.
            gestor.fcomSAT = FactoryComSAT.getInstancia(Parametros.ConfiguracaoSAT.SistemaComunicador, gestor.log);
        }

        public bool TrataOperacao()
        {
            // Stays false for the unknown-operation branch and whenever something throws, so
            // callers see true only when an operation's Executar returned true.
            bool retorno = false;
            try
            {

                // The operation code is converted to int; for example "3" selects the status
                // check. A value Convert cannot parse throws and ends in the catch below as an
                // internal failure.
                switch (Convert.ToInt32(gestor.obRequisicao.Operacao))
                {
                    case 1:
                        gestor.SetMensagemAlert("OPERACAO: ENVIO CUPOM", 5);
                        gestor.log.write("OPERACAO: ENVIO CUPOM");
                        retorno = new OpEnvioCupom(gestor).Executar();
                        break;
                    case 2:
                        gestor.SetMensagemAlert("OPERACAO: CANCELA CUPOM", 5);
                        gestor.log.write("OPERACAO: CANCELA CUPOM");
                        retorno = new OpCancelaCupom(gestor).Executar();
                        break;
                    case 3:
                        gestor.SetMensagemAlert("OPERACAO: VERIFICA STATUS", 5);
                        gestor.log.write("OPERACAO: VERIFICA STATUS");
                        // somenteTeste false selects the full status operation; VerificaStatusSAT
                        // below uses true.
                        retorno = new OpVerificaStatus(gestor) { somenteTeste = false }.Executar();
                        break;
                    case 4:
                        gestor.SetMensagemAlert("OPERACAO: CONFIGURA REDE", 5);
                        gestor.log.write("OPERACAO: CONFIGURA REDE");
                        retorno = new OpConfiguraRede(gestor).Executar();
                        break;
                    case 5:
                        gestor.SetMensagemAlert("OPERACAO: ATIVA SAT", 5);
                        gestor.log.write("OPERACAO: ATIVA SAT");
                        retorno = new OpAtivaSAT(gestor).Executar();
                        break;
                    case 6:
                        gestor.SetMensagemAlert("OPERACAO: ASSOCIAR ASSINATURA", 5);
                        gestor.log.write("OPERACAO: ASSOCIAR ASSINATURA");
                        retorno = new OpAssociarAssinaturaSAT(gestor).Executar();
                        break;
                    case 7:
                        gestor.SetMensagemAlert("OPERACAO: CONSULTAR NUMERO SESSAO", 5);
                        gestor.log.write("OPERACAO: CONSULTAR NUMERO SESSAO");
                        retorno = new OpConsultarNumeroSessao(gestor).Executar();
                        break;
                    case 8:
                        gestor.SetMensagemAlert("OPERACAO: BLOQUEAR SAT", 5);
                        gestor.log.write("OPERACAO: BLOQUEAR SAT");
                        retorno = new OpBloquearSAT(gestor).Executar();
                        break;
                    case 9:
                        gestor.SetMensagemAlert("OPERACAO: DESBLOQUEAR SAT", 5);
                        gestor.log.write("OPERACAO: DESBLOQUEAR SAT");
                        retorno = new OpDesbloquearSAT(gestor).Executar();
                        break;
                    case 10:
                        gestor.SetMensagemAlert("OPERACAO: ATUALIZAR SOFTWARE SAT", 5);
                        gestor.log.write("OPERACAO: ATUALIZAR SOFTWARE SAT");
                        retorno = new OpAtualizarSoftwareSAT(gestor).Executar();
                        break;
                    case 11:
                        gestor.SetMensagemAlert("OPERACAO: EXTRAIR LOG", 5);
                        gestor.log.write("OPERACAO: EXTRAIR LOG");
                        retorno = new OpExtrairLogs(gestor).Executar();
                        break;
                    case 12:
                        gestor.SetMensagemAlert("OPERACAO: TROCAR CODIGO ATIVACAO", 5);
                        gestor.log.write("OPERACAO: TROCAR CODIGO ATIVACAO");
                        retorno = new OpTrocarCodigoDeAtivacao(gestor).Executar();
                        break;
                    case 13:
                        gestor.SetMensagemAlert("OPERACAO: TESTE FIM A FIM", 5);
                        gestor.log.write("OPERACAO: TESTE FIM A FIM");
                        retorno = new OpTesteFimAFim(gestor).Executar();
                        break;
                    // Codes outside 1 to 13 only raise the alert and set the internal-failure
                    // step; nothing is logged, and false is returned.
                    default:
                        gestor.SetMensagemAlert("OPERACAO: DESCONHECIDO", 5);
                        Objetos.ProximaEtapa.defineRetorno(Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions that escape an operation's own handling end here; they are logged
                // with the exception and mapped to the internal-failure step, and the result stays
                // false.
                gestor.log.write("FALHA [TrataOperacao]", e);
                Objetos.ProximaEtapa.defineRetorno(Objetos.ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return retorno;
        }

        public static bool VerificaStatusSAT(Objetos.ObGestor gestor)
        {
            // Being static, this path never runs the constructor, so it must attach the
            // communicator to gestor itself before the operation uses gestor.fcomSAT.
            gestor.fcomSAT = FactoryComSAT.getInstancia(Parametros.ConfiguracaoSAT.SistemaComunicador, gestor.log);
            return new OpVerificaStatus(gestor) { somenteTeste = true }.Executar();
        }

    }

}
