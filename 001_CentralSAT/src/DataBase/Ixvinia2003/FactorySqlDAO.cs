/*
 * Gives the desktop program access to SQL Server through one SqlConnection, built from the
 * Parametros settings and kept in cn. The protected query overrides share one retry scheme. When
 * an attempt fails, it stores the message in MensagemExcecao, logs it and calls itself with the
 * counter raised. Most later attempts wait ten seconds, then close cn and replace it through
 * abrirConexao. When the counter reaches Parametros.MaxTentativasBanco, the method shows a message
 * box, sets falhou and throws. Opening a connection has its own recursive retry, and each failed
 * open asks the user whether to open the settings form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Security;
using System.Data.SqlClient;
using System.Threading;
using CentralSAT.Suporte;
using CentralSAT.Interface;

namespace CentralSAT.DataBase.Ixvinia2003
{
    public class FactorySqlDAO : FactoryDAO
    {
        /// <summary>
        /// Every query runs on this connection. The retry paths replace it, so it can become null
        /// when abrirConexao gives up.
        /// </summary>
        private SqlConnection cn;

        /// <summary>
        /// Set to true once the failure dialog has been shown. It is reset to false only when the
        /// user answers No, so it stays true after a Yes.
        /// </summary>
        private bool AguardandoOk = false;

        /// <summary>
        /// The connection is opened in the constructor, so creating this object can block through
        /// retries and show dialogs.
        /// </summary>
        public FactorySqlDAO(LogFile log) : base(log){
            cn = abrirConexao();
        }

        public SqlConnection conexao()
        {
            try
            {
                // Builds the connection string with a ten-second connect timeout and a Portuguese
                // session language. The connection is only created here, not opened.
                return new SqlConnection("Data Source=" + Parametros.EnderecoBanco + ";Initial Catalog=" + Parametros.InicialBanco + ";User ID=" + Parametros.UsuarioBanco + ";Password=" + Parametros.SenhaBanco + ";Connection Timeout=10;Language=Portuguese");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the open cycle with no attempts used.
        /// </summary>
        public SqlConnection abrirConexao()
        {
            return abrirConexao(0);
        }

        /// <summary>
        /// Each failure raises Tentativas and recurses until the limit, then returns null with
        /// falhou set. With a limit of 3, attempts 0, 1 and 2 are made, and the call with 3 returns
        /// null.
        /// </summary>
        private SqlConnection abrirConexao(int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.abrirConexao]");
                falhou = true;
                return null;
            }

            if (Tentativas > 0)
            {
                log.write("[FactoryDAO.abrirConexao] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                // Only retries wait, so the first attempt runs at once.
                Thread.Sleep(10000);
                falhou = false;
            }

            try
            {
                SqlConnection c = conexao();
                c.Open();
                falhou = false;
                Parametros.FalhaConexaoWebApi = false;
                return c;
            }
            catch (Exception ex)
            {
                // A failed open sets the shared Parametros.FalhaConexaoWebApi flag, and a
                // successful one clears it.
                Parametros.FalhaConexaoWebApi = true;
                MensagemExcecao = ex.Message;
                log.write("Falha na operacao [FactoryDAO.abrirConexao][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;

                // Every failed attempt asks the user. Yes opens the settings form through
                // TelaPrincipal.Mostra and ends the cycle with null. No goes on to the next
                // attempt.
                DialogResult dr = MessageBox.Show("Não foi possivel acessar o banco de dados\r\n\r\nDeseja verificar as configurações?", "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                this.AguardandoOk = true;
                if (dr.Equals(DialogResult.Yes))
                {
                    TelaPrincipal.Mostra(() => new FormConfiguracoes().ShowDialog());

                    return null;
                }

                this.AguardandoOk = false;
                
                // Returning the recursive result passes a later success, or the final null, back
                // to the first caller.
                return abrirConexao(Tentativas);
            }

        }

        /// <summary>
        /// Errors on close are shown to the user, not thrown.
        /// </summary>
        public override void fecharConexao()
        {
            try
            {
                cn.Close();
            }
            catch (Exception err)
            {
                MessageBox.Show("Falha no fechamento do banco de dados: " + err);
            }
        }

        protected override DataTable executeQuery(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            // When the count starts at zero and the limit is 3, the call with 3 throws after
            // attempts 0, 1 and 2 have failed.
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                this.log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery] - ESTOUROU NÚMERO DE TENTATIVAS \r\n + " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery] - "+this.MensagemExcecao);
            }

            // A retry drops the current connection and opens a new one. Errors on close are only
            // logged.
            if (Tentativas > 0)
            {
                Thread.Sleep(10000);
                this.log.write("[FactoryDAO.executeQuery] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery] - "+this.MensagemExcecao);
                }

                // abrirConexao returns null after its own attempts run out, or after the user
                // picks the settings form. The cn.State read below then throws, and that counts as
                // another failed attempt.
                cn = this.abrirConexao();
                falhou = false;
            }

            try
            {
                // The first attempt reuses cn as it is and opens it only when it is not already
                // open.
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                SqlCommand s = new SqlCommand(sql, cn);

                if (parametros != null)
                {
                    foreach (KeyValuePair<string, object> param in parametros)
                    {
                        // AddWithValue infers each SQL type from the runtime type of the value.
                        s.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                SqlDataAdapter da = new SqlDataAdapter(s);

                DataTable dt = new DataTable();
                da.Fill(dt);

                falhou = false;

                return dt;
            }
            catch (Exception err)
            {
                MensagemExcecao = err.Message;
                log.write("Falha na operacao [FactoryDAO.executeQuery][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                // Any exception, including a syntax error in sql, is retried in the same way until
                // the limit.
                return this.executeQuery(sql, parametros, Tentativas);
            }
        }

        /// <summary>
        /// Uses the same retry scheme as executeQuery, for plain SQL text with no parameters, and
        /// returns the filled table.
        /// </summary>
        protected override DataTable executeQuery1(string sql, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery1]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery1] - ESTOUROU NÚMERO DE TENTATIVAS - " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery1] - " + this.MensagemExcecao);
            }

            if (Tentativas > 0)
            {
                Thread.Sleep(10000);
                this.log.write("[FactoryDAO.executeQuery1] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery1]");
                }

                // The reopened connection replaces cn for every later call too, not only for this
                // one.
                cn = this.abrirConexao();
                falhou = false;
            }

            try
            {

                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                SqlCommand cmd = new SqlCommand(sql, cn);

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                DataTable dt = new DataTable();
                da.Fill(dt);
                falhou = false;
                return dt;
            }
            catch (Exception err)
            {
                MensagemExcecao = err.Message;
                log.write("Falha na operacao [FactoryDAO.executeQuery1][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return this.executeQuery1(sql, Tentativas);
            }
        }

        /// <summary>
        /// Runs the statement with ExecuteNonQuery and always returns null. The affected-row count
        /// is discarded.
        /// </summary>
        protected override DataTable executeQuery2(string sql, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery2]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery2] - ESTOUROU NÚMERO DE TENTATIVAS - " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery2] - " + this.MensagemExcecao);
            }

            if (Tentativas > 0)
            {
                Thread.Sleep(10000);
                this.log.write("[FactoryDAO.executeQuery2] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery2]");
                }

                cn = this.abrirConexao();
                falhou = false;
            }

            try
            {

                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                SqlCommand cmd = new SqlCommand(sql, cn);

                // When the statement fails, the next attempt sends the whole text again.
                cmd.ExecuteNonQuery();
                falhou = false;
                return null;
            }
            catch (Exception err)
            {
                this.MensagemExcecao = err.Message;
                this.log.write("Falha na operacao [FactoryDAO.executeQuery2][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return this.executeQuery2(sql, Tentativas);
            }
        }

        /// <summary>
        /// Runs an insert and returns the identity value it generated, retrying like the other
        /// methods.
        /// </summary>
        protected override int InsertReturnId(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.InsertReturnId]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.InsertReturnId] - ESTOUROU NÚMERO DE TENTATIVAS - " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.InsertReturnId] - " + this.MensagemExcecao);
            }

            if (Tentativas > 0)
            {
                Thread.Sleep(10000);
                this.log.write("[FactoryDAO.InsertReturnId] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.InsertReturnId]");
                }

                // Here falhou is cleared before the reopen, so a reopen that gives up leaves
                // falhou set by abrirConexao. The other retry paths clear it afterwards.
                falhou = false;
                cn = this.abrirConexao();

            }

            try
            {
                // SCOPE_IDENTITY returns the id generated by this batch's insert. The suffix goes on
                // a copy, so a retry starts again from the given text.
                string sqlRetorno = sql + "; SELECT CAST(SCOPE_IDENTITY() as int)";

                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                // The insert and the identity read are one transaction: when the read fails, the
                // connection is closed before the retry and the row is rolled back with it.
                SqlTransaction transacao = cn.BeginTransaction();
                SqlCommand cmd = new SqlCommand(sqlRetorno, cn, transacao);

                if (parametros != null)
                {
                    foreach (KeyValuePair<string, object> param in parametros)
                    {
                        cmd.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                // The cast to int throws when the insert produced no identity, because the scalar
                // is DBNull. That failure is retried, and the uncommitted row goes with it.
                int idInserido = (int) cmd.ExecuteScalar();
                transacao.Commit();
                falhou = false;
                // The id is returned only after the commit succeeds.
                return idInserido;
            }
            catch (Exception err)
            {
                this.MensagemExcecao = err.Message;
                log.write("Falha na operacao [FactoryDAO.InsertReturnId][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return this.InsertReturnId(sql, parametros, Tentativas);
            }
        }

        /// <summary>
        /// Runs a parameterized statement and returns the count from ExecuteNonQuery: rows affected
        /// for INSERT, UPDATE and DELETE, and -1 for other statements.
        /// </summary>
        protected override int UpdateReturnAffecteds(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.UpdateReturnAffecteds]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.UpdateReturnAffecteds] - ESTOUROU NÚMERO DE TENTATIVAS - " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.UpdateReturnAffecteds] - " + this.MensagemExcecao);
            }

            if (Tentativas > 0)
            {
                Thread.Sleep(10000);
                this.log.write("[FactoryDAO.UpdateReturnAffecteds] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.UpdateReturnAffecteds]");
                }

                cn = this.abrirConexao();
                falhou = false;
            }

            try
            {

                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                SqlCommand cmd = new SqlCommand(sql, cn);

                if (parametros != null)
                {
                    foreach (KeyValuePair<string, object> param in parametros)
                    {
                        cmd.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                int liAffected = cmd.ExecuteNonQuery();

                falhou = false;

                return liAffected;
            }
            catch (Exception err)
            {
                this.MensagemExcecao = err.Message;
                log.write("Falha na operacao [FactoryDAO.UpdateReturnAffecteds][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                // The retry reruns the whole statement with the same parameters.
                return this.UpdateReturnAffecteds(sql, parametros, Tentativas);
            }

        }

        /// <summary>
        /// Returns the first column of the first row as text, or null when there is no row. This
        /// method has no 10-second wait and no explicit open, so it relies on cn already being
        /// open.
        /// </summary>
        protected override string executeQueryComStringRetorno(string sql, int Tentativas)
        {
            // Uses the same limit and message box as the other methods before throwing.
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQueryComStringRetorno]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQueryComStringRetorno] - ESTOUROU NÚMERO DE TENTATIVAS - " + this.MensagemExcecao);
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQueryComStringRetorno] - " + this.MensagemExcecao);
            }

            if (Tentativas > 0)
            {
                this.log.write("[FactoryDAO.executeQueryComStringRetorno] EXECUTANDO NOVA TENTATIVA: " + Tentativas);

                try
                {
                    cn.Close();
                }
                catch (Exception er)
                {
                    this.log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQueryComStringRetorno]");
                }

                // abrirConexao hands back an already opened connection, which the fill below needs
                // because this method never opens cn itself.
                cn = this.abrirConexao();
            }

            try
            {
                SqlCommand cmd = new SqlCommand(sql, cn);

                SqlDataAdapter da = new SqlDataAdapter(cmd);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // ToString on a DBNull cell gives "", so a null first column returns "" while no
                // row at all returns null.
                string retorno = dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : null;
                falhou = false;
                return retorno;

            }
            catch (Exception err)
            {
                MensagemExcecao = err.Message;
                log.write("Falha na operacao [FactoryDAO.executeQueryComStringRetorno][" + err.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return this.executeQueryComStringRetorno(sql, Tentativas);
            }
        }

    }
}
