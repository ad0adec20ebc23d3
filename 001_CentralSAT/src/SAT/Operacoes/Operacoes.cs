/*
 * Base class for the SAT operations. It holds the shared gestor, supplies the two device checks
 * that subclasses run before their own work, and implements retries and failure reporting.
 * execNovaTentativa raises the attempt count, waits one second, and then calls back into a check
 * or the subclass's ExecutarFP, so retries recurse. Outcomes go into gestor.obRequisicao and
 * through ProximaEtapa.defineRetorno, while the bool only tells success.
 */
using System;
using System.Threading;


using System.Windows.Forms;

using CentralSAT.Suporte;
using CentralSAT.Objetos;


namespace CentralSAT.SAT.Operacoes
{
    public class Operacoes
    {        
        /// <summary>
        /// The device channel, log, request and alert display are all reached through this object,
        /// and operations write their results into it.
        /// </summary>
        public ObGestor gestor;
        
        public enum CodOp: int
        {
            ENVIO_CUPOM = 1,
            CANCELA_CUPOM = 2,
            VERIFICA_STATUS = 3,
            CONFIGURA_REDE = 4,
            ATIVA_SAT = 5,
            ASSOCIAR_ASSINATURA = 6,
            CONSULTAR_NUMERO_SESSAO = 7,
            BLOQUEAR_SAT = 8,
            DESBLOQUEAR_SAT = 9,
            ATUALIZAR_SOFTWARE_SAT = 10,
            EXTRAIR_LOG = 11,
            TROCAR_CODIGO_ATIVACAO = 12,
            TESTE_FIM_A_FIM = 13
        }

        public Operacoes (ObGestor gestor)
        {
            this.gestor = gestor;
        }


        public virtual bool Executar()
        {
            return false;
        }

        protected virtual bool ExecutarFP(int tentativa)
        {
            return false;
        }

        protected virtual bool verificaStatus(int tentativa)
        {
            return verificaStatus(tentativa, false);
        }
        /// <summary>
        /// With somenteTeste true, a failed check neither retries nor touches the UI or the
        /// request, so only attempt 0 runs.
        /// </summary>
        protected virtual bool verificaStatus(int tentativa, bool somenteTeste)
        {
            // Device calls are made at attempts 0 to 3. For example, four failures in a row cost
            // four queries and about four seconds of sleep before this branch shows its blocking
            // dialog.
            if (tentativa >= 4)
            {
                if (!somenteTeste)
                {
                    MessageBox.Show("Falha de comunicação com o SAT, reinicie o dispositivo e tente novamente", "Falha na comunicação com o SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    gestor.log.write("Estou Tentativas no verificaStatus [TENTATIVAS: " + tentativa + "]");
                    CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_TENTE_NOVAMENTE, this.gestor);
                }
                
                return false;
            }
            
            if (gestor.fcomSAT.getConsultarSAT(Funcoes.RandomNumber()))
            {
                // Any code other than 8000 is a retryable failure. Unlike the operational check,
                // there is no case that fails at once.
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    case 8000:
                        if (!somenteTeste)
                        {
                            gestor.SetMensagemAlert("- Status [OK]", 15);
                        }                        
                        return true;                        
                    default:
                        if (!somenteTeste)
                        {
                            return execNovaTentativa(1, tentativa);
                        }                            
                        break;
                }
            }
            else
            {
                if (!somenteTeste)
                {
                    return execNovaTentativa(1, tentativa);
                }                    
            }
            return false;
        }

        protected virtual bool verificaStatusOperacional(int tentativa)
        {
            return verificaStatusOperacional(tentativa, false);
        }

        /// <summary>
        /// Two things differ from verificaStatus. Code 10001 fails at once with the configuration
        /// step and no retry. The attempt limit also logs in test mode but shows no dialog.
        /// </summary>
        protected virtual bool verificaStatusOperacional(int tentativa, bool somenteTeste)
        {
            if (tentativa >= 4)
            {
                this.gestor.log.write("Estou Tentativas no verificaStatusOperacional [TENTATIVAS: " + tentativa + "]");
                if (!somenteTeste)
                {
                    CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_TENTE_NOVAMENTE, this.gestor);
                }                    

                return false;
            }

