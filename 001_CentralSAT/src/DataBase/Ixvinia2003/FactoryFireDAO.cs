/*
 * Runs SQL against a Firebird server over one connection, which is opened in the constructor and
 * kept in cn for the object's lifetime. On attempt 0 each operation uses cn as it is. On a later
 * attempt, most operations wait 10 seconds, close cn and reopen it through abrirConexao before
 * running again. Any exception is logged, and the method calls itself with the attempt count
 * raised by one. When the count reaches Parametros.MaxTentativasBanco, the query methods log, show
 * a message box, set falhou and throw, so a retry chain ends in an exception rather than a default
 * value.
 */
using CentralSAT.Suporte;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CentralSAT.DataBase.Ixvinia2003
{
    public class FactoryFireDAO : FactoryDAO
    {

        /// <summary>
        /// Shared by all operations and replaced on each retry; it is null if the constructor's
        /// open ran out of attempts.
        /// </summary>
        private FbConnection cn;

        public FactoryFireDAO(LogFile log)
            : base(log)
        {
            // If every open fails, abrirConexao returns null and sets falhou, so construction
            // still succeeds with cn null.
            cn = abrirConexao();
        }

        /// <summary>
        /// Builds a new, unopened connection from the Parametros settings on each call. Pooling is
        /// off, so each Open makes a new server connection; port 3050 and dialect 3 are fixed.
        /// </summary>
        public FbConnection conexao()
        {
            return new FbConnection("User=" + Parametros.UsuarioBanco + ";" +
                                        "Password=" + Parametros.SenhaBanco + ";" +
                                        " Database=" + Parametros.InicialBanco + ";" +
                                        "DataSource=" + Parametros.EnderecoBanco + ";" +
                                        "Port = 3050; " +
                                        "Dialect = 3; " +
                                        "Charset = NONE; Role =; " +
                                        "Connection lifetime = 60; Pooling = false;" +
                                        "MinPoolSize = 0; MaxPoolSize = 50; Packet Size = 8192; ServerType = 0; ");
        }

        public FbConnection abrirConexao()
        {
            return abrirConexao(0);
        }

        /// <summary>
        /// Opens a fresh connection and retries after 10-second pauses; unlike the query methods it
        /// returns null instead of throwing when attempts run out. For example, with a maximum of
        /// 3, failures at attempts 0, 1 and 2 lead to the call with 3, which logs and returns null
        /// after about 20 seconds of waiting.
        /// </summary>
        private FbConnection abrirConexao(int Tentativas)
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
                System.Threading.Thread.Sleep(10000);
                falhou = false;
            }

            try
            {
                FbConnection cn = conexao();
                cn.Open();
                falhou = false;
                return cn;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.abrirConexao][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return abrirConexao(Tentativas);
            }
        }

        public override void fecharConexao()
        {
            try
            {
                // Clears the provider's pools before closing cn; a failure here is only shown in a
                // message box, not rethrown.
                FbConnection.ClearAllPools();
                cn.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Falha no fechamento do banco de dados: " + ex);
            }
        }

        /// <summary>
        /// Fills a DataTable from a query whose named parameters come from the dictionary, one
        /// AddWithValue per entry, with each key used as the parameter name.
        /// </summary>
        protected override System.Data.DataTable executeQuery(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery]");
            }

            if (Tentativas > 0)
            {
                System.Threading.Thread.Sleep(10000);
                log.write("[FactoryDAO.executeQuery] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    // The old connection is closed first; an error here is logged and ignored so
                    // that the reopen still happens.
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery]");
                }
                // abrirConexao starts its own count at 0, so each retry here can itself make up to
                // MaxTentativasBanco open attempts. If it returns null, reading cn.State below
                // throws, and that counts as one more failed attempt.
                cn = abrirConexao();
                falhou = false;
            }

            try
            {
                // Reopens cn if it was closed, for example by fecharConexao, before the command is
                // built.
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                FbCommand command = new FbCommand(sql, cn);

                if (parametros != null)
                {
                    foreach (var parametro in parametros)
                    {
                        command.Parameters.AddWithValue(parametro.Key, parametro.Value);
                    }
                }

                FbDataAdapter da = new FbDataAdapter(command);
                DataTable ret = new DataTable();

                da.Fill(ret);
                falhou = false;
                return ret;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.executeQuery][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                // The same sql and parameters are retried unchanged. Nothing tells a connection
                // error from an error in the SQL itself, so the latter is also retried until the
                // count reaches the maximum.
                return executeQuery(sql, parametros, Tentativas);
            }
        }

        /// <summary>
        /// Same steps as executeQuery, but without parameters; its failure log also records the SQL
        /// text.
        /// </summary>
        protected override System.Data.DataTable executeQuery1(string sql, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery1]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery1] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery1]");
            }

            if (Tentativas > 0)
            {
                System.Threading.Thread.Sleep(10000);
                log.write("[FactoryDAO.executeQuery1] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery1]");
                }
                cn = abrirConexao();
                falhou = false;
            }

            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                FbDataAdapter da = new FbDataAdapter(new FbCommand(sql, cn));
                DataTable ret = new DataTable();

                da.Fill(ret);
                falhou = false;
                return ret;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.executeQuery1][" + ex.Message + "][" + sql + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return executeQuery1(sql, Tentativas);
            }
        }

        /// <summary>
        /// Runs a statement with ExecuteNonQuery and always returns null; the DataTable return type
        /// carries no data here.
        /// </summary>
        protected override System.Data.DataTable executeQuery2(string sql, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQuery2]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQuery2] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQuery2]");
            }

            if (Tentativas > 0)
            {
                System.Threading.Thread.Sleep(10000);
                log.write("[FactoryDAO.executeQuery2] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQuery2]");
                }
                cn = abrirConexao();
                falhou = false;
            }

            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                FbCommand command = new FbCommand(sql, cn);
                command.ExecuteNonQuery();
                falhou = false;
                return null;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.executeQuery2][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return executeQuery2(sql, Tentativas);
            }
        }

        /// <summary>
        /// Runs an INSERT with Firebird's RETURNING clause and returns the new key. The key column
        /// is chosen by a case-sensitive text match: sql containing "SatTransacoes" returns
        /// Identificador, and anything else returns id. For example, "INSERT INTO Produtos (...)
        /// VALUES (...)" is run as "... returning id".
        /// </summary>
        protected override int InsertReturnId(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.InsertReturnId]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.InsertReturnId] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.InsertReturnId]");
            }

            if (Tentativas > 0)
            {
                System.Threading.Thread.Sleep(10000);
                log.write("[FactoryDAO.InsertReturnId] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.InsertReturnId]");
                }
                // Here falhou is cleared before reopening, so a reopen that runs out of attempts
                // leaves it set; the other methods clear it after reopening.
                falhou = false;
                cn = abrirConexao();
            }

            try
            {
                string colIdName = "id";
                if (sql.Contains("SatTransacoes"))
                {
                    colIdName = " Identificador";
                }
                // The RETURNING clause goes on a copy, so a retry starts again from the given text.
                string sqlRetorno = sql + " returning " + colIdName;
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                FbCommand command = new FbCommand(sqlRetorno, cn);

                if (parametros != null)
                {
                    foreach (var parametro in parametros)
                    {
                        command.Parameters.AddWithValue(parametro.Key, parametro.Value);
                    }
                }

                // The output parameter is named after the key column. The result is read from
                // ExecuteScalar, which must return a 32-bit integer, or the cast throws and the
                // attempt counts as failed.
                FbParameter paramId = command.Parameters.Add(colIdName, FbDbType.Integer);
                paramId.Direction = ParameterDirection.Output;
                int retorno = (int)command.ExecuteScalar();
                falhou = false;
                return retorno;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.InsertReturnId][" + ex.Message + "][" + sql + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return InsertReturnId(sql, parametros, Tentativas);
            }
        }

        /// <summary>
        /// Runs an UPDATE or another non-query with parameters and returns the affected row count
        /// that ExecuteNonQuery reports.
        /// </summary>
        protected override int UpdateReturnAffecteds(string sql, Dictionary<string, object> parametros, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.UpdateReturnAffecteds]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.UpdateReturnAffecteds] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.UpdateReturnAffecteds]");
            }

            if (Tentativas > 0)
            {
                System.Threading.Thread.Sleep(10000);
                log.write("[FactoryDAO.UpdateReturnAffecteds] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.UpdateReturnAffecteds]");
                }
                cn = abrirConexao();
                falhou = false;
            }

            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                FbCommand command = new FbCommand(sql, cn);

                if (parametros != null)
                {
                    foreach (var parametro in parametros)
                    {
                        command.Parameters.AddWithValue(parametro.Key, parametro.Value);
                    }
                }

                int retorno = command.ExecuteNonQuery();
                falhou = false;
                return retorno;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.UpdateReturnAffecteds][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return UpdateReturnAffecteds(sql, parametros, Tentativas);
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. Unlike the other methods, its retry
        /// path neither waits nor checks cn.State. It relies on Fill, which opens a closed
        /// connection for the call and closes it again.
        /// </summary>
        protected override string executeQueryComStringRetorno(string sql, int Tentativas)
        {
            if (Tentativas >= Parametros.MaxTentativasBanco)
            {
                log.write("Estourou o numero de tentativas [FactoryDAO.executeQueryComStringRetorno]: " + sql);
                MessageBox.Show("Problemas de conexão com o banco [FactoryDAO.executeQueryComStringRetorno] - ESTOUROU NÚMERO DE TENTATIVAS");
                falhou = true;
                throw new Exception("Estourou número de tentativas de acesso ao banco de dados [FactoryDAO.executeQueryComStringRetorno]");
            }

            if (Tentativas > 0)
            {
                log.write("[FactoryDAO.executeQueryComStringRetorno] EXECUTANDO NOVA TENTATIVA: " + Tentativas);
                try
                {
                    cn.Close();
                }
                catch (Exception ex)
                {
                    log.write("Falha ao tentar fechar conexao[FactoryDAO.executeQueryComStringRetorno]");
                }
                cn = abrirConexao();
            }

            try
            {
                FbDataAdapter da = new FbDataAdapter(new FbCommand(sql, cn));
                DataTable ret = new DataTable();

                da.Fill(ret);
                // An empty result gives null.
                string value = ret.Rows.Count > 0 ? ret.Rows[0][0].ToString() : null;

                // A DBNull in the first cell becomes an empty string through ToString, not null.
                falhou = false;
                return value;
            }
            catch (Exception ex)
            {
                log.write("Falha na operacao [FactoryDAO.executeQueryComStringRetorno][" + ex.Message + "] - TENTANDO NOVAMENTE");
                Tentativas++;
                return executeQueryComStringRetorno(sql, Tentativas);
            }
        }
    }
}
