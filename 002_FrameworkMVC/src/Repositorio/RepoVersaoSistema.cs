/*
 * Reads the newest version triple (Versao, SubVersao, Patch) from two version tables through one
 * ExecutorConsultaSimples built from the connection string. Both methods run the same Top 1 query
 * ordered by all three columns descending and map the first row into a VersaoSistema, using 0 for
 * nulls and for an empty result. They differ only in the table read, fwVersao versus tbVersao.
 */
using System;
using System.Data;
using System.Text;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Repositorio
{
    public class RepoVersaoSistema
    {
        ExecutorConsultaSimples executor;

        public RepoVersaoSistema(string connectionString)
        {
            executor = new ExecutorConsultaSimples(connectionString, false);
        }

        public VersaoSistema GetVersaoAtual()
        {
            var versaoSistema = new VersaoSistema();
           
            var sql = new StringBuilder();
            sql.AppendLine("Select Top 1 ");
            sql.AppendLine(" Versao, SubVersao, Patch");
            sql.AppendLine(" From fwVersao");
            // Ordering by all three columns compares versions column by column: of rows 2.5.9 and
            // 3.0.0 the query returns 3.0.0, and among 3.1.x rows the highest patch wins.
            sql.AppendLine(" Order By Versao desc, SubVersao desc, Patch desc");

            DataTable dt = executor.Executar(sql.ToString(), null);

            // A null table or zero rows gives 0.0.0, so the caller still receives a VersaoSistema
            // object.
            if (dt != null && dt.Rows.Count > 0)
            {
                // Each column is checked for DBNull on its own, so a row holding 4, NULL, 2 maps
                // to 4.0.2.
                versaoSistema.Versao = dt.Rows[0]["Versao"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["Versao"]) : 0;
                versaoSistema.SubVersao = dt.Rows[0]["SubVersao"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["SubVersao"]) : 0;
                versaoSistema.Patch = dt.Rows[0]["Patch"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["Patch"]) : 0;
            }
            else
            {
                versaoSistema.Versao = 0;
                versaoSistema.SubVersao = 0;
                versaoSistema.Patch = 0;
            }

            return versaoSistema;
        }

        public VersaoSistema GetVersaoAtualBancoCliente()
        {
            var versaoSistema = new VersaoSistema();

            var sql = new StringBuilder();
            sql.AppendLine("Select Top 1");
            sql.AppendLine(" Versao, SubVersao, Patch");
            sql.AppendLine(" From tbVersao");
            sql.AppendLine(" Order by Versao desc, SubVersao desc, Patch desc");

            DataTable dt = executor.Executar(sql.ToString(), null);

            if (dt != null && dt.Rows.Count > 0)
            {
                versaoSistema.Versao = dt.Rows[0]["Versao"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["Versao"]) : 0;
                versaoSistema.SubVersao = dt.Rows[0]["SubVersao"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["SubVersao"]) : 0;
                versaoSistema.Patch = dt.Rows[0]["Patch"] != System.DBNull.Value ? Convert.ToInt32(dt.Rows[0]["Patch"]) : 0;
            }
            else
            {
                versaoSistema.Versao = 0;
                versaoSistema.SubVersao = 0;
                versaoSistema.Patch = 0;
            }

            return versaoSistema;
        }
    }
}
