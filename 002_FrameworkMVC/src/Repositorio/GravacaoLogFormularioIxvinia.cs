/*
 * Writes an audit trail of a form save into user-log tables, either in the current database or in
 * a log database named in ConfiguracaoBancoLog. ProcessarGravarLog reads the table's primary keys
 * and columns and checks the schema version. It then builds a '#'-separated "campo=valor" text and
 * writes a header row (only from version 3.3 on), a LogUsuario row, and one LogUsuarioChaves row
 * per key. Inserts log only key values; other operations log keys plus the stored value of each
 * column whose new value differs. Every step reuses one SqlCommand, replacing its text and
 * clearing its parameters, so the calls must run one after another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using FrameworkMVC.Models;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Fills the user-log tables for one save, using SqlCommand, TabelaLog, TipoOperacao,
    /// ParametrosGravacao and IdFormulario taken from the base class.
    /// </summary>
    public class GravacaoLogFormularioIxvinia : GravacaoLogFormulario
    {
        // Indica se a versao do IxviNia eh maior ou igual a 3.3
        private bool _versaoSuperior33;

        /// <summary>
        /// Reads the top row of Versao, ordered by Versao then SubVersao descending, and returns
        /// true for 3.3 or later. If Versao is empty, both variables stay NULL, and Convert.ToInt32
        /// throws on the resulting DBNull.
        /// </summary>
        private static bool GetVersaoIxvinia(SqlCommand sqlCommand)
        {
            StringBuilder sqlText = new StringBuilder();
            sqlText.Clear();
            sqlText.AppendLine(" Declare @Versao int ");
            sqlText.AppendLine(" Declare @SubVersao int ");
            sqlText.AppendLine(" Select top 1 @Versao = Versao, @SubVersao = SubVersao from Versao ");
            sqlText.AppendLine(" order by Versao desc, SubVersao desc ");
            sqlText.AppendLine(" Select @Versao, @SubVersao");
            sqlCommand.CommandText = sqlText.ToString();
            DataTable dtV = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dtV);
            int versao = Convert.ToInt32(dtV.Rows[0][0]);
            int subVersao = Convert.ToInt32(dtV.Rows[0][1]);

            // Worked cases: 4.0 gives true through versao > 3; 3.5 gives true; 3.2 and 2.9 give
            // false.
            var result = versao > 3 || (versao >= 3 && subVersao >= 3);

            return result;
        }

        /// <summary>
        /// Returns the Base column of the first ConfiguracaoBancoLog row, or "" when the table has
        /// no rows. Every insert method treats "" as "use the tables of the current database" and
        /// any other value as a "Base.dbo." prefix.
        /// </summary>
        private static string GetBaseBancoLog(SqlCommand sqlCommand)
        {
            StringBuilder sqlText = new StringBuilder();

            sqlText.Clear();
            sqlText.AppendLine(" select Base from ConfiguracaoBancoLog ");

            sqlCommand.CommandText = sqlText.ToString();
            DataTable dt = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dt);

            if (dt.Rows.Count > 0)
                return Convert.ToString(dt.Rows[0][0]);
            else
                return "";
        }

        /// <summary>
        /// Builds the log text for one save and writes the header, main and key rows, all under the
        /// given sequence number.
        /// </summary>
        public override void ProcessarGravarLog(int seqLog)
        {
            var listaChaves = UtilsLogFormulario.BuscaPksTabela(SqlCommand, TabelaLog);
            var listaColunas = UtilsLogFormulario.BuscaColunasTabela(SqlCommand, TabelaLog);
            var chavesUtilizadas = new Dictionary<string, string>();
            // Re-read on every call because InsereLogUsuario uses this field to decide whether
            // NomeClienteRede goes into the main row. If InsereLogUsuario is called without this
            // method, the field keeps its last value, which is false by default.
            _versaoSuperior33 = GetVersaoIxvinia(SqlCommand);

            #region Insercao de dados
            if (TipoOperacao == TipoOperacaoEnum.Insert)
            {
                string txtLogInsert = "";
                string strID;

                // For keys Id=5 and Empresa=1 the text becomes "Id=5#Empresa=1". Each key is also
                // kept in chavesUtilizadas for LogUsuarioChaves.
                foreach (var item in listaChaves)
                {
                    strID = item;

                    if (txtLogInsert == "")
                        txtLogInsert = strID + "=" + Convert.ToString(ParametrosGravacao[strID]);
                    else
                        txtLogInsert = txtLogInsert + "#" + strID + "=" + Convert.ToString(ParametrosGravacao[strID]);

                    chavesUtilizadas.Add(strID, Convert.ToString(ParametrosGravacao[strID]));
                }

                // A table without primary keys leaves the text empty, so nothing at all is logged
                // for an insert.
                if (txtLogInsert != "")
                {
                    // The order matters: the header comes first, then the main row, whose
                    // SequenciaAux is passed on so the key rows point to it.
                    var base_log = GetBaseBancoLog(SqlCommand);
                    if (_versaoSuperior33)
                        InsereCabecalhoLog(seqLog, SqlCommand, base_log);
                    var seqInserida = InsereLogUsuario(TipoOperacao, txtLogInsert, TabelaLog, SqlCommand, seqLog, base_log);
                    InsereChavesLog(TabelaLog, SqlCommand, seqLog, chavesUtilizadas, base_log, seqInserida);
                }
            }
            #endregion
            #region Alteracao de dados
            else
            {
                #region Montagem da query para buscar os valores alterados
                // Parameters are cleared because the shared command still carries those of an
                // earlier statement.
                SqlCommand.CommandText = string.Format("SELECT * FROM {0} ", TabelaLog);
                SqlCommand.Parameters.Clear();

                var strCondicao = "";
                var txtLogUpdate = "";

                foreach (var item in listaChaves)
                {
                    string strPk = item;

                    // Keys absent from ParametrosGravacao are left out of both the WHERE clause
                    // and the log text. If none is present, the query has no filter and row 0 is
                    // whatever row the table returns first.
                    if (ParametrosGravacao.ContainsKey(strPk))
                    {
                        if (txtLogUpdate == "")
                            txtLogUpdate = strPk + "=" + Convert.ToString(ParametrosGravacao[strPk]);
                        else
                            txtLogUpdate += "#" + strPk + "=" + Convert.ToString(ParametrosGravacao[strPk]);

                        if (strCondicao == "")
                            strCondicao = " Where " + strPk + " = @" + strPk;
                        else
                            strCondicao += " And " + strPk + " = @" + strPk;

                        SqlCommand.Parameters.AddWithValue(strPk, ParametrosGravacao[strPk]);
                        chavesUtilizadas.Add(strPk, Convert.ToString(ParametrosGravacao[strPk]));
                    }
                }
                SqlCommand.CommandText = SqlCommand.CommandText + strCondicao;
                #endregion

                // Opened here so the connection stays open for the inserts that follow. Fill would
                // close again a connection that it had opened itself.
                if (SqlCommand.Connection.State == ConnectionState.Closed)
                    SqlCommand.Connection.Open();

                DataTable dtLog = new DataTable();
                new SqlDataAdapter { SelectCommand = SqlCommand }.Fill(dtLog);
                // If no row matches the keys, nothing is logged for this save.
                if (dtLog.Rows.Count > 0)
                {
                    foreach (var item in listaColunas)
                    {
                        if (ParametrosGravacao.ContainsKey(item))
                        {
                            var valorNovo = string.Empty;

                            // The text "null", in any case, counts as an empty value. A stored
                            // NULL also converts to "", so NULL against "NULL" records no change.
                            if (Convert.ToString(ParametrosGravacao[item]).ToLower() != "null")
                                valorNovo = Convert.ToString(ParametrosGravacao[item]);

                            // The old, stored value is recorded, not the new one. With stored Nome
                            // "Ana" and new "Beto", "Nome=Ana" is appended. A save that changes no
                            // column still logs the key text.
                            if (Convert.ToString(dtLog.Rows[0][item]) != valorNovo)
                            {
                                if (txtLogUpdate == "")
                                    txtLogUpdate = item + "=" + Convert.ToString(dtLog.Rows[0][item]);
                                else
                                    txtLogUpdate += "#" + item + "=" + Convert.ToString(dtLog.Rows[0][item]);
                            }
                        }
                    }

                    var base_log = GetBaseBancoLog(SqlCommand);
                    if (_versaoSuperior33)
                        InsereCabecalhoLog(seqLog, SqlCommand, base_log);
                    var seqInserida = InsereLogUsuario(TipoOperacao, txtLogUpdate, TabelaLog, SqlCommand, seqLog, base_log);
                    InsereChavesLog(TabelaLog, SqlCommand, seqLog, chavesUtilizadas, base_log, seqInserida);
                }
            }
            #endregion
        }

        /// <summary>
        /// Writes one header row for seqLog. DataMovimento comes from the server's getdate(), and
        /// DataExe is the file creation time of the executing assembly. StatusTransacao is fixed at
        /// 1.
        /// </summary>
        public override void InsereCabecalhoLog(object seqLog, SqlCommand sqlCommand, string baseLog)
        {
            var strSql = new StringBuilder();

            strSql.Clear();

            // With a non-empty baseLog the row goes to that database's dbo schema; otherwise it
            // goes to the current database.
            if (!string.IsNullOrEmpty(baseLog))
                strSql.AppendLine(" Insert into " + baseLog + ".dbo.LogUsuarioCabecalho ");
            else
                strSql.AppendLine(" Insert into LogUsuarioCabecalho ");

            strSql.AppendLine(" (Empresa, NumSequencia, DataMovimento, NomeClienteRede, ");
            strSql.AppendLine(" EnderecoIp, DataExe, NomeExe, PathExe, StatusTransacao, TransacaoEmpresas) ");
            strSql.AppendLine(" Values ");
            strSql.AppendLine(" (@Empresa, @NumSequencia, getdate(), @NomeClienteRede, ");
            strSql.AppendLine(" @EnderecoIp, @DataExe, @NomeExe, @PathExe, @StatusTransacao, @TransacaoEmpresas) ");

            sqlCommand.CommandText = strSql.ToString();

            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("Empresa", Code.ConfigurationApplication.EmpresaAtual.IdEmpresa);
            sqlCommand.Parameters.AddWithValue("NumSequencia", seqLog);
            sqlCommand.Parameters.AddWithValue("NomeClienteRede", Environment.MachineName);
            sqlCommand.Parameters.AddWithValue("EnderecoIp", GetIp());
            sqlCommand.Parameters.AddWithValue("DataExe", File.GetCreationTime(Assembly.GetExecutingAssembly().Location));

            // Cut to 30 characters: a 35-character assembly name is stored as its first 30.
            sqlCommand.Parameters.AddWithValue("NomeExe",
                Assembly.GetExecutingAssembly().GetName().Name.Length > 30 ?
                    Assembly.GetExecutingAssembly().GetName().Name.Substring(0, 30) :
                    Assembly.GetExecutingAssembly().GetName().Name);

            sqlCommand.Parameters.AddWithValue("PathExe", GetPath());
            sqlCommand.Parameters.AddWithValue("StatusTransacao", 1);
            sqlCommand.Parameters.AddWithValue("TransacaoEmpresas", string.Empty);

            if (sqlCommand.Connection.State == ConnectionState.Closed)
                sqlCommand.Connection.Open();

            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts one row per entry of chavesUtilizadas, all sharing seqLog and seqInserida so
        /// they tie back to a single LogUsuario row. An empty dictionary inserts nothing.
        /// </summary>
        public override void InsereChavesLog(string strTabela, SqlCommand sqlCommand, int seqLog, Dictionary<string, string> chavesUtilizadas, string baseLog, int seqInserida)
        {
            var strSql = new StringBuilder();

            // Text and parameters are rebuilt on each pass because the same command runs once per
            // key.
            foreach (KeyValuePair<string, string> chaveAtual in chavesUtilizadas)
            {
                strSql.Clear();

                if (!string.IsNullOrEmpty(baseLog))
                    strSql.AppendLine(" Insert Into  " + baseLog + ".dbo.LogUsuarioChaves (NumSequencia, SequenciaAux, Tabela, Campo, Valor, StatusTransacao, TransacaoEmpresas) ");
                else
                    strSql.AppendLine(" Insert Into LogUsuarioChaves (NumSequencia, SequenciaAux, Tabela, Campo, Valor, StatusTransacao, TransacaoEmpresas) ");

                strSql.AppendLine(" Values (@NumSequencia, @SequenciaAux, @Tabela, @Campo, @Valor, @StatusTransacao, @TransacaoEmpresas) ");

                sqlCommand.CommandText = strSql.ToString();

                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.AddWithValue("NumSequencia", seqLog);
                sqlCommand.Parameters.AddWithValue("SequenciaAux", seqInserida);
                sqlCommand.Parameters.AddWithValue("Tabela", strTabela);
                sqlCommand.Parameters.AddWithValue("Campo", chaveAtual.Key);
                sqlCommand.Parameters.AddWithValue("Valor", chaveAtual.Value);
                sqlCommand.Parameters.AddWithValue("StatusTransacao", 1);
                sqlCommand.Parameters.AddWithValue("TransacaoEmpresas", string.Empty);

                if (sqlCommand.Connection.State == ConnectionState.Closed)
                    sqlCommand.Connection.Open();

                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Computes SequenciaAux as the count of LogUsuario rows already holding this NumSequencia
        /// plus one, then inserts the main row with it. Two existing rows give 3. The count and the
        /// insert are separate statements on the shared command.
        /// </summary>
        public override int InsereLogUsuario(TipoOperacaoEnum iTipoLog, string txtLogInsert, string strTabela, SqlCommand sqlCommand, int seqLog, string baseLog)
        {
            if (!string.IsNullOrEmpty(baseLog))
                sqlCommand.CommandText = "select (count(*) + 1) Sequencia from " + baseLog + ".dbo.LogUsuario where NumSequencia = @NumSequencia";
            else
                sqlCommand.CommandText = "select (count(*) + 1) Sequencia from LogUsuario where NumSequencia = @NumSequencia";

            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("NumSequencia", seqLog);

            DataTable dt = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dt);
            // The direct int cast holds because count(*) + 1 comes back as a SQL int.
            int seqInserida = (int) dt.Rows[0][0];

            var strSql = new StringBuilder();
            strSql.Clear();

            if (!string.IsNullOrEmpty(baseLog))
                strSql.AppendLine(" Insert Into " + baseLog + ".dbo.LogUsuario ");
            else
                strSql.AppendLine(" Insert Into LogUsuario ");

            strSql.AppendLine(" (NumSequencia, FlagPrincipal, Tabela, Empresa, TipoLog, ");
            strSql.AppendLine(" CodUsuario, DataMovimento, Programa, Observacao, Campos, SequenciaAux,");

            // Below 3.3 the machine name is stored in LogUsuario. From 3.3 on it goes into the
            // header instead, so this column, its value at 266 and its parameter at 290 must stay
            // in step.
            if (!_versaoSuperior33)
                strSql.AppendLine(" NomeClienteRede, ");
            
            strSql.AppendLine(" StatusTransacao, TransacaoEmpresas) ");
            strSql.AppendLine(" Values ");
            strSql.AppendLine(" (@NumSequencia, @FlagPrincipal, @Tabela, @Empresa, @TipoLog, ");
            strSql.AppendLine(" @CodUsuario, getdate(), @Programa, @Observacao, @Campos, @SequenciaAux, ");
            
            if (!_versaoSuperior33)
                strSql.AppendLine(" @NomeClienteRede, ");

            strSql.AppendLine(" @StatusTransacao, @TransacaoEmpresas) ");

            sqlCommand.CommandText = strSql.ToString();

            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("NumSequencia", seqLog);
            sqlCommand.Parameters.AddWithValue("FlagPrincipal", 0);
            sqlCommand.Parameters.AddWithValue("Tabela", strTabela);
            sqlCommand.Parameters.AddWithValue("Empresa", Code.ConfigurationApplication.EmpresaAtual.IdEmpresa);
            // The enum is passed as a boxed value; AddWithValue infers the SQL type from its
            // underlying integer type.
            sqlCommand.Parameters.AddWithValue("TipoLog", iTipoLog);
            sqlCommand.Parameters.AddWithValue("CodUsuario", Code.ConfigurationApplication.UsuarioAtual.IdUsuario);
            
            // Cut to 30 characters, in the same way as NomeExe in the header.
            sqlCommand.Parameters.AddWithValue("Programa",
                Convert.ToString(IdFormulario).Length > 30 ?
                    Convert.ToString(IdFormulario).Substring(0, 30) :
                    Convert.ToString(IdFormulario));
            
            sqlCommand.Parameters.AddWithValue("Observacao", string.Empty);
            sqlCommand.Parameters.AddWithValue("Campos", txtLogInsert);
            sqlCommand.Parameters.AddWithValue("SequenciaAux", seqInserida);

            if (!_versaoSuperior33)
                sqlCommand.Parameters.AddWithValue("NomeClienteRede", Environment.MachineName);
            
            sqlCommand.Parameters.AddWithValue("StatusTransacao", 1);
            sqlCommand.Parameters.AddWithValue("TransacaoEmpresas", string.Empty);

            if (sqlCommand.Connection.State == ConnectionState.Closed)
                sqlCommand.Connection.Open();

            sqlCommand.ExecuteNonQuery();

            // Returned so InsereChavesLog can store it as SequenciaAux on every key row of this
            // save.
            return seqInserida;
        } 
    }
}
