/*
 * Defines the database access layer the rest of the program uses. A factory picks the MSSQL or the
 * Firebird implementation from a type code. Public overloads pass a null parameter set and a
 * starting attempt count of 0 to the protected abstract methods. Implementations retry a failed
 * operation by calling themselves with a higher count, so callers never pass a count. The log is
 * shared with the subclass, and the public falhou flag tells callers whether the last operation
 * ran out of attempts.
 */
using CentralSAT.Suporte;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace CentralSAT.DataBase.Ixvinia2003
{
    public abstract class FactoryDAO
    {
        public string codigoInserido;
        protected LogFile log;
        /// <summary>
        /// Set by the implementation when an operation runs out of attempts and cleared again on
        /// success, so it reflects only the most recent call.
        /// </summary>
        public bool falhou;
        protected string MensagemExcecao;

        public FactoryDAO(LogFile log)
        {
            falhou = false;
            this.log = log;
        }

        /// <summary>
        /// Any type code other than the MSSQL value, including an unknown one, yields the Firebird
        /// implementation.
        /// </summary>
        public static FactoryDAO getInstancia(int tipo, LogFile log)
        {
            if (tipo == (int)DataBaseEnum.TipoBancoDados.MSSQL)
            {
                return new FactorySqlDAO(log);
            }
            else
            {
                return new FactoryFireDAO(log);
            }
        }

        public DataTable executeQuery(string sql)
        {
            return executeQuery(sql, null);
        }

        public DataTable executeQuery(string sql, Dictionary<string, object> parametros)
        {
            return executeQuery(sql, parametros, 0);
        }

        public DataTable executeQuery1(string sql)
        {
            return executeQuery1(sql, 0);
        }

        public DataTable executeQuery2(string sql)
        {
            return executeQuery2(sql, 0);
        }

        public int InsertReturnId(string sql)
        {
            return InsertReturnId(sql, null);
        }

        public int InsertReturnId(string sql, Dictionary<string, object> parametros)
        {
            return InsertReturnId(sql, parametros, 0);
        }

        public int UpdateReturnAffecteds(string sql)
        {
            return UpdateReturnAffecteds(sql, null);
        }

        public int UpdateReturnAffecteds(string sql, Dictionary<string, object> parametros)
        {
            return UpdateReturnAffecteds(sql, parametros, 0);
        }

        public string executeQueryComStringRetorno(string sql)
        {
            return executeQueryComStringRetorno(sql, 0);
        }

        /// <summary>
        /// Tentativas counts the attempts already made; the public overloads start it at 0, and the
        /// Firebird implementation stops once it reaches Parametros.MaxTentativasBanco.
        /// </summary>
        protected abstract DataTable executeQuery(string sql, Dictionary<string, object> parametros, int Tentativas);
        protected abstract DataTable executeQuery1(string sql, int Tentativas);
        protected abstract DataTable executeQuery2(string sql, int Tentativas);
        protected abstract int InsertReturnId(string sql, Dictionary<string, object> parametros, int Tentativas);
        protected abstract int UpdateReturnAffecteds(string sql, Dictionary<string, object> parametros, int Tentativas);
        protected abstract string executeQueryComStringRetorno(string sql, int Tentativas);
        public abstract void fecharConexao();
    }
}
