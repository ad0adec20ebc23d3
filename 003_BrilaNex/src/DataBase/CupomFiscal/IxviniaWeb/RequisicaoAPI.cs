/*
 * Writes a successful SAT emission back to the web database and reads the document's processing
 * type. ExecutaProcedureSucesso loads TipoNotaCupom into obnf.TipoProcessamento, the value
 * AtualizaDadosNotaFiscalSucesso branches on when deciding whether to touch fiNotaFiscal. Both
 * methods log and warn on failure and then rethrow, and both use the gestor passed as an argument.
 */
using CentralSAT.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using System;
using System.Collections.Generic;

namespace BrilaNex.DataBase.CupomFiscal.IxviniaWeb
{
    public class RequisicaoAPI : RequisicaoFactory
    {
        public RequisicaoAPI(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Type 2 updates fiNotaFiscal and type 1 skips it; both report success. Any other type
        /// leaves the result false but still runs the fiCupomFiscal update below.
        /// </summary>
        public override bool AtualizaDadosNotaFiscalSucesso(ObRequisicao obr, ObNotaFiscal obnf, ObGestor gestor)
        {
            bool sucesso = false;

            try
            {
                string query = "";
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                if (obnf.TipoProcessamento == 2)
                {
                    //ATUALIZA NOTA FISCAL SOMENTE QUANDO ESTIVER MARCADA PARA PROCESSAMENTO - NFCe + CF
                    query = "UPDATE fiNotaFiscal SET NFeCampoChave=@CampoChaveSat, NFeChaveAcesso=@ChaveAcessoSat, Especie='SAT', Modelo=@Modelo, NFeStatusNota=@StatusNota, NumeroDocumento=@NumeroDocumento WHERE IdEmpresa=@IdEmpresa AND IdNotaFiscal=@CodControle";
                    parametros.Add("CampoChaveSat", obr.CampoChaveNFe);
                    // Replace removes every "CFe" in the key, not only a leading one: "CFe123" is
                    // stored as "123".
                    parametros.Add("ChaveAcessoSat", obr.ChaveAcessoNFe.Replace("CFe", ""));
                    parametros.Add("IdEmpresa", obnf.IdEmpresa);
                    parametros.Add("CodControle", obnf.CodControle);
                    parametros.Add("Modelo", "59");
                    parametros.Add("StatusNota", "4");
                    parametros.Add("NumeroDocumento", obr.nCFe);
                    gestor.log.write("QUERY ATUALIZACAO: " + query);
                    gestor.ExecuteQuery(query, parametros);
                    // The second query adds CodControle and Modelo again, and Dictionary.Add
                    // throws on a duplicate key. The dictionary must therefore be emptied here.
                    // Branch 1 adds nothing, so it needs no clear.
                    parametros.Clear();
                    sucesso = true;
                }
                else if(obnf.TipoProcessamento == 1)
                {
                    gestor.log.write("PROCESSAMENTO Nota Fiscal + Cupom Fiscal - NAO ATUALIZA TABELA fiNotaFiscal");
                    sucesso = true;
                }
                
                // This update runs for every processing type and sets the emission time with the
                // database's GETDATE(), not the client clock.
                query = "UPDATE fiCupomFiscal SET NumCupom=@NumCupom, NumEquipamento=@NumEquipamento, DataHoraEmissao=GETDATE(), StatusImpCupom=1, Modelo=@Modelo, Especie='SAT', ChaveAcesso=@ChaveAcesso,  CampoChave=@CampoChave, Mensagem=@Mensagem WHERE IdNotaFiscal=@CodControle";
                parametros.Add("NumCupom", obr.nCFe);
                parametros.Add("NumEquipamento", obr.nserieSAT);
                parametros.Add("CodControle", obnf.CodControle);
                parametros.Add("CampoChave", obr.CampoChaveNFe);
                parametros.Add("ChaveAcesso", obr.ChaveAcessoNFe.Replace("CFe", ""));
                parametros.Add("Modelo", "59");
                parametros.Add("Mensagem", "Cupom Fiscal emitido através do SAT");
                gestor.log.write("QUERY ATUALIZACAO 2: " + query);
                gestor.ExecuteQuery(query, parametros);
            }
            catch (Exception e)
            {
                gestor.log.write("[AtualizaDadosNotaFiscalSucesso] FALHA-EXCECAO: ", e);
                gestor.DisparaWarning("[AtualizaDadosNotaFiscalSucesso] FALHA CodControle[" + obnf.CodControle + "] - Mensagem: " + e.Message);
                throw e;
            }
            return sucesso;
        }

        /// <summary>
        /// Returns false and leaves obnf.TipoProcessamento unchanged when no fiNotaFiscal row
        /// matches the company and id.
        /// </summary>
        public override bool ExecutaProcedureSucesso(ObNotaFiscal obnf, ObRequisicao obr, ObGestor gestor)
        {
            bool sucesso = false;
            try
            {
                string query = "";
                query = "Select TipoNotaCupom FROM fiNotaFiscal WHERE IdEmpresa=@IdEmpresa AND IdNotaFiscal=@IdNotaFiscal";
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("IdEmpresa", obnf.IdEmpresa);
                parametros.Add("IdNotaFiscal", obnf.CodControle);
                System.Data.DataTable resultado = gestor.ExecuteQuery(query, parametros);
                if (resultado.Rows.Count > 0)
                {
                    // A NULL TipoNotaCupom makes Convert.ToInt32 throw; the exception is logged,
                    // warned and rethrown.
                    obnf.TipoProcessamento = Convert.ToInt32(resultado.Rows[0]["TipoNotaCupom"]);
                    sucesso = true;
                }
            }
            catch (Exception e)
            {
                gestor.log.write("[ExecutaProcedureSucesso] FALHA-EXCECAO: ", e);
                gestor.DisparaWarning("[ExecutaProcedureSucesso] FALHA Controle[" + obnf.CodControle + "] - Mensagem: " + e.Message);
                throw e;
            }
            return sucesso;
        }
    }
}
