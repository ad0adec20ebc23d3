// Stand-in for the dot-matrix report builder (dllReportBuilder.dll): runs the report's commands on the database the caller
// names and writes them as a text page of qtdColunas columns: the report and layout, then each command's table (its column
// names, its rows, the number of rows). The connection values come encoded by the IxviNiaSenhas stand-in (CodificaString).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ReportBuilder
{
    public static class Construtor
    {
        // CodificaString of the IxviNiaSenhas stand-in: four hex digits per UTF-16 unit (a text that is not hex is taken as it is)
        static string Texto(string codificado)
        {
            if (string.IsNullOrEmpty(codificado) || codificado.Length % 4 != 0 || !codificado.All(Uri.IsHexDigit)) return codificado;
            var sb = new StringBuilder();
            for (int i = 0; i < codificado.Length / 4; i++)
                sb.Append((char)int.Parse(codificado.Substring(4 * i, 4), NumberStyles.HexNumber));
            return sb.ToString();
        }

        static string Valor(object v)
        {
            if (v == null || v == DBNull.Value) return "";
            if (v is DateTime) return ((DateTime)v).ToString(((DateTime)v).TimeOfDay == TimeSpan.Zero ? "d" : "g", CultureInfo.CurrentCulture);
            var f = v as IFormattable;
            return f != null ? f.ToString(v is decimal || v is double || v is float ? "n2" : null, CultureInfo.CurrentCulture) : v.ToString();
        }

        public static string Imprimir(string server, string database, string usuario, string senha, string idRelatorio, string idLayout,
            string pastaTemp, string[] sqls, string[] nomes, string[] ligacoes, int qtdLinhas, int qtdColunas)
        {
            var conexao = new SqlConnectionStringBuilder
            {
                DataSource = Texto(server), InitialCatalog = Texto(database), UserID = Texto(usuario), Password = Texto(senha)
            };
            var ds = new DataSet { EnforceConstraints = false };
            using (var cn = new SqlConnection(conexao.ConnectionString))
            {
                cn.Open();
                for (int i = 0; i < sqls.Length; i++)
                    using (var da = new SqlDataAdapter(sqls[i], cn))
                        da.Fill(ds, i < nomes.Length ? nomes[i] : "Tabela" + i);
            }
            int largura = qtdColunas > 0 ? qtdColunas : 132;
            Func<string, string> corta = l => l.Length > largura ? l.Substring(0, largura) : l;
            var linhas = new List<string> { corta(idRelatorio + " - " + idLayout), new string('=', largura) };
            foreach (DataTable dt in ds.Tables)
            {
                var colunas = dt.Columns.Cast<DataColumn>().ToList();
                var textos = dt.Rows.Cast<DataRow>().Select(r => colunas.Select(c => Valor(r[c])).ToArray()).ToList();
                var tamanhos = colunas.Select((c, i) => Math.Max(c.ColumnName.Length, textos.Select(t => t[i].Length).DefaultIfEmpty(0).Max())).ToArray();
                Func<string[], string> linha = vs => corta(string.Join(" ", vs.Select((v, i) => v.PadRight(tamanhos[i]))).TrimEnd());
                linhas.Add(dt.TableName);
                linhas.Add(linha(colunas.Select(c => c.ColumnName).ToArray()));
                linhas.Add(new string('-', Math.Min(largura, tamanhos.Sum() + tamanhos.Length - 1)));
                linhas.AddRange(textos.Select(linha));
                linhas.Add("Total: " + dt.Rows.Count + " registro(s)");
                linhas.Add("");
            }
            string pasta = (pastaTemp ?? Path.GetTempPath()).Replace('\\', '/');
            Directory.CreateDirectory(pasta);
            string arquivo = Path.Combine(pasta, idRelatorio + "_" + idLayout + "_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(arquivo, linhas, Encoding.UTF8);
            return arquivo;
        }
    }
}
