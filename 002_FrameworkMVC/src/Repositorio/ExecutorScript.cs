using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FrameworkMVC.Repositorio
{
    /// <summary>
    /// Executa um arquivo de script SQL de atualização, lote a lote (lotes separados por linhas "GO"),
    /// numa única transação.
    /// </summary>
    public class ExecutorScript
    {
        private readonly string _connectionString;
        private readonly string _arquivo;

        public ExecutorScript(string connectionString, string arquivo)
        {
            _connectionString = connectionString;
            _arquivo = arquivo;
        }

        public void Executar()
        {
            var lotes = GetLotes(File.ReadAllText(_arquivo, Encoding.UTF8));

            using (var conexao = new SqlConnection(_connectionString))
            {
                conexao.Open();
                using (var transacao = conexao.BeginTransaction())
                {
                    foreach (var lote in lotes)
                    {
                        using (var cmd = new SqlCommand(lote, conexao, transacao) { CommandTimeout = 0 })
                            cmd.ExecuteNonQuery();
                    }
                    transacao.Commit();
                }
            }
        }

        private static List<string> GetLotes(string script)
        {
            var lotes = new List<string>();
            foreach (var lote in Regex.Split(script, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(lote))
                    lotes.Add(lote);
            }
            return lotes;
        }
    }
}
