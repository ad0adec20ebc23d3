// Stand-in for DevExpress rendering: plain tables of text written as text, HTML or CSV.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace DevExpress.Comum
{
    /// <summary>
    /// Lays tables out as plain text, CSV or bare HTML tables, where the library draws styled
    /// cells; every value is turned to text with the current culture before layout. CSV joins cells
    /// with the culture's list separator, so it is delimited text rather than a spreadsheet.
    /// </summary>
    internal class Tabela
    {
        public string Titulo;
        public string[] Cabecalho = new string[0];
        public List<string[]> Linhas = new List<string[]>();

        public static string Valor(object valor)
        {
            if (valor == null || valor == DBNull.Value) return "";
            var formatavel = valor as IFormattable;
            return formatavel != null ? formatavel.ToString(null, CultureInfo.CurrentCulture) : valor.ToString();
        }

        public static List<Tabela> DeDados(object dados)
        {
            var tabelas = new List<Tabela>();
            var ds = dados as DataSet;
            if (ds != null)
                foreach (DataTable dt in ds.Tables) tabelas.Add(DeDataTable(dt));
            else if (dados is DataTable)
                tabelas.Add(DeDataTable((DataTable)dados));
            else if (dados is DataView)
                tabelas.Add(DeDataTable(((DataView)dados).ToTable()));
            return tabelas;
        }

        static Tabela DeDataTable(DataTable dt)
        {
            var t = new Tabela { Titulo = dt.TableName };
            t.Cabecalho = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            foreach (DataRow r in dt.Rows)
                if (r.RowState != DataRowState.Deleted)
                    t.Linhas.Add(r.ItemArray.Select(Valor).ToArray());
            return t;
        }

        // One line per row, "coluna=valor" pairs: the printed form of a report.
        public static string TextoCampos(string titulo, IEnumerable<Tabela> tabelas)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(titulo)) sb.AppendLine(titulo);
            foreach (var t in tabelas)
            {
                sb.AppendLine("[" + t.Titulo + "]");
                foreach (var l in t.Linhas)
                    sb.AppendLine(string.Join("; ", t.Cabecalho.Select((c, i) => c + "=" + l[i])));
            }
            return sb.ToString();
        }

        // Columns padded to their widest cell.
        public static string TextoAlinhado(string titulo, IEnumerable<Tabela> tabelas)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(titulo)) sb.AppendLine(titulo);
            foreach (var t in tabelas)
            {
                if (!string.IsNullOrEmpty(t.Titulo)) sb.AppendLine("[" + t.Titulo + "]");
                var todas = new List<string[]> { t.Cabecalho };
                todas.AddRange(t.Linhas);
                var larguras = t.Cabecalho.Select((c, i) => todas.Max(l => i < l.Length ? l[i].Length : 0)).ToArray();
                foreach (var l in todas)
                    sb.AppendLine(string.Join("  ", l.Select((v, i) => v.PadRight(larguras[i]))).TrimEnd());
            }
            return sb.ToString();
        }

        public static string Csv(IEnumerable<Tabela> tabelas)
        {
            var sb = new StringBuilder();
            bool primeira = true;
            foreach (var t in tabelas)
            {
                if (!primeira) sb.AppendLine();
                primeira = false;
                sb.AppendLine(LinhaCsv(t.Cabecalho));
                foreach (var l in t.Linhas) sb.AppendLine(LinhaCsv(l));
            }
            return sb.ToString();
        }

        static string LinhaCsv(string[] valores)
        {
            string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return string.Join(sep, valores.Select(v => v.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0 || v.Contains(sep)
                ? "\"" + v.Replace("\"", "\"\"") + "\"" : v));
        }

        public static string HtmlTabela(Tabela t, string estiloCelula)
        {
            var sb = new StringBuilder();
            string estilo = string.IsNullOrEmpty(estiloCelula) ? "" : " style=\"" + estiloCelula + "\"";
            sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">");
            if (!string.IsNullOrEmpty(t.Titulo)) sb.Append("<caption>" + WebUtility.HtmlEncode(t.Titulo) + "</caption>");
            if (t.Cabecalho.Length > 0)
                sb.Append("<tr>" + string.Concat(t.Cabecalho.Select(c => "<th" + estilo + ">" + WebUtility.HtmlEncode(c) + "</th>")) + "</tr>");
            foreach (var l in t.Linhas)
                sb.Append("<tr>" + string.Concat(l.Select(v => "<td" + estilo + ">" + WebUtility.HtmlEncode(v) + "</td>")) + "</tr>");
            sb.Append("</table>");
            return sb.ToString();
        }

        public static string HtmlPagina(string titulo, string corpo)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(titulo ?? "") +
                   "</title></head><body>" + corpo + "</body></html>";
        }
    }
}
