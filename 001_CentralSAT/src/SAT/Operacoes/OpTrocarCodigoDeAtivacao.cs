/*
 * Changes the SAT activation code using values read from the request XML, after the usual status
 * and operational checks. Executar runs verificaStatus, verificaStatusOperacional and then
 * ExecutarFP; any exception, including one from parsing the XML on the first attempt, becomes the
 * internal-failure step. ExecutarFP re-reads the XML and draws a new session number on every
 * attempt, and retries through execNovaTentativa while fewer than 4 attempts have been made.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;

namespace CentralSAT.SAT.Operacoes
{
    public class OpTrocarCodigoDeAtivacao : Operacoes
    {
        public OpTrocarCodigoDeAtivacao(ObGestor gestor) : base(gestor) { }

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
                gestor.log.write("FALHA Executar", e);
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_INTERNA_CONTATE_SUPORTE, gestor);
            }
            return false;
        }


        protected override bool ExecutarFP(int tentativa)
        {
            if (tentativa < 4)
            {
                // The new code, its confirmation and the option are pulled from tag pairs in
                // XmlRequisicao; the two codes are passed on as found, with no comparison between
                // them here.
                Cortes c = new Cortes(gestor.obRequisicao.XmlRequisicao);
                String CodNovo = c.ExtraiDado2("<NovoCodigo>", "</NovoCodigo>", false);
                String ConfNovoCodigo = c.ExtraiDado2("<ConfNovoCodigo>", "</ConfNovoCodigo>", false);
                // Opcao must be numeric text; non-numeric text makes Convert.ToInt32 throw before
                // the device is contacted.
                int Opcao = Convert.ToInt32(c.ExtraiDado2("<Opcao>", "</Opcao>", false));
                // Only the option is logged; both codes are written as asterisks so they do not
                // reach the log file.
                gestor.log.write("[" + Opcao + "][***][***]");
                gestor.obRequisicao.NumeroSessao = Funcoes.RandomNumber();
                if (gestor.fcomSAT.getTrocarCodigoDeAtivacao(gestor.obRequisicao.NumeroSessao, Opcao, CodNovo, ConfNovoCodigo))
                {
                    switch (Convert.ToInt32(gestor.fcomSAT.retornoSAT.CodigoRetornoOperacao))
                    {
                        // 18000 alone is success; fields 1 to 4 of the reply are copied, so the
                        // reply needs at least five fields.
                        case 18000:
                            gestor.log.write("\r\n\r\nTAMANHO DA RESPOSTA: " + gestor.fcomSAT.retornoSAT.camposResp.Length);
                            ProximaEtapa.defineRetorno(ProximaEtapa.SUCESSO_EMISSAO_CUPOM, gestor);
                            gestor.obRequisicao.CodigoRetorno = gestor.fcomSAT.retornoSAT.camposResp[1];
                            gestor.obRequisicao.MensagemRetorno = gestor.fcomSAT.retornoSAT.camposResp[2];
                            gestor.obRequisicao.CodigoRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[3];
                            gestor.obRequisicao.MensagemRetornoSEFAZ = gestor.fcomSAT.retornoSAT.camposResp[4];
                            return true;

                        // 18001 and 18002 set the configuration step and 18099 the data step, each
                        // after defineRetornoFalha; all three end with false.
                        case 18001:
                        case 18002:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_CONFIGURACAO, gestor);
                            break;

                        case 18099:
                            defineRetornoFalha();
                            ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_VERIFIQUE_DADOS, gestor);
                            break;

                        // Only 18098, or a call that returns false, leads to another attempt.
                        case 18098:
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
                gestor.log.write("Estou Tentativas no enviaCupom [TENTATIVAS: " + tentativa + "]");
                ProximaEtapa.defineRetorno(ProximaEtapa.FALHA_TENTE_NOVAMENTE, gestor);
            }
            return false;
        }

    }
}
