using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using FrameworkMVC.Models;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Classe responsável por prover os executadores de comandos sql.
    /// </summary>
    public class ExecutorBase
    {
        private ProviderSqlServer _providerSql;
        private bool _flagUtilizaTransacao;
        private string _connectionString;

        #region Propriedades

        /// <summary>
        /// Recupera o provider sql server.
        /// </summary>
        internal ProviderSqlServer ProviderSql
        {
            // The provider is created on first use and reused afterwards, so ConnectionString and
            // FlagUtilizaTransacao must be set before any call that reaches it; later changes to
            // ConnectionString do not reach an existing provider.
            get { return _providerSql ?? (_providerSql = FactoryProvider.GetProvider(FlagUtilizaTransacao, ConnectionString)); }
        }

        /// <summary>
        /// Connection String.
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Indicador se utiliza transacao de C#.
        /// </summary>
        public bool FlagUtilizaTransacao
        {
            get
            {
                return _flagUtilizaTransacao;
            }
            set
            {
                _flagUtilizaTransacao = value;
                // Keeps an already created provider in step with the flag; before creation the
                // value is only stored and passed in at creation.
                if (_providerSql != null) _providerSql.FlagUtilizaTransacao = value;
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Formata data para ser utilizada em comandos sql.
        /// </summary>
        /// <param name="data">Data a ser formatada para SQL.</param>
        /// <returns>Retorna a data formatada para utilizar nos comandos sql.</returns>
        protected string FormataDataStr(string data)
        {
            if (string.IsNullOrEmpty(data)) return "";
            var dt = Convert.ToDateTime(data);
            // Month and day are not zero-padded, so 5 March 2024 becomes "2024-3-5"; an empty or
            // null input gives "" rather than a date.
            return Convert.ToString(dt.Year) + "-" + Convert.ToString(dt.Month) + "-" + Convert.ToString(dt.Day);
        }

        public void BeginTransaction()
        {
            ProviderSql.BeginTransaction();
        }

        public void CommitTransaction()
        {
            ProviderSql.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            ProviderSql.RollbackTransaction();
        }

        public void GravarLog(Dictionary<string, object> parametros, TipoOperacaoEnum tipoOperacao, string idFormulario, string tabelaLog)
        {
            SqlCommand cmdGravarLogFronteira = ProviderSql.GetCommand();
            // The log sequence is taken even for Select or when tabelaLog is empty, before the
            // decision whether to record anything.
            int seq = MvcApplication.GravacaoLogFormulario.GetSequenciaLog(cmdGravarLogFronteira);

            // Only non-Select operations with a log table named are recorded.
            if (tipoOperacao != TipoOperacaoEnum.Select && !string.IsNullOrEmpty(tabelaLog))
            {
                SqlCommand cmd = ProviderSql.GetCommand();
                MvcApplication.GravacaoLogFormulario.SetFormularioGravacao(tabelaLog, idFormulario, cmd, tipoOperacao, parametros);
                MvcApplication.GravacaoLogFormulario.ProcessarGravarLog(seq);
            }
        }

        /// <summary>
        /// Método Executa o comando Sql monta os parametros caso eles estejam preenchindo o objeto dictionary parametros.
        /// </summary>
        /// <param name="comandoSql">Comando SQL que será execultado pelo Sql Server.</param>
        /// <param name="parametros">Parâmetros que serão utiulizados na formatação do comando Sql.</param>
        /// <returns>Retorna um DataTable com os dados obtidos na execucao do comando sql.</returns>
        public DataTable Executar(string comandoSql, Dictionary<string, object> parametros = null)
        {
            try
            {
                var retorno = new DataTable();
                var cmd = new SqlCommand();
                // A timeout of zero lets the command run with no time limit.
                cmd.CommandTimeout = 0;
                cmd.CommandText = comandoSql;
                if (parametros != null)
                {
                    foreach (KeyValuePair<string, object> parametro in parametros)
                    {
                        // Null values are sent as DBNull.Value so the parameter is passed to SQL
                        // Server as NULL.
                        if (parametro.Value == null)
                            cmd.Parameters.AddWithValue(parametro.Key, DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue(parametro.Key, parametro.Value);
                    }
                }

                cmd.Connection = ProviderSql.GetConnection();
                // Binds the command to the provider's current transaction, so it joins the open
                // transaction when one has been started.
                cmd.Transaction = ProviderSql.GetTransaction();
                var adapter = new SqlDataAdapter { SelectCommand = cmd };
                adapter.Fill(retorno);
                return retorno;
            }
            catch (Exception exception)
            {
                // Only the message is kept; the original exception type, inner exception and stack
                // trace are not carried into the ApplicationException.
                throw new ApplicationException(exception.Message);
            }

        }

        /// <summary>
        /// Método Executa o comando Sql monta os parametros caso eles estejam preenchendo o objeto dictionary parametros.
        /// Salva na coleção de DataSet.
        /// </summary>
        /// <param name="comandoSql">Comando SQL que será execultado pelo Sql Server.</param>
        /// <param name="idTabelaDataset">Id da tabela do DataSet, usado para referênciar.</param>
        /// <param name="parametros">Parâmetros que serão utilizados na formatação do comando Sql.</param>
        /// <param name="ds">Coleção DataSet.</param>
        public void ExecutarDataSet(string comandoSql, string idTabelaDataset, Dictionary<string, object> parametros, DataSet ds)
        {
            // A null or empty command leaves the DataSet unchanged and runs nothing.
            if (string.IsNullOrEmpty(comandoSql))
            {
                return;
            }
            try
            {
                var adapter = new SqlDataAdapter();
                var cmd = new SqlCommand();
                cmd.CommandTimeout = 0;
                cmd.CommandText = comandoSql;
                if (parametros != null)
                {
                    foreach (KeyValuePair<string, object> parametro in parametros)
                        cmd.Parameters.AddWithValue(parametro.Key, parametro.Value ?? DBNull.Value);
                }

                cmd.Connection = ProviderSql.GetConnection();
                cmd.Transaction = ProviderSql.GetTransaction();
                adapter.SelectCommand = cmd;

                // Results go into the table named idTabelaDataset, so callers can refer to each
                // result by that name within the same DataSet.
                adapter.Fill(ds, idTabelaDataset);
            }
            catch (Exception exception)
            {
                throw new ApplicationException(exception.Message);
            }

        }

        #endregion
    }
}
