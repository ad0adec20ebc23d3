/*
 * Builds SQL Server connections and commands and, when the transaction flag is on, keeps one
 * shared connection and ReadCommitted transaction alive between calls. The Connection and
 * Transaction properties store that pair in the current HTTP session when there is one, so every
 * provider used in that session shares it. The calls are meant to run in order: BeginTransaction
 * opens the connection and starts the transaction, GetCommand attaches both to each command, and
 * CommitTransaction or RollbackTransaction ends the transaction and clears the stored pair. With
 * the flag off, each GetConnection call returns a new, unopened connection, and commands carry no
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Web.SessionState;

namespace FrameworkMVC.Repositorio
{
    public class ProviderSqlServer
    {
        #region Atributos
        private string _ConnectionString;
        // Outside a web request the connection and transaction are kept on the provider itself.
        private SqlConnection _Connection;
        private SqlTransaction _Transaction;
        #endregion

        #region Propriedades
        /// <summary>
        /// Maps placeholder tokens to T-SQL text; the constructor fills it and ParseCommandText
        /// applies it, and because it is public and settable, callers can add or replace entries.
        /// </summary>
        public Dictionary<string, string> KeyWord { get; set; }
        /// <summary>
        /// When false, nothing is stored: GetConnection builds a new connection each call,
        /// GetTransaction returns null, and begin, commit and rollback do nothing.
        /// </summary>
        public bool FlagUtilizaTransacao { get; set; }

        private string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        private SqlTransaction Transaction
        {
            get
            {
                // A request can run without session state, so both the request and its session are
                // checked before falling back to the instance field.
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // The 'as' cast turns a missing entry, or one of another type, into null
                    // instead of throwing.
                    SqlTransaction transacao = HttpContext.Current.Session["SqlTransaction"] as SqlTransaction;
                    return transacao; 
                }
                else
                    return _Transaction;
            }
            set
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // Kept in session state, the transaction is visible to every ProviderSqlServer
                    // in the same user session, not just to this instance.
                    HttpContext.Current.Session["SqlTransaction"] = value;
                }
                else
                    _Transaction = value;
            }
        }

        private SqlConnection Connection
        {
            get
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // Yields null when nothing is stored.
                    SqlConnection conexao = HttpContext.Current.Session["ConnectionTransaction"] as SqlConnection;
                    return conexao;
                }
                else
                    return _Connection;
            }
            set
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["ConnectionTransaction"] = value;
                }
                else
                    _Connection = value;
            }
        }
        #endregion

        #region Construtores
        public ProviderSqlServer(bool flagUtilizaTransacao, string connectionString)
        {
            KeyWord = new Dictionary<string, string>();
            FlagUtilizaTransacao = flagUtilizaTransacao; ConnectionString = connectionString;
            // Dictionary.Add throws on a duplicate key, so each token can appear only once; for
            // example, "select #Top# 5 *" is parsed to "select Top 5 *".
            KeyWord.Add("#Top#", "Top"); KeyWord.Add("#DateTime#", "DateTime"); KeyWord.Add("#isNull#", "isNull");
            KeyWord.Add("#SubString#", "SubString"); KeyWord.Add("#Round#", "Round"); KeyWord.Add("#Exec#", "Exec");
            KeyWord.Add("#Replicate#", "Replicate"); KeyWord.Add("#Len#", "Len"); KeyWord.Add("#GetDate()#", "GetDate()");
            KeyWord.Add("#Char#", "Char"); KeyWord.Add("#+#", "+"); KeyWord.Add("#PatIndex#", "PatIndex"); KeyWord.Add("#Replace#", "Replace");
            KeyWord.Add("#IsNumeric#", "IsNumeric"); KeyWord.Add("#Right#", "Right"); KeyWord.Add("#Left#", "Left");
        }
        #endregion

        #region Funções Utilitarias
        public SqlConnection GetConnection()
        {
            // The shared connection is created once and reused until commit or rollback clears it;
            // only BeginTransaction opens it.
            if(FlagUtilizaTransacao)
            {
                if (Connection == null)
                {
                    Connection = new SqlConnection(ConnectionString);

                }
                return Connection;
            }
            else
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// The connection has no connection string, so the caller must set ConnectionString before
        /// opening it.
        /// </summary>
        public SqlConnection GetNewConnection()
        {
            return new SqlConnection();
        }

        public void BeginTransaction()
        {
            if (FlagUtilizaTransacao)
            {
                if (Connection == null)
                {
                    Connection = new SqlConnection(ConnectionString);
                }
                // SqlConnection.Open throws if the connection is already open, so a second
                // BeginTransaction before a commit or rollback fails here.
                Connection.Open();
                Transaction = Connection.BeginTransaction(IsolationLevel.ReadCommitted);
            }
        }

        public void CommitTransaction()
        {
            if (FlagUtilizaTransacao)
            {
                // With no active transaction, because none was begun or it was already ended, the
                // call does nothing, so a second commit does nothing.
                if (Transaction != null)
                {
                    // The stored transaction is cleared here, so later commands no longer join it.
                    Transaction.Commit();
                    Transaction = null;
                    // Closing and nulling the stored connection makes the next GetConnection or
                    // BeginTransaction create a fresh one.
                    Connection.Close();
                    Connection.Dispose();
                    Connection = null;
                }
            }
        }

        public void RollbackTransaction()
        {
            if (FlagUtilizaTransacao)
            {
                if (Transaction != null)
                {
                    // Same cleanup as CommitTransaction, so a rolled-back provider can start a new
                    // transaction afterwards.
                    Transaction.Rollback();
                    Transaction = null;
                    Connection.Close();
                    Connection.Dispose();
                    Connection = null;
                }
            }
        }

        public SqlCommand GetCommand()
        {
            // With the flag on, the command joins the shared open connection and its transaction;
            // otherwise it gets a new unopened connection and a null transaction, and a
            // CommandTimeout of 0 removes the time limit.
            return new SqlCommand
            {
                Connection = GetConnection(),
                Transaction = GetTransaction(),
                CommandTimeout = 0
            };
        }

        public SqlDataAdapter GetDataAdapter()
        {
            return new SqlDataAdapter();
        }

        public SqlParameter GetParameter()
        {
            return new SqlParameter();
        }

        public string ParseCommandText(string commandText)
        {
            foreach (var item in KeyWord)
            {
                // Each token is replaced everywhere in the text, and tokens missing from KeyWord
                // stay as they are; for example, "#isNull#(a,0) #+# b" becomes "isNull(a,0) + b".
                commandText = commandText.Replace(item.Key, item.Value);
            }
            return commandText;
        }

        public string AlterParameterNameCommandText(string oldParameterName, string newParameterName, string commandText)
        {
            // This is a plain substring replace, so replacing "@id" also changes "@idEmpresa".
            commandText = commandText.Replace(oldParameterName, newParameterName);
            return commandText;
        }

        public SqlTransaction GetTransaction()
        {
            if(FlagUtilizaTransacao)
                return Transaction;
            return null;
        }
        #endregion
    }
}
