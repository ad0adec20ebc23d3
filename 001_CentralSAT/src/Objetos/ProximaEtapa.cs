/*
 * Maps next-step codes to fixed messages and writes the code, message and a status into the
 * gestor's request. Codes starting with "S" mean success and codes starting with "F" mean failure.
 * defineRetorno derives the status from that first letter and, for success, from the request's
 * Operacao. It then looks the code up in the table from GetHash, falling back to F999 for codes it
 * doesn't know.
 */
using System;
using System.Collections;


namespace CentralSAT.Objetos
{
    public class ProximaEtapa
    {
        // SUCESSO
        public static readonly String SUCESSO_EMISSAO_CUPOM = "S000";
        // FALHA
        public static readonly String FALHA_TENTE_NOVAMENTE = "F000";  //STATUS 3
        public static readonly String FALHA_VERIFIQUE_DADOS = "F001";  //STATUS 3
        public static readonly String FALHA_VERIFIQUE_CONFIGURACAO = "F002"; //STATUS 3
        public static readonly String FALHA_CUPOM_GRANDE = "F003"; //STATUS 3
        public static readonly String FALHA_CUPOM_EXPIRADO_CANCELAMENTO = "F004"; //STATUS 3
        public static readonly String FALHA_AQUISICAO_DADOS_NOTA = "F005"; //STATUS 3

        // INTERNO SISTEMA
        public static readonly String FALHA_INTERNA_CONTATE_SUPORTE = "F999"; //STATUS 3

        /// <summary>
        /// A new table is built on each call. Its keys are the code strings above, and the values
        /// are the messages shown to the caller.
        /// </summary>
        private static Hashtable GetHash()
        {
            return new Hashtable()            
            {                
                {SUCESSO_EMISSAO_CUPOM, "CUPOM EMITIDO - NÃO EXISTE PRÓXIMO PASSO" },
                {FALHA_TENTE_NOVAMENTE, "ESTOURO NO NÚMERO DE TENTATIVAS - TENTE NOVAMENTE"},
                {FALHA_VERIFIQUE_DADOS, "FALHA NOS DADOS DE ENVIO - VERIFIQUE OS DADOS"},
                {FALHA_VERIFIQUE_CONFIGURACAO, "FALHA NOS DADOS DE CONFIGURAÇÃO - VERIFIQUE CONFIGURAÇÔES E ATIVAÇÃO" },
                {FALHA_CUPOM_GRANDE, "FALHA DE CUPOM MUITO GRANDE - DIVIDA EM DOIS OU MAIS ARQUIVOS"},    
                {FALHA_CUPOM_EXPIRADO_CANCELAMENTO, "FALHA NO CANCELAMENTO, CUPOM EMITIDO A MAIS DE 30 MINUTOS" },    
                {FALHA_AQUISICAO_DADOS_NOTA, "FALHA NA AQUISICAO DOS DADOS DA NOTA, VERIFIQUE E TENTE NOVAMENTE" },
                {FALHA_INTERNA_CONTATE_SUPORTE, "FALHA INTERNA DO SISTEMA - CONTACTE O SUPORTE"}
            };
        }

        public static void defineRetorno(String codigo, ObGestor gestor)
        {
            try
            {
                Hashtable table = GetHash();

                // "0" remains when the code starts with neither letter, for example "X1".
                String status = "0";

                // REGRA DE ACORDO COM O INTERESSE DO PDV
                if (codigo.StartsWith("S"))
                {
                    // For example, "S000" with Operacao "1" gives status "4". Any other Operacao,
                    // including null, gives "2".
                    if (gestor.obRequisicao.Operacao == "1")
                    {
                        status = "4";
                    }
                    else
                    {
                        status = "2";
                    }
                }
                else if (codigo.StartsWith("F"))
                {
                    // Every F code gives "3", which matches the STATUS 3 notes on the constants.
                    status = "3";
                }

                if (table.ContainsKey(codigo))
                {
                    gestor.obRequisicao.CodigoProximaEtapa = codigo;
                    gestor.obRequisicao.MensagemProximaEtapa = (string)table[codigo];
                    gestor.obRequisicao.Status = status;
                }
                else
                {
                    // An unknown code such as "F123" still keeps the status taken from its prefix
                    // ("3" here), but it is reported as F999 with the support message.
                    gestor.obRequisicao.CodigoProximaEtapa = FALHA_INTERNA_CONTATE_SUPORTE;
                    gestor.obRequisicao.MensagemProximaEtapa = "FALHA INTERNA DO SISTEMA - CONTACTE O SUPORTE";
                    gestor.obRequisicao.Status = status;
                }
            }
            catch (Exception ex)
            {
                // A null codigo makes StartsWith throw and ends up here. "-1" is set only on this
                // path.
                gestor.log.write("FALHA ObRetorno", ex);
                gestor.obRequisicao.CodigoProximaEtapa = FALHA_INTERNA_CONTATE_SUPORTE;
                gestor.obRequisicao.MensagemProximaEtapa = "FALHA INTERNA DO SISTEMA - CONTACTE O SUPORTE";
                gestor.obRequisicao.Status = "-1";
            }
        }                
    }
}