            if (gestor.fcomSAT.getStatusOperacional(Funcoes.RandomNumber()))
            {
                switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                {
                    case 10000:
                        if (!somenteTeste)
                        {
                            gestor.SetMensagemAlert("- Operacional [OK]", 30);
                        }
                        
                        return true;

                    case 10001:
                        if (!somenteTeste)
                        {
                            defineRetornoFalha();
                            gestor.SetMensagemAlert("- Operacional [FALHOU]", 30);
                            CentralSAT.Objetos.ProximaEtapa.defineRetorno(CentralSAT.Objetos.ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                        }
                                                
                        return false;

                    default:
                        if (!somenteTeste)
                        {
                            return execNovaTentativa(2, tentativa);
                        }                            
                        break;
                }
            }
            else
            {
                if (!somenteTeste)
                {
                    return execNovaTentativa(2, tentativa);
                }                    
            }

            return false;
        }

        /// <summary>
        /// Values 1 and 2 select the two checks, and Enum_CODCFe.DEFAULT selects the overridden
        /// ExecutarFP. As a case label, DEFAULT must be a constant other than 1 and 2. Any other
        /// value returns false without retrying.
        /// </summary>
        protected virtual bool execNovaTentativa(int func, int tentativa)
        {
            this.gestor.log.write("FALHA NA [func: " + func + "] - TENTANDO NOVAMENTE [" + tentativa + "]");
            tentativa++;
            // Blocks the calling thread for one second before each retry.
            Thread.Sleep(1000);
            switch (func)
            {                
                case 1:
                    // The one-argument overloads are called, so every retry runs with somenteTeste
                    // false.
                    return verificaStatus(tentativa);
                case 2:
                    return verificaStatusOperacional(tentativa);
                case Enum_CODCFe.DEFAULT:
                    return ExecutarFP(tentativa);
                default:
                    break;                
            }
            return false;
        }

        protected virtual void defineRetornoFalha()
        {
            // Copies the last device answer held in retornoSAT, so this must run right after the
            // call whose failure is being reported.
            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao;
            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.MensagemRetornoOperacao;
            gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.CodigoMensagemSEFAZ;
            gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.MensagemSEFAZ;

            gestor.log.write("FALHA: [" + gestor.obRequisicao.CodigoRetorno + "][" + gestor.obRequisicao.MensagemRetorno + "]");
            // The dialog is modal and blocks until the operator closes it, which is before the
            // caller sets the next step.
            MessageBox.Show("Código: " + gestor.obRequisicao.CodigoRetorno + "\r\nMensagem: " + gestor.obRequisicao.MensagemRetorno + "\r\n", "Falha no Processamento da Operação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        protected virtual void defineRetornoFalhaXSD(string titulo, string codigo, string falha)
        {
            
            gestor.obRequisicao.CodigoRetorno = codigo;
            gestor.obRequisicao.MensagemRetorno = falha;
            gestor.obRequisicao.CodigoRetornoSEFAZ = codigo;
            gestor.obRequisicao.MensagemRetornoSEFAZ = "Falha na estrutura do XSD";

            gestor.log.write("FALHA: [" + gestor.obRequisicao.CodigoRetorno + "][" + gestor.obRequisicao.MensagemRetorno + "]");
            string mensagem = "Código: " + gestor.obRequisicao.CodigoRetorno + "\r\nMensagem: " + gestor.obRequisicao.MensagemRetorno + "\r\n";

            // The dialog text was already built from the validation message. Replacing the stored
            // message here leaves the request with the generic XSD text while the operator sees
            // the detail.
            gestor.obRequisicao.MensagemRetorno = "Falha na estrutura do XSD";
            MessageBox.Show(mensagem, "Falha no Processamento da Operação", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

    }
}
