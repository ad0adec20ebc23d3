/*
 * Database version of the user-to-printer mapping in SatImpressao, using the Usuarios table for
 * names. AdquireUsuarios lists users behind a blank first entry, and AlteraUsuarioImpressao
 * upserts or deletes one assignment before returning AdquireSatImpressao's fresh read. The
 * existence check adapts its row-limit keyword to the configured database type. Exceptions are
 * logged and turned into gestor warnings instead of propagating, so failures show up as empty or
 * shorter lists.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using BrilaNex.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using System;
using System.Data;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class UsuarioImpressaoDAO : UsuarioImpressaoFactory
    {
        public UsuarioImpressaoDAO(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Users come ordered by Codigo. A NULL Empresa or Codigo makes Convert.ToInt32 throw
        /// inside the loop; the list keeps the entries added so far and a warning is raised.
        /// </summary>
        public override System.Collections.Generic.List<ObUsuario> AdquireUsuarios()
        {
            System.Collections.Generic.List<ObUsuario> lUsuarios = new System.Collections.Generic.List<ObUsuario>();
            try
            {
                string query = "SELECT Codigo, Empresa, Nome, Apelido FROM Usuarios ORDER BY Codigo";
                System.Collections.Generic.Dictionary<string, object> parametros = new System.Collections.Generic.Dictionary<string, object>();
                DataTable resultado = gestor.ExecuteQuery(query, parametros);
                // The blank ObUsuario always occupies index 0 once the query succeeds, even with
                // zero rows. If the query itself throws, the list returned is empty.
                lUsuarios.Add(new ObUsuario());
                if (resultado.Rows.Count > 0)
                {
                    foreach (DataRow linha in resultado.Rows)
                    {
                        ObUsuario ob = new ObUsuario();
                        ob.IdEmpresa = Convert.ToInt32(linha["Empresa"]);
                        ob.IdUsuario = Convert.ToInt32(linha["Codigo"]);
                        ob.Nome = Convert.ToString(linha["Nome"]);
                        ob.Apelido = Convert.ToString(linha["Apelido"]);
                        // Example: Codigo 12 and Empresa 5 give "12-05". That is padded to 8
                        // characters, followed by a space and the nickname padded to 15. A NULL
                        // Apelido converts to an empty string, so the padding still applies.
                        ob.Descricao = ob.IdUsuario + "-" + Convert.ToString(ob.IdEmpresa).PadLeft(2, '0');
                        ob.Descricao = ob.Descricao.PadRight(8) + " " + ob.Apelido.PadRight(15);
                        lUsuarios.Add(ob);
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[AdquireUsuarios] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AdquireUsuarios] FALHA - Mensagem: " + ex.Message);
            }
            return lUsuarios;
        }

        public override System.Collections.Generic.List<ObSatImpressao> AlteraUsuarioImpressao(ObSatImpressao obsi)
        {
            // Operacao: 0 - Insert; 1 - Update; 2 - Delete
            try
            {
                string query = "";
                // MSSQL produces "SELECT TOP 1 1 ...". Any other configured type produces "SELECT
                // FIRST 1 1 ...". The check only needs to know whether a row exists.
                string top = (Parametros.TipoBanco == (int)DataBaseEnum.TipoBancoDados.MSSQL ? "TOP" : "FIRST");
                query = "SELECT " + top + " 1 1 FROM SatImpressao WHERE CodUsuario=@CodUsuario AND Empresa=@Empresa";
                System.Collections.Generic.Dictionary<string, object> parametros = new System.Collections.Generic.Dictionary<string, object>();
                parametros.Add("CodUsuario", obsi.CodUsuario);
                parametros.Add("Empresa", obsi.IdEmpresa);
                // buscando usuario na tabela, se existir, trocar a operação para update caso solicitado insert; se não existir e for delete, retornar erro
                if (gestor.ExecuteQuery(query, parametros).Rows.Count > 0)
                {
                    // The caller's obsi is modified: an insert for an existing user and company
                    // becomes an update, which keeps one row per pair.
                    if (obsi.Operacao == ObSatImpressao.INSERT)
                    {
                        obsi.Operacao = ObSatImpressao.UPDATE;
                    }
                }
                else
                {
                    // The thrown exception only reaches the catch below, which logs it and warns.
                    // The method still returns the current table.
                    if (obsi.Operacao == ObSatImpressao.DELETE)
                    {
                        throw new Exception("Não foi encontrado usuário para excluir");
                    }
                }
                // An update on a missing pair changes no rows, and an Operacao outside the three
                // constants writes nothing.
                if (obsi.Operacao == ObSatImpressao.INSERT)
                {
                    //insert
                    query = "INSERT INTO SatImpressao (CodUsuario,Empresa,Impressora) VALUES (@CodUsuario, @Empresa, @Impressora)";
                    // The delete branch does not need Impressora, so it is added only here and in
                    // the update branch. A null printer becomes an empty string.
                    parametros.Add("Impressora", obsi.Impressora ?? "");
                    gestor.ExecuteQuery(query, parametros);
                }
                else if (obsi.Operacao == ObSatImpressao.UPDATE)
                {
                    //update
                    query = "UPDATE SatImpressao SET CodUsuario = @CodUsuario , Empresa = @Empresa , Impressora = @Impressora  WHERE CodUsuario = @CodUsuario AND Empresa = @Empresa";
                    parametros.Add("Impressora", obsi.Impressora ?? "");
                    gestor.ExecuteQuery(query, parametros);
                }
                else if (obsi.Operacao == ObSatImpressao.DELETE)
                {
                    // delete
                    query = "DELETE FROM SatImpressao  WHERE CodUsuario = @CodUsuario AND Empresa = @Empresa";
                    gestor.ExecuteQuery(query, parametros);
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[AlteraUsuarioImpressao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AlteraUsuarioImpressao] FALHA - Mensagem: " + ex.Message);
            }
            // Always re-reads the table, including after a failure, so the returned list reflects
            // the database rather than the request.
            return AdquireSatImpressao();
        }

        public override System.Collections.Generic.List<ObSatImpressao> AdquireSatImpressao()
        {
            System.Collections.Generic.List<ObSatImpressao> lSatImpressao = new System.Collections.Generic.List<ObSatImpressao>();
            try
            {
                string query = "";
                // Unlike a join on the code alone, this matches the user on both code and company,
                // so a nickname appears only when the same user exists in that company; otherwise
                // NomeUsuario is empty.
                query = "SELECT CodUsuario, si.Empresa, Impressora, usr.Apelido FROM SatImpressao as si LEFT JOIN USUARIOS usr ON usr.Codigo = si.CodUsuario AND usr.Empresa = si.Empresa";
                System.Collections.Generic.Dictionary<string, object> parametros = new System.Collections.Generic.Dictionary<string, object>();
                DataTable resultado = gestor.ExecuteQuery(query, parametros);
                if (resultado.Rows.Count > 0)
                {
                    foreach (DataRow linha in resultado.Rows)
                    {
                        ObSatImpressao ob = new ObSatImpressao();
                        ob.CodUsuario = Convert.ToInt32(linha["CodUsuario"]);
                        ob.IdEmpresa = Convert.ToInt32(linha["Empresa"]);
                        ob.Impressora = Convert.ToString(linha["Impressora"]);
                        ob.NomeUsuario = Convert.ToString(linha["Apelido"]);
                        // Marking rows as UPDATE lets a row edited by the caller go back through
                        // AlteraUsuarioImpressao as an update of the same user and company.
                        ob.Operacao = ObSatImpressao.UPDATE;
                        lSatImpressao.Add(ob);
                    }
                }
            }
            catch (Exception ex)
            {
                gestor.log.write("[AdquireSatImpressao] FALHA-EXCECAO: ", ex);
                gestor.DisparaWarning("[AdquireSatImpressao] FALHA - Mensagem: " + ex.Message);
            }
            return lSatImpressao;
        }
    }
}
