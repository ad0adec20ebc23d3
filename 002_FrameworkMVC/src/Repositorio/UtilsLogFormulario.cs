/*
 * Reads SQL Server catalog metadata for a table, either its primary-key columns or all of its
 * columns, by reusing a SqlCommand that the caller provides. Both public methods pass their
 * catalog query to Consultar, which overwrites the command's text and parameters and returns the
 * first column of every row as a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Consultas ao catálogo do SQL Server usadas na gravação do log dos formulários.
    /// </summary>
    public static class UtilsLogFormulario
    {
        public static IEnumerable<string> BuscaPksTabela(SqlCommand sqlCommand, string tabela)
        {
            // Key columns come back in ORDINAL_POSITION order, so a composite key keeps its
            // declared order. A table with no primary key gives an empty list.
            return Consultar(sqlCommand, tabela,
                " select kcu.COLUMN_NAME from INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc " +
                " inner join INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu on (kcu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME and kcu.TABLE_NAME = tc.TABLE_NAME) " +
                " where tc.CONSTRAINT_TYPE = 'PRIMARY KEY' and tc.TABLE_NAME = @Tabela " +
                " order by kcu.ORDINAL_POSITION ");
        }

        public static IEnumerable<string> BuscaColunasTabela(SqlCommand sqlCommand, string tabela)
        {
            return Consultar(sqlCommand, tabela,
                " select COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Tabela order by ORDINAL_POSITION ");
        }

        private static List<string> Consultar(SqlCommand sqlCommand, string tabela, string sql)
        {
            sqlCommand.CommandText = sql;
            // The caller's previous parameters are removed, so the command can be reused for each
            // query. Its connection and transaction stay as the caller set them.
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("Tabela", tabela);

            var dt = new DataTable();
            new SqlDataAdapter { SelectCommand = sqlCommand }.Fill(dt);
            // Only column 0 is read. A DBNull value becomes an empty string through
            // Convert.ToString.
            return dt.Rows.Cast<DataRow>().Select(x => Convert.ToString(x[0])).ToList();
        }
    }
}
