/*
 * Keeps the per-user printer assignments in SatImpressao for users listed in fwUsuario, running
 * every statement through gestor.ExecuteQuery. AdquireUsuarios builds the user list with a
 * fixed-width description, AlteraUsuarioImpressao turns the requested operation into an insert,
 * update or delete, and AdquireSatImpressao reads the table back. Each method catches its own
 * exceptions, logs them and raises a warning through gestor instead of throwing. Callers therefore
 * receive an empty or partial list on failure. AlteraUsuarioImpressao always finishes by returning
 * the freshly read assignments.
 */
using CentralSAT.Objetos;
using BrilaNex.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using System;
using System.Collections.Generic;
using System.Data;

namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public class UsuarioImpressaoAPI : UsuarioImpressaoFactory
    {
        public UsuarioImpressaoAPI(ObGestor gestor) : base(gestor) { }

        /// <summary>
        /// Users come ordered by company id. A row whose IdEmpresa or IdUsuario cannot be
        /// converted, such as a NULL, throws inside the loop; the users added before it are still
        /// returned.
        /// </summary>
        public override List<ObUsuario> AdquireUsuarios()
        {
            List<ObUsuario> lUsuarios = new List<ObUsuario>();
            try
            {
                string query = "SELECT IdUsuario, Nome, Apelido, IdEmpresa FROM fwUsuario ORDER BY IdEmpresa";
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                DataTable resultado = gestor.ExecuteQuery(query, parametros);

                if (resultado.Rows.Count > 0)
                {
                    foreach (DataRow linha in resultado.Rows)
                    {
                        ObUsuario ob = new ObUsuario();
                        ob.IdEmpresa = Convert.ToInt32(linha["IdEmpresa"]);
                        ob.IdUsuario = Convert.ToInt32(linha["IdUsuario"]);
                        ob.Nome = Convert.ToString(linha["Nome"]);
                        ob.Apelido = Convert.ToString(linha["Apelido"]);
                        // Example: IdUsuario 7 and IdEmpresa 3 give "7-03". That is padded to 8
                        // characters, followed by a space and the nickname padded to 15. PadLeft
                        // and PadRight only widen, so longer values such as company 123 keep their
                        // full length.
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

        /// <summary>
        /// Upserts or deletes the assignment identified by user and company, then returns the whole
        /// table re-read. Note that obsi.Operacao may be changed on the caller's object.
        /// </summary>
        public override List<ObSatImpressao> AlteraUsuarioImpressao(ObSatImpressao obsi)
        {
            // Operacao: 0 - Insert; 1 - Update; 2 - Delete
            try
            {
                string query = "";
                query = "SELECT TOP 1 1 FROM SatImpressao WHERE CodUsuario=@CodUsuario AND Empresa=@Empresa";
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                parametros.Add("CodUsuario", obsi.CodUsuario);
                parametros.Add("Empresa", obsi.IdEmpresa);
                // buscando usuario na tabela, se existir, trocar a operação para update caso solicitado insert; se não existir e for delete, retornar erro
                if (gestor.ExecuteQuery(query, parametros).Rows.Count > 0)
                {
                    // An existing row turns a requested insert into an update, so repeating an
                    // insert does not create a second row for the same user and company.
                    if (obsi.Operacao == ObSatImpressao.INSERT)
                    {
                        obsi.Operacao = ObSatImpressao.UPDATE;
                    }
                }
                else
                {
                    // Deleting a missing row raises an exception that the catch below turns into a
                    // log entry and warning. An update on a missing row goes ahead and simply
                    // changes nothing.
                    if (obsi.Operacao == ObSatImpressao.DELETE)
                    {
                        throw new Exception("Não foi encontrado usuário para excluir");
                    }
                }
                // Operation values other than the three constants reach none of these branches and
                // write nothing.
                if (obsi.Operacao == ObSatImpressao.INSERT)
                {
                    //insert
                    query = "INSERT INTO SatImpressao (CodUsuario,Empresa,Impressora) VALUES (@CodUsuario, @Empresa, @Impressora)";
                    // Impressora is added only for insert and update because the delete statement
                    // has no such parameter. A null printer is stored as an empty string.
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
            // Runs even after a failure, so the caller always gets the table's current state
            // rather than an echo of the request.
            return AdquireSatImpressao();
        }

        /// <summary>
        /// The LEFT JOIN matches fwUsuario on user id alone, and an assignment without a matching
        /// user gets an empty NomeUsuario. Each row is marked UPDATE, so sending it back to
        /// AlteraUsuarioImpressao edits that row.
        /// </summary>
        public override List<ObSatImpressao> AdquireSatImpressao()
        {
            List<ObSatImpressao> lSatImpressao = new List<ObSatImpressao>();
            try
            {
                string query = "";
                query = "SELECT CodUsuario, si.Empresa, Impressora, usr.Apelido FROM SatImpressao as si LEFT JOIN fwUsuario usr ON usr.IdUsuario = si.CodUsuario";
                Dictionary<string, object> parametros = new Dictionary<string, object>();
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
