/*
 * Records a successfully issued SAT receipt on its invoice row and runs the AtualizarCupomFiscal
 * procedure for it. RequisicaoDAO extends RequisicaoFactory and overrides two of its methods. Both
 * methods read receipt data from an ObRequisicao and the row's identity from an ObNotaFiscal, then
 * log through gestor.log and raise warnings through gestor.DisparaWarning. The update reports
 * success only when exactly one row changes. The procedure call reports success whenever the
 * command does not throw. In both methods any exception is logged, raised as a warning and
 * rethrown, so a caller gets true, false or an exception.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.Objetos.CupomFiscal;
using System;
using System.Collections.Generic;
        
namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    /// <summary>
    /// Records a successful SAT issue in the IXVINIA database: stamps the invoice row, then runs the
    /// AtualizarCupomFiscal procedure.
    /// </summary>
    public class RequisicaoDAO : RequisicaoFactory
    {
        public RequisicaoDAO(ObGestor gestor) : base(gestor)
        { 
        }

        /// <summary>
        /// Returns true only when the UPDATE changes exactly one row. If it changes zero rows or
        /// several, every bound value is logged and a warning is raised, but the method just
        /// returns false and does not throw.
        /// </summary>
        public override bool AtualizaDadosNotaFiscalSucesso(ObRequisicao obr, ObNotaFiscal obnf, ObGestor gestor)
        {
            Boolean retorno = false;
            try
            {
                // Only rows with the given company, TipoControle 2 and the given CodControle
                // match. Especie is written as the literal SAT instead of through a parameter.
                String updateCommand = "UPDATE NotasFiscais SET StatusImpCupom=@StatusImpCupom, CampoChaveSat=@CampoChaveSat, ChaveAcessoSat=@ChaveAcessoSat, Especie='SAT', Numcupom=@NumCupom, Modelo=@Modelo, NumEquipamentoCF=@NumEquipamentoCF WHERE Empresa=@IdEmpresa AND TipoControle=2 AND CodControle=@CodControle";

                Dictionary<String, Object> parametros = new Dictionary<String, Object>();
                parametros.Add("StatusImpCupom", "1"); 
                parametros.Add("CampoChaveSat", obr.CampoChaveNFe);
                // Every occurrence of "CFe" is removed from the access key, so "CFe123" is stored
                // as "123". The failure logs below apply the same replacement so they show the
                // exact value that was bound.
                parametros.Add("ChaveAcessoSat", obr.ChaveAcessoNFe.Replace("CFe", ""));
                parametros.Add("IdEmpresa", obnf.IdEmpresa);
                parametros.Add("CodControle", obnf.CodControle);
                parametros.Add("NumCupom", obr.nCFe);
                parametros.Add("Modelo", "59");
                parametros.Add("NumEquipamentoCF", obr.nserieSAT);

                gestor.log.write("QUERY ATUALIZACAO: " + updateCommand);
                // The affected-row count returned here is the only sign of success. Zero matches
                // and multiple matches both return normally without an exception.
                var retAlterarTable = gestor.gerDB.UpdateReturnAffecteds(updateCommand, parametros);
                if (retAlterarTable == 1)
                {
                    gestor.log.write("[AtualizaDadosNotaFiscalSucesso] UPDATE REALIZADO COM SUCESSO");
                    retorno = true;
                }
                else if (retAlterarTable < 1)
                {
                    gestor.log.write("[AtualizaDadosNotaFiscalSucesso] FALHA NA REALIZACAO DO UPDATE - NAO ATUALIZOU NADA");
                    gestor.log.write("==> StatusImpCupom: 1");
                    gestor.log.write("==> CampoChaveNFe: " + obr.CampoChaveNFe);
                    gestor.log.write("==> ChaveAcessoNFe: " + obr.ChaveAcessoNFe.Replace("CFe", ""));
                    gestor.log.write("==> IdEmpresa: " + obnf.IdEmpresa);
                    gestor.log.write("==> CodControle: " + obnf.CodControle);
                    gestor.log.write("==> NumCupom: " + obr.nCFe);
                    gestor.log.write("==> Modelo: 59");
                    gestor.log.write("==> NumEquipamentoCF: " + obr.nserieSAT);

                    // This is a warning and not an exception, because the message reports the
                    // emission itself as already successful.
                    gestor.DisparaWarning("Emissão realizada com sucesso, porem não foi possivel atualizar o controle[" + obnf.CodControle + "] no IXVINIA");
                }
                else
                {
                    gestor.log.write("[AtualizaDadosNotaFiscalSucesso] FALHA NA REALIZACAO DO UPDATE - ATUALIZOU MAIS QUE UM ITEM");
                    gestor.log.write("==> StatusImpCupom: 1");
                    gestor.log.write("==> CampoChaveNFe: " + obr.CampoChaveNFe);
                    gestor.log.write("==> ChaveAcessoNFe: " + obr.ChaveAcessoNFe.Replace("CFe", ""));
                    gestor.log.write("==> IdEmpresa: " + obnf.IdEmpresa);
                    gestor.log.write("==> CodControle: " + obnf.CodControle);
                    gestor.log.write("==> NumCupom: " + obr.nCFe);
                    gestor.log.write("==> Modelo: 59");
                    gestor.log.write("==> NumEquipamentoCF: " + obr.nserieSAT);

                    gestor.DisparaWarning("Emissão realizada com sucesso, porem houve mais de um registro atualizado para o controle[" + obnf.CodControle + "] no IXVINIA");
                }
            }
            catch (Exception exc)
            {
                gestor.log.write("[AtualizaDadosNotaFiscalSucesso] FALHA-EXCECAO: ", exc);
                gestor.DisparaWarning("[AtualizaDadosNotaFiscalSucesso] FALHA CodControle[" + obnf.CodControle + "] - Mensagem: " + exc.Message);
                // The exception is rethrown after logging, so the return below is reached only
                // when nothing threw.
                throw exc;
            }
            return retorno;
        }

        public override bool ExecutaProcedureSucesso(ObNotaFiscal obnf, ObRequisicao obr, ObGestor gestor)
        {
            Boolean retorno = false;
            try
            {
                // Parametros.TipoBanco picks the call syntax. MSSQL gets "exec" and every other
                // database type gets "execute procedure".
                string cmdExec = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "exec" : "execute procedure"); 

                gestor.log.write("NUMERO SERIE: " + obr.nserieSAT);
                gestor.log.write("QUERY ATUALIZACAO PROC: " + cmdExec + " AtualizarCupomFiscal " + obnf.IdEmpresa + ", " + obnf.TipoControle + ", " + obnf.CodControle + ", '" + EscapaTexto(obr.nCFe) + "', '" + EscapaTexto(obr.nserieSAT) + "'");
                // Company, control type and control code are passed unquoted, while the receipt
                // number and SAT serial are passed quoted and escaped by EscapaTexto. The command
                // text is built the same way as the logged text above. Success only means
                // executeQuery2 did not throw.
                gestor.gerDB.executeQuery2(cmdExec + " AtualizarCupomFiscal " + obnf.IdEmpresa + ", " + obnf.TipoControle + ", " + obnf.CodControle + ", '" + EscapaTexto(obr.nCFe) + "', '" + EscapaTexto(obr.nserieSAT) + "'");
                retorno = true;
            }
            catch (Exception exc)
            {
                gestor.log.write("[ExecutaProcedureSucesso] FALHA-EXCECAO: ", exc);
                gestor.DisparaWarning("[ExecutaProcedureSucesso] FALHA Controle[" + obnf.CodControle + "] - Mensagem: " + exc.Message);
                throw exc;
            }
            return retorno;
        }

        /// <summary>
        /// Converts any value to text, with null becoming an empty string, and doubles each single
        /// quote so the value fits inside a quoted SQL literal; for example a'b becomes a''b.
        /// </summary>
        private static string EscapaTexto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }
    }
}
